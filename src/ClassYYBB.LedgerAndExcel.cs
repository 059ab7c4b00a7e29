/*
 * Fills an OWC spreadsheet from stored formula text and a shared SQL result table. PrcessSJCJ_zb
 * picks the report's formula version, writes it to gsfile and runs PrcessSJCJ_zb_kjq once per
 * month, from January up to the requested month. Each monthly run defines # variables and
 * evaluates /X lines into m_str_tbResult and m_htZZ_kjq; the caller then inserts the pending
 * expressions and builds the sheet. CalExcel replays plain spreadsheet formulas from the same
 * file. ProcessKHSJCJ chains collection, calculation and saving per day, and GetTableDataWithExcel
 * copies a workbook's cells into a new sheet exported as HTML.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Data.SqlClient;
using Microsoft.Office.Interop.Owc11;
using System.Data.OleDb;
using AxMicrosoft.Office.Interop.Owc11;

namespace VELRETRO
{
	public partial class ClassYYBB
	{
        /// <summary>
        /// Pending item expressions, keyed by item code, from /X lines whose evaluation produced no
        /// tb_ source. PrcessSJCJ_zb points this field at a fresh Hashtable on every run, so all
        /// monthly PrcessSJCJ_zb_kjq calls of one run add to the same table.
        /// </summary>
        static private Hashtable m_htZZ_kjq = new Hashtable();

        #region 多行公式 YDBGDYFORMULARE

        /// <summary>
        /// 多行公式
        /// </summary>
        static private void CalExcelMultiLineFormula(string gs, string kjq, FormProgressNew formProgress, Hashtable htVar, AxSpreadsheet axSpreadsheet, SpreadsheetClass WebSpreadsheet)
        {
            // Either control may supply the sheet; axSpreadsheet wins when both are given.
            Worksheet wksheet;
            if (axSpreadsheet != null)
                wksheet = axSpreadsheet.ActiveSheet;
            else
                wksheet = WebSpreadsheet.ActiveSheet;
            // Variables are substituted before the text is split at '=', so a variable may expand
            // into either side.
            gs = ClassYSCacu.RepalceVar(gs, htVar);

            //建临时表
            m_str_tbResult = CreateTB_xm();

            string strSQL;
            // gs must contain '=', because IndexOf returning -1 would make Substring throw. gsR
            // keeps the '=' itself: "A1:A5=/LOOKUPKV(...)" gives gsL "A1:A5" and gsR
            // "=/LOOKUPKV(...)".
            string gsL = gs.Substring(0, gs.IndexOf("="));
            string gsR = gs.Substring(gs.IndexOf("="));

            ArrayList saL = new ArrayList();
            // The left side is expanded into a list of single cell addresses. On failure nothing
            // has been written yet, so the sheet is left untouched.
            if (!Global.GetExcelCell(gsL, wksheet, saL, formProgress))
                return;
            // The whole target block is first blanked to a text space, so any target cell skipped
            // below ends up blank instead of keeping an old value.
            Range Rangedt = wksheet.get_Range(saL[0], saL[saL.Count - 1]);
            Rangedt.set_Value(Microsoft.Office.Interop.Owc11.XlRangeValueType.xlRangeValueDefault, "' ");


            ArrayList saR;
            int i;

            // In the lookup form, the first double-quoted part of the right side names a range of
            // key cells. That text is used twice: once as an address to read, and once as literal
            // text to replace.
            if (gs.IndexOf("/LOOKUPKV") != -1)
            {
                ArrayList saRet = new ArrayList();
                Global.GetFormulaPart(gsR, "\"", "\"", saRet);
                if (saRet.Count > 0)
                {
                    string strKey = saRet[0].ToString();
                    saR = new ArrayList();
                    if (!Global.GetExcelCell(strKey, wksheet, saR, formProgress))
                        return;
                    // Target cell i pairs with key cell i. Targets beyond the end of the key range
                    // are blanked, and empty keys are skipped and stay blank.
                    for (i = 0; i < saL.Count; i++)
                    {
                        if (i < saR.Count)
                        {
                            Range range = wksheet.get_Range(saR[i], saR[i]);
                            string sValue = Global.o2s(range.get_Value(Microsoft.Office.Interop.Owc11.XlRangeValueType.xlRangeValueDefault));

                            if (sValue.Length == 0)
                                continue;
                            // A leading apostrophe is the spreadsheet's text prefix, so it is
                            // stripped before trimming.
                            if (sValue[0] == '\'')
                                sValue = sValue.Substring(1);
                            sValue = sValue.Trim();

                            if (sValue.Length == 0)
                                continue;

                            // The padded text goes to GetCodeFromText, and the trimmed result is
                            // the code substituted into the formula. An empty code leaves the
                            // target blank.
                            sValue = sValue + "  ";//保证里面至少有一个空格
                            sValue = Global.GetCodeFromText(sValue);
                            sValue = sValue.Trim();
                            if (sValue.Length == 0)
                                continue;

                            // Builds a one-cell formula with the quoted key replaced by the key's
                            // code. For target "B3", gsR =/LOOKUPKV("A3:A9",x) and code 101, the
                            // result is "B3=/LOOKUPKV(101,x)", which is handed to
                            // CalExcelSingleFormula.
                            string strLine = saL[i] + gsR.Replace("\"" + strKey + "\"", sValue);

                            CalExcelSingleFormula(strLine, kjq, formProgress, htVar, axSpreadsheet, WebSpreadsheet);
                        }
                        else
                            wksheet.get_Range(saL[i], saL[i]).set_Value(Microsoft.Office.Interop.Owc11.XlRangeValueType.xlRangeValueDefault, "' ");
                    }
                }
                else
                {
                    // With no quoted key, the same right side is applied unchanged to every target
                    // cell.
                    for (i = 0; i < saL.Count; i++)
                    {
                        string strLine = saL[i] + gsR;
                        CalExcelSingleFormula(strLine, kjq, formProgress, htVar, axSpreadsheet, WebSpreadsheet);
                    }
                }
            }
            else
            {
                // Any other right side is evaluated against the result table. A result containing
                // "tb_" is used as a row source whose distinct zrzx values become a list.
                strSQL = ClassYSCacu.CacuGS(gsR, m_str_tbResult, kjq, true, formProgress);
                if (strSQL.IndexOf("tb_") >= 0)
                {
                    saR = new ArrayList();
                    strSQL = " select distinct zrzx from " + strSQL;
                    // Each zrzx is joined to the month's _khdy table on bm to produce "zrzx  mc"
                    // text, sorted by zrzx. The outer join keeps zrzx values that have no matching
                    // bm.
                    strSQL = " select zrzx+'  '+mc from (" + strSQL + ") as a left outer join tb" + Global.m_strZT + kjq + "_khdy b on a.zrzx=b.bm order by zrzx";

                    Global.FillArrayList1(saR, strSQL);

                    for (i = 0; i < saL.Count; i++)
                    {
                        // Row i of the list goes into target cell i as text. Surplus targets are
                        // blanked and surplus rows are dropped.
                        if (i < saR.Count)
                            wksheet.get_Range(saL[i], saL[i]).set_Value(Microsoft.Office.Interop.Owc11.XlRangeValueType.xlRangeValueDefault, "'" + saR[i]);
                        else
                            wksheet.get_Range(saL[i], saL[i]).set_Value(Microsoft.Office.Interop.Owc11.XlRangeValueType.xlRangeValueDefault, "' ");
                    }
                }
            }
        }

        /// <summary>
        /// 单行公式
        /// </summary>
        static public void CalExcelSingleFormula(string gs, string kjq, FormProgressNew formProgress, Hashtable htVar, AxSpreadsheet axSpreadsheet, SpreadsheetClass WebSpreadsheet)
        {
            // htVar is the caller's table, so a variable defined here is visible to every later
            // line that shares it.
            gs = ClassYSCacu.RepalceVar(gs, htVar);
            //建临时表
            m_str_tbResult = CreateTB_xm();
            // If any of these characters appears, the right side is written as a formula with a
            // leading '='. Otherwise it is written as a plain value.
            string strOperator = "+-*()/";
            // Lines beginning with '#' only define a variable, keyed by the trimmed name before
            // the first '='. They never touch the sheet.
            if (gs.IndexOf("#") == 0)
            {
                if (gs.IndexOf("=") != -1)
                    htVar[gs.Substring(0, gs.IndexOf("=")).Trim()] = gs.Substring(gs.IndexOf("=") + 1);
            }
            else
            {
                bool bOper = false;
                for (int i = 0; i < strOperator.Length; i++)
                {
                    if (gs.IndexOf(strOperator[i]) != -1)
                    {
                        bOper = true;
                        break;
                    }
                }
                // Any failure in resolving the address or assigning the formula is swallowed, and
                // the cell keeps its previous content.
                try
                {
                    // The text must split into exactly two parts with a non-empty address,
                    // otherwise nothing is written. "C5=12" writes 12, while "C5=A5+B5" writes
                    // "=A5+B5". A right side that contains another '=' is skipped.
                    string[] sa = gs.Split('=');
                    Worksheet wksheet;
                    if (sa.GetLength(0) == 2 && sa[0] != "")
                    {
                        if (axSpreadsheet != null)
                            wksheet = axSpreadsheet.ActiveSheet;
                        else
                            wksheet = WebSpreadsheet.ActiveSheet;
                        if (!bOper)
                            wksheet.get_Range(sa[0], sa[0]).Formula = sa[1];
                        else
                            wksheet.get_Range(sa[0], sa[0]).Formula = "=" + sa[1];
                    }
                }
                catch
                {
                }
            }
        }


        #endregion

        /// <summary>
        /// 处理数据采集
        /// </summary>
        static public void PrcessSJCJ_zb_kjq(string strBH,
            ArrayList m_arrayBGDYSX, FormProgressNew formProgress,
            ArrayList saGJGZ, string m_strFPFS, string m_strType, bool bks, string date, string gsfile,string zrzx)//从文件中得到公式
        {
            string strSQL;
            //查询公式与单元格的关系
            System.Collections.ArrayList sa = new ArrayList();
            // Collects the BM of every unit whose DYBH has a row-column dash and whose attribute
            // is "项目代码" or "项目名称". Each /X line read below removes its own code from this list.
            foreach (BGDYSX model in m_arrayBGDYSX)
            {
                if (model.DYBH.IndexOf("-") != -1)
                {
                    if (model.DYSX == "项目代码")
                        sa.Add(model.BM);
                    else if (model.DYSX == "项目名称")
                        sa.Add(model.BM);
                }
            }

            //公式变量替换
            Hashtable htVar = new Hashtable();
            // This is an alias of the static table, so expressions gathered in one month stay for
            // the caller after the loop over months ends.
            Hashtable htZZ = m_htZZ_kjq;
            string osGS = gsfile;
            //建临时表
            if (!saTemptableCreated.Contains(m_str_tbResult))
            {
                strSQL = " create table " + m_str_tbResult + " ( " + "xmbm varchar(50)," + "zrzx varchar(50)," + "rygh varchar(50)," + "sj float default 0," + "tdatetime varchar(50) default ''," + "zy varchar(50) default ''"
                    + " ) ";
                Global.ExecuteSQL(strSQL);

                saTemptableCreated.Add(m_str_tbResult);
            }

            // The formula file is read one line at a time, and each line is handled independently.
            StreamReader sr = new StreamReader(osGS);
            string temp;
            while ((temp = sr.ReadLine()) != null)
            {
                // All spaces are removed and full-width exclamation marks become '!'. A '!' starts
                // a comment: a line that begins with it is skipped, and any other line is cut at
                // it. An empty line falls through to the /X check and is skipped there.
                temp = temp.Replace(" ", "");
                temp = temp.Trim();
                temp = temp.Replace("！", "!");
                if (temp.IndexOf("!") == 0)
                    continue;
                if (temp.IndexOf("!") != -1)
                    temp = temp.Substring(0, temp.IndexOf("!"));
                // The order matters. Uppercasing happens before variable substitution, which
                // happens before the rewrites. "/?K" becomes "/K" followed by the unit's zrzx, and
                // "/G" becomes "/K^".
                temp = temp.ToUpper();  //都换成大写
                temp = ClassYSCacu.RepalceVar(temp, htVar);
                temp = temp.Replace("/?K", "/K" + zrzx);
                //执行命令
                temp = temp.Replace("/G", "/K^");
                // Variable lines are evaluated by CacuBL against the result table for the month
                // (the first six characters of date) before they are stored. Later lines can then
                // use the computed value.
                if (temp.IndexOf("#") == 0)//定义变量
                {
                    //执行
                    temp = ClassYSCacu.CacuBL(temp, m_str_tbResult, date.Substring(0, 6), bks, formProgress);
                    if (temp.IndexOf("=") != -1)
                        htVar[temp.Substring(0, temp.IndexOf("=")).Trim()] = temp.Substring(temp.IndexOf("=") + 1);
                }
                else
                {
                    // Apart from variables, only lines that start with /X are evaluated.
                    // Everything else in the file is left for CalExcel.
                    if (temp.IndexOf("/X") != 0)
                        continue;
                    if (temp.IndexOf("=") == -1)
                    {
                        if (formProgress != null)
                            formProgress.ShowText("*******错误,表框定义公式中 :" + temp + " 错误,没有=");
                        continue;
                    }
                    if (temp.IndexOf("=") != -1)
                    {
                        // The item code is the text between "/X" and the first '='. For example,
                        // "/X1001=..." gives "1001".
                        string xmbm = temp.Substring(2, temp.IndexOf("=") - 2);
                        for (int i = 0; i < sa.Count; i++)
                        {
                            if (Global.o2s(sa[i]) == xmbm)
                            {
                                sa.RemoveAt(i);
                                break;
                            }
                        }
                    }
                    // When CacuGS returns no tb_ source, the result is kept as a pending
                    // expression. PrcessSJCJ_zb later inserts it, with the key as xmbm and the
                    // value as the SQL expression for sj.
                    temp = ClassYSCacu.CacuGS(temp, m_str_tbResult, date.Substring(0, 6), bks, formProgress,true,zrzx);
                    if (temp.IndexOf("tb_") == -1)
                        htZZ[Global.GetNameFromText(temp)] = Global.GetCodeFromText(temp);
                }
            }
            sr.Close();
        }

        static public void PrcessSJCJ_zb(string strBH, ArrayList m_arrayBGDYSX, FormProgressNew formProgress,
            ArrayList saGJGZ, string m_strFPFS, string m_strType, AxSpreadsheet axSpreadsheet, string date, string gsfile, string zrzx)//从文件中得到公式
        {
            // g_bbgs stays 0 unless the HIS_KBQ setting is "1". In that case it is 1 when zrzx
            // contains 病区 but no 组. It is 2 when 组 follows 病区, and then g_xzbm is the text between
            // them, so "X病区A组" gives "A". If 组 comes before 病区, the value stays 0.
            g_bbgs = 0;

            string ret = Global.GetSingValue(" select sj from tbyyjbxx_zt where zt = '" + Global.m_strZT + "' and  mc='HIS_KBQ'");
            if (ret == "1")
            {
                if (zrzx.IndexOf("病区") != -1 && zrzx.IndexOf("组") == -1)
                    g_bbgs = 1;
                if (zrzx.IndexOf("病区") != -1 && zrzx.IndexOf("组") != -1 && zrzx.IndexOf("组") > zrzx.IndexOf("病区"))
                {
                    g_bbgs = 2;
                    g_xzbm = zrzx.Substring(zrzx.IndexOf("病区") + "病区".Length);
                    g_xzbm = g_xzbm.Substring(0, g_xzbm.IndexOf("组"));
                }
            }

            // These statics are set before GetTempTable and carry the report context to the other
            // calculation methods.
            g_strBH = strBH;
            g_strType = m_strType;
            g_strDate = date;
            g_formProgress = formProgress;

            g_bzb = true;
            GetTempTable();

            string m_strTable = " tb" + Global.m_strZT + Global.m_strDate + "_Tables ";

            //处理1月1日到指定月份的表格
            string dateFrom = Global.m_strDate.Substring(0, 4) + "0101";
            string dateTo = Global.GetMaxDayofMonth(date);
            //gs表达式替换
            Hashtable htVar = new Hashtable();
            Hashtable htZZ = new Hashtable();
            // A new table is installed so this run's pending expressions do not mix with those of
            // an earlier run.
            m_htZZ_kjq = htZZ;


            string strSQL = null;
            bool bool_ks;
            // Chooses the newest formula version not later than m_strDateTimeCur. If none exists,
            // it falls back to the earliest later version. strSQL is reused to hold that version
            // string.
            strSQL = " Select Version from " + m_strTable + " where Type ='" + m_strType + "' and No = '" + strBH + "' and version <='" + m_strDateTimeCur + "' order by version desc";
            strSQL = Global.GetSingValue(strSQL);
            if (strSQL == "")
            {
                strSQL = " Select Version from " + m_strTable + " where Type ='" + m_strType + "' and No = '" + strBH + "' and version >'" + m_strDateTimeCur + "' order by version asc";
                strSQL = Global.GetSingValue(strSQL);
            }
            string strFPFSSQL = " select fpfs from " + Global.str_t_bggl + " where no='" + strBH + "' and type='" + m_strType + "' ";
            // Only the exact text "科室级" selects per-zrzx rows. Anything else, including no row,
            // selects per zrzx and rygh.
            if (Global.GetSingValue(strFPFSSQL) == "科室级")
                bool_ks = true;
            else
                bool_ks = false;

            strSQL = "Select QSGS from " + m_strTable + " where  No = '" + strBH + "' and type ='" + m_strType + "' and version = '" + strSQL + "'";
            // If the formula text cannot be written to gsfile, no month is processed. The sheet is
            // still built if the result table exists from an earlier run.
            if (Global.SaveFileFromDB(strSQL, gsfile))
            {
                for (DateTime dt = Global.s2t(dateFrom); dt <= Global.s2t(dateTo); dt = dt.AddMonths(1))
                {
                    string kjq = dt.ToString("yyyyMM");
                    string table = "tb" + Global.m_strZT + kjq + "_KHDY";

                    // The unit passed to each month is resolved against that month's _KHDY table,
                    // so it can differ from month to month.
                    string gzzrzx = Global.GetSubZRZX(zrzx, table);
                    PrcessSJCJ_zb_kjq(strBH, m_arrayBGDYSX, formProgress, saGJGZ, m_strFPFS, m_strType, bool_ks, kjq, gsfile, gzzrzx);
                    g_kjq = kjq;
                }
            }
            //构造模板
            if (saTemptableCreated.Contains(m_str_tbResult))
            {
                if (formProgress != null)
                    formProgress.ShowText("正在组织报表...");

                if (htZZ.Count > 0)
                {
                    // Each pending expression becomes one row per distinct zrzx, or per distinct
                    // zrzx and rygh pair, in the result table. The expression text is embedded in
                    // the SELECT and computed by SQL.
                    foreach (DictionaryEntry de in htZZ)
                    {
                        string bh = Global.o2s(de.Key);
                        string gs = Global.o2s(de.Value);
                        if (bool_ks)
                        {
                            strSQL = " select distinct zrzx from " + m_str_tbResult;
                            strSQL = " insert into " + m_str_tbResult + " select '" + bh + "',zrzx,'',"+gs+" from (" + strSQL + ") as a ";
                            Global.ExecuteSQL(strSQL);
                        }
                        else
                        {
                            strSQL = " select distinct zrzx,rygh from " + m_str_tbResult;
                            strSQL = " insert into " + m_str_tbResult + " select '" + bh + "',zrzx,rygh," + gs + " from (" + strSQL + ") as a ";
                            Global.ExecuteSQL(strSQL);
                        }
                    }
                }

                ConstructTable_zb(m_str_tbResult, axSpreadsheet, m_arrayBGDYSX, m_strFPFS, m_strType, strBH, bool_ks);
                if (formProgress != null)
                {
                    formProgress.ShowText("...............处理完毕...");
                    formProgress.stop();
                }
            }
            else
            {
                if (formProgress != null)
                {
                    formProgress.ShowText("******没有数据,无法组织报表...");
                    formProgress.stop();
                }
            }
        }



        /// <summary>
        /// 判断当前gs是否是excelFormularOnly
        /// </summary>
        /// <param name="gs"></param>
        /// <returns></returns>
        static public bool IsExcelFormulaOnly(string gs)
        {
            // Returns false when the line uses any of the program's own slash functions. Only then
            // may CalExcel write it straight to the sheet.
            ArrayList alFunName = new ArrayList();
            alFunName.Add("/I");
            alFunName.Add("/B");
            alFunName.Add("/D");
            alFunName.Add("/X");
            alFunName.Add("/K");
            alFunName.Add("/G");
            alFunName.Add("/R");
            alFunName.Add("/L");

            alFunName.Add("/V");
            alFunName.Add("/?K");

            alFunName.Add("/SUMF");
            alFunName.Add("/COUNTF");
            alFunName.Add("/COUNTV");
            alFunName.Add("/LOOKUPF");
            alFunName.Add("/AVERAGEF");

            // Any '#', '|' or '?' anywhere marks a custom line, so "/?K" is caught here already.
            if (gs.IndexOf("#") != -1)
                return false;
            else if (gs.IndexOf("|") != -1)
                return false;
            else if (gs.IndexOf("?") != -1)
                return false;

            // Names longer than two characters match anywhere in the line. Two-character names
            // match only after '=', ';', ',' or '('. So "B2=A2/K1" counts as a plain division by
            // cell K1, while "B2=/K101" does not.
            foreach (string strFun in alFunName)
            {
                if (gs.IndexOf("=" + strFun) != -1)
                    return false;
                if (strFun.Length > 2 && gs.IndexOf(strFun) != -1)//是多字母函数
                    return false;
                if (gs.IndexOf(";" + strFun) != -1)
                    return false;
                if (gs.IndexOf("," + strFun) != -1)
                    return false;
                if (gs.IndexOf("(" + strFun) != -1)
                    return false;
            }

            return true;
        }

        static public void CalExcel(string strBH,
            ArrayList m_arrayBGDYSX, AxSpreadsheet axSpreadsheet, string m_strType, string gsfile)
        {
            string strSQL = null;
            // Uses the same version choice as PrcessSJCJ_zb, but reads from m_strTableName.
            strSQL = " Select Version from " + m_strTableName + " where Type ='" + m_strType + "' and No = '" + strBH + "' and version <='" + m_strDateTimeCur + "' order by version desc";
            strSQL = Global.GetSingValue(strSQL);
            if (strSQL == "")
            {
                strSQL = " Select Version from " + m_strTableName + " where Type ='" + m_strType + "' and No = '" + strBH + "' and version >'" + m_strDateTimeCur + "' order by version asc";
                strSQL = Global.GetSingValue(strSQL);
            }
            // Clears the Locked flag on every cell of the active sheet before formulas are
            // written.
            if (axSpreadsheet != null)
                axSpreadsheet.ActiveSheet.Cells.Locked = false;
            else
                g_WebSpreadsheet.ActiveSheet.Cells.Locked = false;

            string osGS;
            strSQL = "Select QSGS from " + m_strTableName + " where  No = '" + strBH + "' and type ='" + m_strType + "' and version = '" + strSQL + "'";
            osGS = gsfile;
            if (Global.SaveFileFromDB(strSQL, osGS))
            {
                //重新读公式,处理单行单列格式的公式
                //处理最后一行
                int ly_line = 0;
                int ly_col = 0;
                // Despite its name, ly_col ends up holding the largest row number found in the
                // "row-column" DYBH values.
                foreach (BGDYSX model in m_arrayBGDYSX)
                {
                    int l = model.DYBH.IndexOf("-");
                    if (l != -1)
                    {
                        int r = Convert.ToInt32(model.DYBH.Substring(0, l));
                        int c = Convert.ToInt32(model.DYBH.Substring(l + 1));
                        //行集合,取到最大
                        ly_col = Math.Max(ly_col, r);
                    }
                }
                Worksheet sheet;
                if (axSpreadsheet != null)
                    sheet = axSpreadsheet.ActiveSheet;
                else
                    sheet = g_WebSpreadsheet.ActiveSheet;
                //为处理方便,假设一行最下面还有一行
                ly_line = sheet.UsedRange.Rows.Count;

                StreamReader sr = new StreamReader(osGS);
                string temp;
                while ((temp = sr.ReadLine()) != null)
                {
                    temp = temp.Replace(" ", "");
                    temp = temp.Trim();
                    if (temp == "")
                        continue;
                    temp = temp.Replace("！", "!");
                    if (temp.IndexOf("!") == 0)
                        continue;
                    if (temp.IndexOf("!") != -1)
                        temp = temp.Substring(0, temp.IndexOf("!"));
                    temp = temp.ToUpper();  //都换成大写
                    if (!IsExcelFormulaOnly(temp))//只认识系统中现有的excel函数
                        continue;
                    //单行单列
                    if (temp.IndexOf("$") != -1)
                    {
                        // A '$' line is repeated for every row after the last unit row up to
                        // ly_line. With unit rows up to 5 and 8 used rows, "C$=A$+B$" writes the
                        // formulas for C6, C7 and C8.
                        for (int i = ly_col + 1; i < ly_line + 1; i++)
                        {
                            string tem = temp.Replace("$", i.ToString());

                            // Everything after the first '=' is rejoined with '=' prefixes. So
                            // "D1=IF(A1=1,2,3)" becomes "=IF(A1=1,2,3)". A line with no '=' is
                            // skipped, and failures in writing are ignored.
                            string[] sa = tem.Split('=');
                            if (sa.GetLength(0) < 2)
                                continue;
                            string strFormu = "";
                            for (int j = 1; j < sa.GetLength(0); j++)
                                strFormu = strFormu + "=" + sa[j].ToString();
                            try
                            {
                                sheet.get_Range(sa[0], sa[0]).Formula = strFormu;
                            }
                            catch
                            {
                            }
                        }
                    }
                    else
                    {
                        // Lines without '$' are written once, using the same rejoining as above.
                        string[] sa = temp.Split('=');
                        if (sa.GetLength(0) < 2)
                            continue;
                        string strFormu = "";
                        for (int j = 1; j < sa.GetLength(0); j++)
                            strFormu = strFormu + "=" + sa[j].ToString();
                        try
                        {
                            sheet.get_Range(sa[0], sa[0]).Formula = strFormu;
                        }
                        catch
                        {
                        }
                    }
                }
                sr.Close();

             }
        }

        /// <summary>
        /// 在有些场合真的需要处理科室/1
        /// </summary>
        static public void ProcessKHSJCJ(string strBH, string dateFrom, string dateTo, string path, FormProgressNew formProgress, AxSpreadsheet axSpreadsheet)
        {
            ClassYSCacu.GetTempTable();


            //处理1月1日到指定月份的表格
            //读取DLL文件
            ArrayList saDYSX = new ArrayList();
            // A trailing backslash is ensured so that the file names appended below land inside
            // the folder.
            if (path[path.Length - 1] != '\\')
                path = path + "\\";
            LoadTable(strBH, path, "考核", axSpreadsheet, saDYSX);

            //初始化公式列表，采集的列表
            ArrayList saGSLB = new ArrayList();
            saGSLB.Clear();
            //格式:/I function| /I = form | 变量=计算表达式 可以定义变量，其它表引用  /X 数据导入 /D 临床格子，非采集
            ArrayList saLine = new ArrayList();
            // Formula lines of type '3' are read in line order and normalised. Each line has
            // full-width characters handled, spaces removed and text uppercased. '!' comments are
            // cut off, and empty lines are dropped.
            string strSQL = " select gs from " + Global.str_t_xmcb_gs + " where type='3' order by line";
            Global.FillArrayList1(saLine, strSQL);
            int li = 0;
            while (li < saLine.Count)
            {
                string temp = saLine[li].ToString().Trim();
                Global.ReplaceQJ(ref temp);
                temp = temp.Replace(" ", "");
                temp = temp.ToUpper();
                if (temp.IndexOf("!") != -1)
                    temp = temp.Substring(0, temp.IndexOf("!"));

                temp = temp.Trim();
                if (temp != "")
                    saGSLB.Add(temp);
                li++;
            }

            //建临时表
            if (ClassYSCacu.saTemptableCreated.Contains(ClassYSCacu.m_str_tbResult))
            {
                strSQL = " delete from " + ClassYSCacu.m_str_tbResult;
                Global.ExecuteSQL(strSQL);
            }

            string type = "考核";
            strSQL = " select fspl from " + m_strBGGL + " where no='" + strBH + "' and type='考核'";
            string bgspl = Global.GetSingValue(strSQL);
            strSQL = "select fpfs from " + m_strBGGL + " where no = '" + strBH + "' and type ='" + type + "'";
            string m_strFPFS = Global.GetSingValue(strSQL);

            string osGS = path + "gs.txt";

            // For "经常" reports only dateFrom is processed, and m_strDateTimeCur is cut to yyyyMM.
            // Every other report runs once per day, from dateFrom through dateTo.
            if(bgspl=="经常")
                dateTo = dateFrom;

            DateTime dtFrom = Global.s2t(dateFrom);
            DateTime dtTo = Global.s2t(dateTo);
            for (DateTime dt = dtFrom; dt <= dtTo; dt = dt.AddDays(1))
            {
                m_strDateTimeCur = dt.ToString("yyyyMMdd");
                if (bgspl == "经常")
                    m_strDateTimeCur = m_strDateTimeCur.Substring(0, 6);
                // Data collection must run before CalExcel, because the spreadsheet formulas refer
                // to the cells that collection fills.
                ClassYSCacu.PrcessSJCJ(strBH, saDYSX, formProgress, saGSLB, m_strFPFS, type, axSpreadsheet, m_strDateTimeCur, osGS);
                //调用逻辑计算
                ClassYSCacu.CalExcel(strBH, saDYSX, axSpreadsheet, type, osGS);
                
                //保存
                string strZTMC = Global.GetSingValue(" select mc from tb_his_zt where bh='" + Global.m_strZT + "'");
                string m_type = "自动采集";
                string row = "";
                string datetime = m_strDateTimeCur;
                string datetime_cz = m_strDateTimeCur;
                string sectype = "";
                // The record table is chosen by the month of the current date.
                string tb_bggl = " tb" + Global.m_strZT + m_strDateTimeCur.Substring(0, 6) + "_BGXX ";

                // The record row is inserted first so that the following UPDATE, matched on No,
                // Type and DateTime_CZ, can attach the exported sheet to it.
                strSQL = " Insert into " + tb_bggl + " values('" + strBH + "','" + type + "','" + strZTMC + "','" + m_type + "','" + row + "','" + datetime + "','','" + datetime_cz + "'" + ",-1" + ",'" + sectype + "')";

                Global.ExecuteSQL(strSQL);

                // axSpreadsheet must not be null here. The HTML export overwrites the gs.txt file,
                // whose contents are then stored in the frame column through the @image parameter.
                axSpreadsheet.Export(osGS, SheetExportActionEnum.ssExportActionNone, SheetExportFormat.ssExportHTML);

                strSQL = " UPDATE  " + tb_bggl + " set frame =@image  where  No ='" + strBH + "' and Type ='" + type + "' and DateTime_CZ = '" + datetime_cz + "'";
                Global.SaveFileToDB(strSQL, "image", osGS);

                ClassBBSave.SaveSpreadToTable(m_strDateTimeCur, strBH, type, m_strFPFS, "", saDYSX, axSpreadsheet);
                
            }
        }
        
        #region 按Excel进行计算

        private static System.Data.DataSet getDTfromExcel(string excelName)
        {
           
            // HDR=No makes the first sheet row ordinary data. IMEX=1 asks the driver to read
            // mixed-type columns as text.
            string connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" +
                excelName +
                                    ";Extended Properties='Excel 8.0;HDR=No;IMEX=1'";

			
            OleDbConnection oleDbConn = new OleDbConnection(connectionString);
            oleDbConn.Open();

            DataTable ExcelSheets = oleDbConn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);

            // The table name comes from the first row of the schema table. A workbook with no
            // tables makes this index throw.
            string DefaultSheetName = ExcelSheets.Rows[0][2].ToString().Trim();//获取EXCEL文件的第一个sheet名称
            oleDbConn.Close();

            // The connection was closed above. Fill opens a closed connection for its own use and
            // closes it again afterwards.
            OleDbDataAdapter oleDbAdap = new OleDbDataAdapter("select * from [" + DefaultSheetName + "]", oleDbConn);
            DataSet dstemp = new DataSet();
            oleDbAdap.Fill(dstemp);

            return dstemp;
        }

        public static string GetTableDataWithExcel(string strBH, string kjq, string zt, string unitno, string m_strType, string path, string fnexcel,string startcell)
        {

            // A new in-memory spreadsheet receives the report layout and the copied data. It is
            // only exported, never shown.
            SpreadsheetClass ax1 = new SpreadsheetClass();
            if (path[path.Length - 1] != '\\')
                path = path + "\\";

            //读取DLL文件
            ArrayList saDYSX = new ArrayList();
            // The global date and table-name fields are filled from kjq and zt only when they are
            // still empty, so LoadTable sees a usable context.
            if (Global.m_strDateD == "")
            {
                Global.m_strDateD = kjq + '0' + '1';
            }
            if (m_strDateTimeCur == "")
            {
                m_strDateTimeCur = kjq;
            }
            m_strTableName = " tb" + zt + "_Tables ";
            m_strBGDYSX = " tb" + zt + "_BGDYSX ";
            m_strBGGL = " tb" + zt + "_BGGL ";
            LoadTable(strBH, path, m_strType, ax1, saDYSX);

            #region 按Excel进行计算

            //获取起始行列
            string strColumn="";
            string strRow="";
            // startcell is split into column letters and row digits. These become a 1-based row
            // and column, which are the first source and target cell.
            Global.GetANPart(ref strColumn, ref strRow, startcell);
            int CellRow = Global.O2I(strRow);
            int CellCol = Global.a2i(strColumn);
            //填入数据
            DataTable dt = getDTfromExcel(fnexcel).Tables[0];
            int p = 0,q=0;
            // Each cell from the start cell to the end of the data is copied to the same position
            // in the sheet. With start "B3" and a 10-row, 5-column range, rows 3 to 10 and columns
            // 2 to 5 are copied, read from data index p-1, q-1.
            for (int row = 0; row <= dt.Rows.Count-CellRow; row++)
            {
                for (int col = 0; col <= dt.Columns.Count-CellCol; col ++)
                {
                    p = row + CellRow;
                    q = col + CellCol;
                    string CacuCell = Global.CacuCellfromNum("a", q, 0, p);
                    Global.SetRangeText(ax1.ActiveSheet, CacuCell, dt.Rows[p-1][q-1]);

                }
            }

            // The output name joins unitno, kjq and strBH inside path. The caller receives this
            // path.
            string strPath = path + unitno + kjq + strBH + ".htm";
            ax1.Export(strPath, SheetExportActionEnum.ssExportActionNone, SheetExportFormat.ssExportHTML);

#endregion
            return strPath;
        }


        #endregion
		
	}
}
