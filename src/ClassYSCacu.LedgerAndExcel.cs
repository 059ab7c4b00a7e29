/*
 * Produces assessment reports: it loads a report layout, evaluates formula files against the
 * database into the result table m_str_tbResult, lays that table into an Office Web Components
 * spreadsheet, and finally writes plain spreadsheet formulas into cells. Shared statics carry
 * state between calls. g_bzb selects ledger mode, m_random numbers temp tables, saTemptableCreated
 * records that the result table exists, and g_WebSpreadsheet is used whenever no ActiveX sheet is
 * passed. For ledger reports PrcessSJCJ_zb runs PrcessSJCJ_zb_kjq once for each month from January
 * to the report month, gathers scalar results in g_zbTableResult, and at the end writes them back
 * as result rows. WebGetPage and ProcessKHSJCJ are entry points that choose a path by the report's
 * fpfs setting and export the sheet as HTML.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using Microsoft.Office.Interop.Owc11;

namespace VELRETRO
{
    /// <summary>
    /// Summary description for ClassYSCacu.
    /// </summary>
    public partial class ClassYSCacu
    {
        /// <summary>
        /// Shared and never reset: every increment gives another temp table a distinct suffix for
        /// the life of the process.
        /// </summary>
        private static int m_random = 0;
        /// <summary>
        /// Table the item references (\x) read from; its xmbm, zrzx, rygh and sj columns are summed
        /// per item.
        /// </summary>
        private static string stb_ks = "";
        private static string m_constr_his = null;
        /// <summary>
        /// Temp tables already created. The result table is checked against this list, so it is
        /// created once and later only cleared.
        /// </summary>
        public static ArrayList saTemptableCreated = new ArrayList();
        private static string m_strTableZRZX = Global.str_ys_zrzx;
        private static string m_strTableRY = " tbys_RYDY ";
        private static string m_strTableZRZXBMDZ = " tbys_zrzxBMDZ ";
        private static string m_strTableRYJSBMDZ = " tbys_KHRYBMDZ ";
        private static string m_strTableName = Global.str_ys_tables;
        private static string m_strBGDYSX = Global.str_ys_bgdysx;
        private static string m_strBGGL = Global.str_ys_bggl;
        private static string g_strBH = "";
        private static string g_strType = "";
        private static FormProgressNew g_formProgress = null;
        /// <summary>
        /// ConstructTable, ConstructTable_zb and CalExcel use this sheet when their ActiveX
        /// argument is null; WebGetPage sets it, so in the web path those calls must come after it.
        /// </summary>
        private static SpreadsheetClass g_WebSpreadsheet = null;

        /// <summary>
        /// 读取报表 bh 的表样到表格，打印属性读进 bgdysx（见 ReportLayout.Load）
        /// </summary>
        public static void LoadTable(string bh, string path, string type, Microsoft.Office.Interop.Owc11.SpreadsheetClass sheet, ArrayList bgdysx)
        {
            string file = ReportLayout.Load(m_strTableName, m_strBGDYSX, m_strDateTimeCur, bh, path, type, bgdysx);
            // An empty file name from ReportLayout.Load leaves the sheet unchanged.
            if (file != "") sheet.HTMLURL = file;
        }
        public static void LoadTable(string bh, string path, string type, AxMicrosoft.Office.Interop.Owc11.AxSpreadsheet sheet, ArrayList bgdysx)
        {
            string file = ReportLayout.Load(m_strTableName, m_strBGDYSX, m_strDateTimeCur, bh, path, type, bgdysx);
            if (file != "") sheet.HTMLURL = file;
        }

        /// <summary>
        /// 把结果表排进表格（axSpreadsheet 为空时排进 g_WebSpreadsheet）：科室级按责任中心，否则按人员（见 ReportLayout.Construct）
        /// </summary>
        internal static void ConstructTable(string tbResult, AxMicrosoft.Office.Interop.Owc11.AxSpreadsheet axSpreadsheet, ArrayList bgdysx, string fpfs, string type, string bh, string zrzxsel)
        {
            // An fpfs without "科室" is laid out per person, otherwise per unit; a null zrzxsel
            // counts as "".
            ReportLayout.Construct(tbResult, axSpreadsheet != null ? axSpreadsheet.ActiveSheet : g_WebSpreadsheet.ActiveSheet,
                bgdysx, fpfs.IndexOf("科室") == -1, false, Global.str_ys_zrzx, Global.str_t_khry, Global.GetCodeFromText(zrzxsel ?? ""));
        }

        /// <summary>
        /// 账簿式：结果表每个日期和摘要一行排进表格，bks 为按科室（见 ReportLayout.Construct）
        /// </summary>
        internal static void ConstructTable_zb(string tbResult, AxMicrosoft.Office.Interop.Owc11.AxSpreadsheet axSpreadsheet, ArrayList bgdysx, string fpfs, string type, string bh, bool bks)
        {
            // The ledger layout flag is passed as true, and no unit filter is applied.
            ReportLayout.Construct(tbResult, axSpreadsheet != null ? axSpreadsheet.ActiveSheet : g_WebSpreadsheet.ActiveSheet,
                bgdysx, !bks, true, Global.str_ys_zrzx, Global.str_t_khry, "");
        }
        private static string g_path = "";//webSqread 保存的目录
        public static string m_strTT_zy = "tb_temp_ry_zy_jx";
        public static string m_strTT_mz = "tb_temp_ry_mz_jx";
        //202009 走账簿式不生成项目定义
        private static bool g_bzb = false;
        /// <summary>
        /// Set to 0, 1 or 2 by PrcessSJCJ_zb from the unit name and the HIS_KBQ setting.
        /// </summary>
        private static int g_bbgs = 0;  //20200518 走病区组 所有的临床护士进行2个批次考核 从护士输入里面分出护士组  
        /// <summary>
        /// Item name mapped to a scalar value and shared by all monthly passes; a later month
        /// overwrites an earlier value under the same name.
        /// </summary>
        private static Hashtable g_zbTableResult = new Hashtable();
        /// <summary>
        /// 活动式数据处理项目采集的方式
        /// </summary>
        /// <param name="strBH"></param>
        /// <param name="m_arrayBGDYSX"></param>
        /// <param name="formProgress"></param>
        /// <param name="saGJGZ"></param>
        /// <param name="m_strFPFS"></param>
        /// <param name="m_strType"></param>
        /// <param name="bks"></param>
        /// <param name="date"></param>
        /// <param name="gsfile"></param>
        /// <param name="zrzx"></param>
        public static void PrcessSJCJ_zb_kjq(string strBH, ArrayList m_arrayBGDYSX, FormProgressNew formProgress, ArrayList saGJGZ, string m_strFPFS, string m_strType, Boolean bks, string date, string gsfile, string zrzx)//增加date 参数20090211
        {
            string strRet;
            string strSQL;
            ArrayList arraySX = new ArrayList();
            int nPos;
            //读取要采集数据的项目顺序列表
            foreach (BGDYSX bgdysx in m_arrayBGDYSX)
            {
                // Only layout cells whose DYBH has a "-" and whose DYSX is item code or item name
                // are listed; arraySX holds the items that no formula has handled yet.
                nPos = bgdysx.DYBH.IndexOf("-");
                if (nPos == -1)
                    continue;
                if (bgdysx.DYSX == "项目代码" || bgdysx.DYSX == "项目名称")
                    arraySX.Add(bgdysx.BM);
            }
            //增加临时变量
            Hashtable _hs_bl = new Hashtable();
            // Results go into the shared table, not a new one, so values build up across the
            // monthly calls.
            Hashtable tableResult = g_zbTableResult;

            //结果临时表不存在时先创建
            if (!saTemptableCreated.Contains(m_str_tbResult))
            {
                // Created only once. tdatetime and zy default to '', so inserts that leave them
                // out still fill them.
                strSQL = " create table " + m_str_tbResult + " ( xmbm varchar(50),zrzx varchar(50),rygh varchar(50),sj float default 0,tdatetime varchar(50) default '',zy varchar(50) default '' ) ";
                Global.ExecuteSQL(strSQL);
                saTemptableCreated.Add(m_str_tbResult);
            }

            //继续处理公式数据
            string temp_GSFile = gsfile;
            StreamReader sr = new StreamReader(temp_GSFile);
            string strLineReaded;
            while ((strLineReaded = sr.ReadLine()) != null)
            {
                // Each line is normalised: spaces removed, a full-width "！" changed to "!", and
                // everything from "!" on treated as comment. A line that starts with "!" is
                // skipped, and upper case lets selectors match in any case.
                strLineReaded = strLineReaded.Replace(" ", "");
                strLineReaded = strLineReaded.Trim();
                strLineReaded = strLineReaded.Replace("！", "!");
                if (strLineReaded.IndexOf("!") == 0)
                    continue;
                if (strLineReaded.IndexOf("!") != -1)
                    strLineReaded = strLineReaded.Substring(0, strLineReaded.IndexOf("!"));
                strLineReaded = strLineReaded.ToUpper();

                // Variables from earlier "#" lines are replaced before the line is read, so a
                // variable must be defined above the line that uses it.
                strLineReaded = RepalceVar(strLineReaded, _hs_bl);
                // "/?K" takes the unit passed in, and "/G" becomes "/K^" (exact units in
                // GetSqlWhere).
                strLineReaded = strLineReaded.Replace("/?K", "/K" + zrzx);
                strLineReaded = strLineReaded.Replace("/G", "/K^");
                //条件
                if (strLineReaded.IndexOf("#") == 0)
                {
                    // "#" lines go to CacuBL with the yyyyMM period; a reply such as "N=3" stores
                    // "3" under "N" for the lines that follow.
                    strRet = CacuBL(strLineReaded, m_str_tbResult, date.Substring(0, 6), bks, formProgress);
                    if (strRet.IndexOf("=") != -1)
                    {
                        _hs_bl[strRet.Substring(0, strRet.IndexOf("="))] = strRet.Substring(strRet.IndexOf("=") + 1);
                    }
                    continue;
                }
                //加入项目名称(项目处理顺序中没有的情况下)
                if (strLineReaded.IndexOf("/X") != 0)
                    continue;
                if (strLineReaded.IndexOf("=") == -1)
                {
                    if (formProgress != null)
                        formProgress.ShowText("*******错误,表框定义公式中 :" + strLineReaded + " 错误,没有=");
                    continue;
                }
                if (strLineReaded.IndexOf("=") != -1)
                {
                    // The item name lies between "/X" and "=", e.g. "/X101=..." gives "101", and
                    // its first entry in arraySX is removed.
                    String _test1 = strLineReaded.Substring(2, strLineReaded.IndexOf("=") - 2);
                    for (int i = 0; i < arraySX.Count; i++)
                    {
                        if (Global.o2s(arraySX[i]) == _test1)
                        {
                            arraySX.RemoveAt(i);
                            break;
                        }
                    }
                }
                // CacuGS returns either a table name or text. Text without "tb_" is split by
                // GetNameFromText and GetCodeFromText into a key and a value in tableResult.
                strLineReaded = CacuGS(strLineReaded, m_str_tbResult, date.Substring(0, 6), bks, formProgress, true, zrzx);
                if (strLineReaded.IndexOf("tb_") == -1)
                    tableResult[Global.GetNameFromText(strLineReaded)] = Global.GetCodeFromText(strLineReaded);
            }
            sr.Close();
        }

        /// <summary>
        /// 活动式数据处理
        /// </summary>
        /// <param name="strBH"></param>
        /// <param name="m_arrayBGDYSX"></param>
        /// <param name="formProgress"></param>
        /// <param name="saGJGZ"></param>
        /// <param name="m_strFPFS"></param>
        /// <param name="m_strType"></param>
        /// <param name="axSpreadsheet"></param>
        /// <param name="date"></param>
        /// <param name="gsfile"></param>
        /// <param name="zrzx"></param>
        public static void PrcessSJCJ_zb(string strBH, ArrayList m_arrayBGDYSX, FormProgressNew formProgress, ArrayList saGJGZ, string m_strFPFS, string m_strType, AxMicrosoft.Office.Interop.Owc11.AxSpreadsheet axSpreadsheet, string date, string gsfile, string zrzx)//增加date 参数20090211
        {
            //20200518 产科 护长的要求 走病区组 所有行
            g_bbgs = 0;
            // The HIS_KBQ switch "1" turns on ward grouping. A zrzx with "病区" but no "组" gives
            // g_bbgs 1; one with "组" after "病区" gives 2 and puts the text between them into
            // g_xzbm, e.g. "内科病区3组" gives "3".
            string t_bbgs = Global.GetSingValue(" select sj from tbyyjbxx_zt where zt = '" + Global.m_strZT + "' and  mc='HIS_KBQ'");
            if (t_bbgs == "1") {
                if (zrzx.IndexOf("病区") != -1 && zrzx.IndexOf("组") == -1)
                    g_bbgs = 1;
                if (zrzx.IndexOf("病区") != -1 && zrzx.IndexOf("组") != -1 && zrzx.IndexOf("组") > zrzx.IndexOf("病区"))
                {
                    g_bbgs = 2;
                    g_xzbm = zrzx.Substring(zrzx.IndexOf("病区") + "病区".Length);
                    g_xzbm = g_xzbm.Substring(0, g_xzbm.IndexOf("组"));
                }

            }


            // These statics are filled before GetTempTable and the monthly passes, which read
            // them.
            g_strBH = strBH;
            g_strType = m_strType;
            g_strDate = date;
            g_formProgress = formProgress;
            // Ledger mode stays on for every CacuGS call in this run.
            g_bzb = true;
            GetTempTable();

            // Layout versions are stored per account set and date. The newest version not after
            // m_strDateTimeCur is used, otherwise the earliest one after it.
            string m_str_tbReportVersion = " tb" + Global.m_strZT + Global.m_strDate + "_Tables ";
            string m_strFromYear = Global.m_strDate.Substring(0, 4) + "0101";
            string m_strToYear = Global.GetMaxDayofMonth(date);


            //增加临时变量
            Hashtable _hs_bl = new Hashtable();
            // Clearing at the start keeps values from an earlier report out of this one.
            g_zbTableResult.Clear();
            Hashtable tableResult = g_zbTableResult;

            string maxDatetime = null;

            maxDatetime = Global.GetSingValue(" Select Version from " + m_str_tbReportVersion + " where Type ='" + m_strType + "' and No = '" + strBH + "' and version <='"
                                                    + m_strDateTimeCur + "' order by version desc");
            if (maxDatetime == "")
            {
                maxDatetime = Global.GetSingValue(" Select Version from " + m_str_tbReportVersion + " where Type ='" + m_strType + "' and No = '" + strBH + "' and version >'"
                                                      + m_strDateTimeCur + "' order by version asc");
            }

            string sql = " select fpfs from " + Global.str_t_bggl + " where no='" + strBH + "' and type='" + m_strType + "' ";
            bool bks;
            // Only fpfs "科室级" gives unit-level output; any other value gives person-level output.
            if (Global.GetSingValue(sql) == "科室级")
                bks = true;
            else
                bks = false;

            //先读取固定项目采集公式
            string temp_GSFile = gsfile;
            // The QSGS formula text is saved to gsfile. If that fails no month is processed, but
            // the output step below still runs when the result table exists.
            if (Global.SaveFileFromDB("Select QSGS from " + m_str_tbReportVersion + " where  No = '" + strBH + "' and type ='" + m_strType + "' and version = '" + maxDatetime + "'", temp_GSFile))
            {
                //系统处理整月数据

                for (DateTime posTime = Global.s2t(m_strFromYear); posTime <= Global.s2t(m_strToYear); posTime = posTime.AddMonths(1))
                {
                    string m_temp_date = posTime.ToString("yyyyMM");


                    // Each month has its own KHDY table, which is used to expand zrzx into that
                    // month's units.
                    string m_kbt = "tb" + Global.m_strZT + m_temp_date + "_KHDY";

                    //2019-08-22 根据科室 病区权限 数据太大  现全院模式下 每月分1次 处理
                    string t_areaid = Global.GetSubZRZX(zrzx, m_kbt);

                    PrcessSJCJ_zb_kjq(strBH, m_arrayBGDYSX, formProgress, saGJGZ, m_strFPFS, m_strType, bks, m_temp_date, gsfile, t_areaid);
                    //2019-08-22
                    g_kjq = m_temp_date;

                }

                

            }

            string strSQL;
            // Output is built only once the result table has been created in this or an earlier
            // run.
            if (saTemptableCreated.Contains(m_str_tbResult))
            {
                //将数据做成Table形式的数据

                if (formProgress != null)
                    formProgress.ShowText("正在组织报表...");


                //202009
                if (tableResult.Count > 0)
                {

                    /*
                     * 插入值
                     */
                    foreach (DictionaryEntry d in tableResult)
                    {
                        String _keyname = Global.o2s(d.Key);
                        String _keycode = Global.o2s(d.Value);
                        //目前没有 类似于2020中的mzzx 字段
                        if (bks)
                        {
                            // Each scalar result is copied as one row for every distinct unit, or
                            // unit and person, already in the result table, with the name as xmbm
                            // and the value pasted in as SQL text; two units and one scalar give
                            // two new rows.
                            strSQL = " select distinct zrzx from " + m_str_tbResult;
                            strSQL = " insert into " + m_str_tbResult + " select '" + _keyname + "',zrzx,'',"
                                                    + _keycode + " from (" + strSQL + ") as a ";
                            Global.ExecuteSQL(strSQL);
                        }
                        else
                        {
                            strSQL = " select distinct zrzx,rygh from " + m_str_tbResult;
                            strSQL = " insert into " + m_str_tbResult + " select '" + _keyname + "',zrzx,rygh,"
                                                    + _keycode + " from (" + strSQL + ") as a ";
                            Global.ExecuteSQL(strSQL);
                        }
                    }
                }

                ConstructTable_zb(m_str_tbResult, axSpreadsheet, m_arrayBGDYSX, m_strFPFS, m_strType, strBH, bks);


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

        //判断文件内容是否只要是工作表公式就行了
        public static bool IsExcelFormulaOnly(String gs)
        {
            // Returns true only for lines that carry none of the engine's own syntax, so they can
            // go straight into a cell.
            ArrayList _gs_search = new ArrayList();
            _gs_search.Add("/I");
            _gs_search.Add("/B");
            _gs_search.Add("/D");
            _gs_search.Add("/X");
            _gs_search.Add("/K");
            _gs_search.Add("/G");
            _gs_search.Add("/R");
            _gs_search.Add("/L");
            _gs_search.Add("/V");
            _gs_search.Add("/?K");
            _gs_search.Add("/SUMF");
            _gs_search.Add("/COUNTF");
            _gs_search.Add("/COUNTV");
            _gs_search.Add("/LOOKUPF");
            _gs_search.Add("/AVERAGEF");
            // "#", "|" or "?" anywhere rules the line out.
            if (gs.IndexOf("#") != -1)
                return false;
            if (gs.IndexOf("|") != -1)
                return false;
            if (gs.IndexOf("?") != -1)
                return false;
            foreach (String _checkstr in _gs_search)
            {
                if (gs.IndexOf("=" + _checkstr) != -1)
                    return false;
                // Tokens longer than two characters rule the line out wherever they appear.
                // Two-character selectors count only after "=", ";", "," or "(", so "B5=C5/K2" is
                // still a spreadsheet formula.
                if (_checkstr.Length > 2)
                {
                    if (gs.IndexOf(_checkstr) != -1)
                        return false;
                }
                if (gs.IndexOf(";" + _checkstr) != -1)
                    return false;
                if (gs.IndexOf("," + _checkstr) != -1)
                    return false;
                if (gs.IndexOf("(" + _checkstr) != -1)
                    return false;
            }
            return true;
        }

        //执行Excel公式
        public static void CalExcel(string strBH, ArrayList m_arrayBGDYSX, AxMicrosoft.Office.Interop.Owc11.AxSpreadsheet axSpreadsheet, string m_strType, string gsfile)
        {
            //调取历史版本数据
            string maxDatetime = null;
            // Picks the layout version the same way as PrcessSJCJ_zb, but from m_strTableName.
            maxDatetime = Global.GetSingValue(" Select Version from " + m_strTableName + " where Type ='" + m_strType + "' and No = '" + strBH + "' and version <='"
                                                    + m_strDateTimeCur + "' order by version desc");
            if (maxDatetime == "")
            {
                maxDatetime = Global.GetSingValue(" Select Version from " + m_strTableName + " where Type ='" + m_strType + "' and No = '" + strBH + "' and version >'"
                                                      + m_strDateTimeCur + "' order by version asc");
            }

            // Cells are unlocked so that formulas can be written into them.
            if (axSpreadsheet != null)
                axSpreadsheet.ActiveSheet.Cells.Locked = false;
            else
                g_WebSpreadsheet.ActiveSheet.Cells.Locked = false;
            string temp_GSFile = gsfile;

            if (Global.SaveFileFromDB("Select QSGS from " + m_strTableName + " where  No = '" + strBH + "' and type ='" + m_strType + "' and version = '" + maxDatetime + "'", temp_GSFile))
            {
                long nCurRow = 0, nRecords = 0;
                ///count the used row. 
                foreach (BGDYSX bgdysx in m_arrayBGDYSX)
                {
                    int nPos = bgdysx.DYBH.IndexOf("-");
                    if (nPos == -1)
                        continue;
                    long nhang = System.Convert.ToInt32(bgdysx.DYBH.Substring(0, nPos));
                    long nlie = System.Convert.ToInt32(bgdysx.DYBH.Substring(nPos + 1));
                    // Highest column number taken from the "row-col" DYBH values.
                    nRecords = System.Math.Max(nRecords, nlie);
                }


                //continue load  
                Worksheet sheet;
                if (axSpreadsheet != null)
                    sheet = axSpreadsheet.ActiveSheet;
                else
                    sheet = g_WebSpreadsheet.ActiveSheet;
                // The "$" substitution below depends on how many rows are in use.
                nCurRow = sheet.UsedRange.Rows.Count;


                StreamReader sr = new StreamReader(temp_GSFile);
                string strLineReaded;
                while ((strLineReaded = sr.ReadLine()) != null)
                {
                    strLineReaded = strLineReaded.Replace(" ", "");
                    strLineReaded = strLineReaded.Trim();
                    if (strLineReaded == "")
                        continue;
                    strLineReaded = strLineReaded.Replace("！", "!");

                    if (strLineReaded.IndexOf("!") == 0)
                        continue;
                    if (strLineReaded.IndexOf("!") != -1)
                        strLineReaded = strLineReaded.Substring(0, strLineReaded.IndexOf("!"));

                    strLineReaded = strLineReaded.ToUpper();
                    //只要excel 公式独立计算
                    if (!IsExcelFormulaOnly(strLineReaded))
                        continue;
                    int ii;
                    string[] s_temp;
                    string s_ncol;
                    // "$" is a row placeholder that is filled with nCurRow-1 and nCurRow, e.g. 10
                    // rows in use writes the formula for rows 9 and 10.
                    if (strLineReaded.IndexOf("$") != -1)
                    {
                        for (ii = (int)nCurRow - 1; ii < nCurRow + 1; ii++)
                        {
                            string s_new_gs = strLineReaded.Replace("$", ii.ToString());
                            // The text before the first "=" is the target cell, and the rest is
                            // joined again with "=", so "A1=B1=C1" writes "=B1=C1" into A1.
                            s_temp = s_new_gs.Split('=');
                            if (s_temp.GetLength(0) < 2)
                                continue;
                            //重新拼接=
                            s_ncol = "";
                            for (int i = 1; i < s_temp.GetLength(0); i++)
                                s_ncol += "=" + s_temp[i].ToString();
                            // A target that fails is skipped silently, and the remaining lines are
                            // still applied.
                            try
                            {
                                sheet.get_Range(s_temp[0], s_temp[0]).Formula = s_ncol;
                            }
                            catch
                            {
                            }
                        }
                    }
                    else
                    {
                        s_temp = strLineReaded.Split('=');
                        if (s_temp.GetLength(0) < 2)
                            continue;
                        //重新拼接=
                        s_ncol = "";
                        for (int i = 1; i < s_temp.GetLength(0); i++)
                            s_ncol += "=" + s_temp[i].ToString();
                        try
                        {
                            sheet.get_Range(s_temp[0], s_temp[0]).Formula = s_ncol;
                        }
                        catch
                        {

                        }
                    }
                }
                sr.Close();
            }
        }

        public static string WebGetPage(string bh, string zrzx, string kjq, string m_strType, string path, SpreadsheetClass axSpreadsheet)
        {
            // Set first: the LoadTable, processing and CalExcel calls below pass no ActiveX sheet
            // and fall back to this one.
            g_WebSpreadsheet = axSpreadsheet;
            GetTempTable();

            string strPath = "";
            string filename = "Temp.htm";

            // A trailing backslash is added so that file names can be appended to the path.
            if (path[path.Length - 1] != '\\')
                path = path + "\\";

            g_path = path;
            strPath = path + filename;
            // The old Temp.htm is removed before a fresh export.
            if (File.Exists(strPath))
                File.Delete(strPath);


            ArrayList m_arrayBGDYSX = new ArrayList();
            LoadTable(bh, path, "考核查询", axSpreadsheet, m_arrayBGDYSX);

            string strFPFS_t = Global.GetSingValue(" select fpfs from " + m_strBGGL + " where no='" + bh.Replace("'", "''") + "' and type='" + m_strType.Replace("'", "''") + "'");
            String temp_GSFile1 = path + "gs.txt";

            // "固定式" runs the fixed process and then the spreadsheet formulas. "活动式" runs
            // PrcessSJCJ. "账簿式" runs the ledger pass, then the fixed pass, then the formulas. Any
            // other value exports the loaded layout as it is.
            if (strFPFS_t == "固定式")
            {
                PrcessKHCX_gd(bh, kjq, zrzx, temp_GSFile1, m_arrayBGDYSX, null, null);
                CalExcel(bh, m_arrayBGDYSX, null, m_strType, temp_GSFile1);
            }
            else if (strFPFS_t == "活动式" || strFPFS_t == "账簿式")
            {
                //从资源中得到数据采集公式处理部分
                ArrayList saGJGZ_r = new ArrayList();
                saGJGZ_r.Clear();
                ArrayList saGJGZ = new ArrayList();

                //从配置表里面得到公式处理部分
                String gs_t = " select gs from " + Global.str_t_xmcb_gs + " where type='3' order by line";
                Global.FillArrayList1(saGJGZ, gs_t);
                for (int i_t = 0; i_t < saGJGZ.Count; i_t++)
                {
                    string gstr = saGJGZ[i_t].ToString().Trim();
                    Global.ReplaceQJ(ref gstr);
                    gstr = gstr.Replace(" ", "");
                    gstr = gstr.ToUpper();
                    if (gstr.IndexOf("!") != -1)
                        gstr = gstr.Substring(0, gstr.IndexOf("!"));

                    gstr = gstr.Trim();
                    if (gstr == "")
                        continue;
                    saGJGZ_r.Add(gstr);
                }
                //活动式处理
                g_bzb = false;
                //活动式
                if (strFPFS_t == "活动式")
                    PrcessSJCJ(bh, m_arrayBGDYSX, null, saGJGZ_r, "经常", "考核查询", null, kjq, temp_GSFile1, zrzx);
                else if (strFPFS_t == "账簿式")
                {
                    g_bzb = true;
                    PrcessSJCJ_zb(bh, m_arrayBGDYSX, null, saGJGZ_r, "经常", m_strType, null, kjq, temp_GSFile1, zrzx);
                    PrcessKHCX_gd(bh, kjq, zrzx, temp_GSFile1, m_arrayBGDYSX, null, null);
                    CalExcel(bh, m_arrayBGDYSX, null, m_strType, temp_GSFile1);
                }
            }


            // The sheet is exported to Temp.htm. Temp1.htm is then written as a wrapper page whose
            // embedded spreadsheet loads Temp.htm through HTMLURL, and the wrapper's file name is
            // returned.
            axSpreadsheet.Export(strPath, SheetExportActionEnum.ssExportActionNone, SheetExportFormat.ssExportHTML);

            //合成ActiveX工作表
            filename = "Temp1.htm";
            strPath = path + filename;
            if (File.Exists(strPath))
                File.Delete(strPath);

            StreamWriter sw = new StreamWriter(strPath, false);
            sw.WriteLine("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\" >");
            sw.WriteLine("<HTML>");
            sw.WriteLine("<FONT face=\"宋体\">");
            sw.WriteLine("<OBJECT style=\"WIDTH: 100%; HEIGHT: 100%\" classid=\"clsid:0002E559-0000-0000-C000-000000000046\"\tVIEWASTEXT>");
            sw.WriteLine("<PARAM NAME=\"DataType\" VALUE=\"HTMLDATA\">");
            sw.WriteLine("<PARAM NAME=\"HTMLURL\" VALUE=\"" + "Temp.htm" + "\">");
            sw.WriteLine("<PARAM NAME=\"AllowPropertyToolbox\" VALUE=\"-1\">");
            sw.WriteLine("<PARAM NAME=\"AutoFit\" VALUE=\"0\">");
            sw.WriteLine("<PARAM NAME=\"Calculation\" VALUE=\"-4105\">");
            // Only column-heading display is copied from the current sheet; every other parameter
            // is fixed.
            sw.WriteLine("<PARAM NAME=\"DisplayColumnHeadings\" VALUE=\"" + axSpreadsheet.DisplayColumnHeadings.ToString() + "\">");
            sw.WriteLine("<PARAM NAME=\"DisplayGridlines\" VALUE=\"0\">");
            sw.WriteLine("<PARAM NAME=\"DisplayHorizontalScrollBar\" VALUE=\"-1\">");
            sw.WriteLine("<PARAM NAME=\"DisplayPropertyToolbox\" VALUE=\"0\">");
            sw.WriteLine("<PARAM NAME=\"DisplayRowHeadings\" VALUE=\"0\">");
            sw.WriteLine("<PARAM NAME=\"DisplayTitleBar\" VALUE=\"0\">");
            sw.WriteLine("<PARAM NAME=\"DisplayToolbar\" VALUE=\"0\">");
            sw.WriteLine("<PARAM NAME=\"DisplayVerticalScrollBar\" VALUE=\"-1\">");
            sw.WriteLine("<PARAM NAME=\"DisplayWorkbookTabs\" VALUE=\"-1\">");
            sw.WriteLine("<PARAM NAME=\"EnableEvents\" VALUE=\"-1\">");
            sw.WriteLine("<PARAM NAME=\"MaxHeight\" VALUE=\"80%\">");
            sw.WriteLine("<PARAM NAME=\"MaxWidth\" VALUE=\"100%\">");
            sw.WriteLine("<PARAM NAME=\"MoveAfterReturn\" VALUE=\"-1\">");
            sw.WriteLine("<PARAM NAME=\"MoveAfterReturnDirection\" VALUE=\"-4121\">");
            sw.WriteLine("<PARAM NAME=\"RightToLeft\" VALUE=\"0\">");
            sw.WriteLine("<PARAM NAME=\"ScreenUpdating\" VALUE=\"-1\">");
            sw.WriteLine("<PARAM NAME=\"LockedDown\" VALUE=\"0\">");
            sw.WriteLine("<PARAM NAME=\"ConnectedToChart\" VALUE=\"0\">");
            sw.WriteLine("<PARAM NAME=\"DefaultQueryOnLoad\" VALUE=\"-1\">");
            sw.WriteLine("<PARAM NAME=\"EnableUndo\" VALUE=\"-1\">");
            sw.WriteLine("</OBJECT>");
            sw.WriteLine("</FONT>");
            sw.WriteLine("</body>");
            sw.WriteLine("</HTML>");
            sw.Close();
            return filename;
        }
        public static void ProcessKHSJCJ(string strBH, string dateFrom, string dateTo, string path, FormProgressNew formProgress, AxMicrosoft.Office.Interop.Owc11.AxSpreadsheet axSpreadsheet)
        {
            //临时表的处理
            GetTempTable();
            ArrayList m_arrayBGDYSX = new ArrayList();
            if (path[path.Length - 1] != '\\')
                path = path + "\\";
            LoadTable(strBH, path, "考核", axSpreadsheet, m_arrayBGDYSX);

            //从配置表里面得到公式处理部分
            ArrayList saGJGZ_r = new ArrayList();
            saGJGZ_r.Clear();

            ArrayList saGJGZ = new ArrayList();
            String gs_t = " select gs from " + Global.str_t_xmcb_gs + " where type='3' order by line";
            Global.FillArrayList1(saGJGZ, gs_t);
            for (int i_t = 0; i_t < saGJGZ.Count; i_t++)
            {
                string gstr = saGJGZ[i_t].ToString().Trim();
                Global.ReplaceQJ(ref gstr);
                gstr = gstr.Replace(" ", "");
                gstr = gstr.ToUpper();
                if (gstr.IndexOf("!") != -1)
                    gstr = gstr.Substring(0, gstr.IndexOf("!"));

                gstr = gstr.Trim();
                if (gstr == "")
                    continue;
                saGJGZ_r.Add(gstr);
            }
            //把目前的数据清除
            if (saTemptableCreated.Contains(m_str_tbResult))
            {
                gs_t = " delete from " + m_str_tbResult;
                Global.ExecuteSQL(gs_t);
            }

            //考核类型
            string m_strType = "考核";
            //得到采集数据的方式



            string _fspl = Global.GetSingValue(" select fspl from " + m_strBGGL + " where no='" + strBH + "' and type='考核'");

            string strFPFS = Global.GetSingValue("select fpfs from " + m_strBGGL + " where no = '" + strBH + "' and type ='" + m_strType + "'");



            String temp_GSFile = path + "gs.txt";

            // With fspl "经常" there is one pass, with dateTo set to dateFrom and the period cut to
            // yyyyMM; otherwise there is one pass per day, both ends included.
            if (_fspl == "经常")
                dateTo = dateFrom;

            DateTime dt1 = Global.s2t(dateFrom);
            DateTime dt2 = Global.s2t(dateTo);
            //对时间序列再处理

            string strSQL;
            for (DateTime posTime = dt1; posTime <= dt2; posTime = posTime.AddDays(1))
            {
                //设计时间
                m_strDateTimeCur = posTime.ToString("yyyyMMdd");
                if (_fspl == "经常")
                    m_strDateTimeCur = m_strDateTimeCur.Substring(0, 6);
                PrcessSJCJ(strBH, m_arrayBGDYSX, formProgress, saGJGZ_r, strFPFS, m_strType, axSpreadsheet, m_strDateTimeCur, temp_GSFile);
                // PrcessSJCJ（GetTempTable）把 m_strDateTimeCur 设回了 m_strDateD：这一天的表按这一天存
                m_strDateTimeCur = posTime.ToString(_fspl == "经常" ? "yyyyMM" : "yyyyMMdd");
                CalExcel(strBH, m_arrayBGDYSX, axSpreadsheet, m_strType, temp_GSFile);

                //把结果保存


                string dwmc = " select mc from tb_his_zt where bh='" + Global.m_strZT + "'";
                dwmc = Global.GetSingValue(dwmc);
                string strWay = "自动采集";
                string strSJLY = "";
                string date1 = m_strDateTimeCur;
                string date2 = m_strDateTimeCur;

                string path1 = "";
                // Report records go to the BGXX table of the month given by the first six
                // characters of the period.
                string m_strTableReport = " tb" + Global.m_strZT + m_strDateTimeCur.Substring(0, 6) + "_BGXX ";
                // Adds one record per pass holding the report number, type, unit name, "自动采集" and
                // the period.
                strSQL = " Insert into " + m_strTableReport + " values('" + strBH + "','" + m_strType + "','" + dwmc + "','" + strWay + "','"
                                            + strSJLY + "','" + date1 + "','','" + date2 + "',0xffffffff,'" + path1 + "')";
                Global.ExecuteSQL(strSQL);

                // The sheet HTML is exported to the formula file's path, so the file holds the
                // export until CalExcel saves the formulas there again.
                axSpreadsheet.Export(temp_GSFile, SheetExportActionEnum.ssExportActionNone, SheetExportFormat.ssExportHTML);
                // SaveFileToDB binds the exported file to @image and updates the record matched on
                // number, type and DateTime_CZ.
                strSQL = " UPDATE  " + m_strTableReport + " set frame =@image  where  No ='" + strBH + "' and Type ='" + m_strType + "' and DateTime_CZ = '" + date2 + "'";
                Global.SaveFileToDB(strSQL, "image", temp_GSFile);
                ////保存文本信息
                ClassBBSave.SaveSpreadToTable(m_strDateTimeCur, strBH, m_strType, strFPFS, "", m_arrayBGDYSX, axSpreadsheet);
            }
        }

    }

}
