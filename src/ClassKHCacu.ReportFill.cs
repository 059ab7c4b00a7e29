/*
 * Turns stored report formula scripts into filled spreadsheet reports. Each public entry point
 * finds the script version for a report number and type, saves its QSGS text to the file passed
 * in, and reads it line by line. PrcessSJCJ evaluates "#" variable lines and "/X" item lines into
 * a shared result table (xmbm, zrzx, rygh, sj), computes the listed items that no script line
 * defined, and passes the table to ConstructTable. PrcessKHCX_sql runs sectioned scripts that
 * build and run a stored procedure and show its rows. PrcessKHCX_gd sends each line to
 * ProcessKHCX_gd_gs, which writes values into worksheet cells. They share static state (g_strBH,
 * g_formProgress, m_str_tbResult) and a per-run variable table, so line order matters.
 */
using System;
using Microsoft.Office.Interop.Owc11;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Security.Cryptography;

namespace VELRETRO
{
    public partial class ClassKHCacu
    {
        /// <summary>
        /// Computes one item code by its zblx type and returns false only when a handler fails or
        /// the HIS connection is missing; the caller then stops the whole report. An unknown code
        /// (empty zblx) or an unhandled type returns true, so that item is simply skipped.
        /// </summary>
        static bool ProcessXM(string xmbm, FormProgressNew progress, ArrayList saGJGZ, string m_strFPFS, string date)
        {
            String sql = " select zblx from " + Global.str_t_JXKHZB + " where bm='" + EscapeSqlLiteral(xmbm) + "'";
            string type = Global.GetSingValue(sql);
            if (type == "")
                return true;
            // Types 3, 1, 6 and 7 are read through the HIS intermediate database, so a connection
            // string must exist first.
            if ((type == "3") || (type == "1") || (type == "6") || (type == "7"))
            {
                // The connection string is cached in m_constr_his on first use: null means not yet
                // loaded, while an empty string means loaded but not defined, which fails the
                // item.
                if (m_constr_his == null)
                    m_constr_his = Global.GetHISConnstr();

                if (m_constr_his == "")
                {
                    if (progress != null)
                        progress.ShowText("    没有定义his中间库连接 ");
                    return false;
                }
                if (!HISXM(xmbm, type, progress, saGJGZ, date))
                    return false;
            }
            else if ((type[0] == '4') || (type[0] == '2') || (type == "5") || (type == "8"))
            {
                // Any type starting with '4' or '2' (for example "4" or "21"), or exactly "5" or
                // "8", goes to CBXM with the allocation mode. Indexing type[0] cannot fail here
                // because an empty type has already returned.
                if (!CBXM(xmbm, type, progress, saGJGZ, m_strFPFS, date))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Convenience overload that forwards every argument and passes an empty
        /// responsibility-center selection.
        /// </summary>
        public static void PrcessSJCJ(string strBH,
          ArrayList m_arrayBGDYSX,
          FormProgressNew formProgress,
          ArrayList saGJGZ,
          string m_strFPFS,
          string m_strType,
          AxMicrosoft.Office.Interop.Owc11.AxSpreadsheet axSpreadsheet,
          string date,
          string gsfile)
        {

            PrcessSJCJ(strBH,
             m_arrayBGDYSX,
             formProgress,
             saGJGZ,
             m_strFPFS,
             m_strType,
             axSpreadsheet,
             date,
             gsfile, "");
        }

        /// <summary>
        /// Builds a report by running its formula script into the result table, computing any
        /// listed item codes the script did not define, spreading constants over every row, and
        /// finally laying the table out in the spreadsheet.
        /// </summary>
        public static void PrcessSJCJ(string strBH,
            ArrayList m_arrayBGDYSX,
            FormProgressNew formProgress,
            ArrayList saGJGZ,
            string m_strFPFS,
            string m_strType,
            AxMicrosoft.Office.Interop.Owc11.AxSpreadsheet axSpreadsheet,
            string date,
            string gsfile,
            string zrzxsel)
        {
            // The globals are set before any formula is evaluated because the calculation helpers
            // called below read them.
            g_bbgs = 0;
            GetTempTable();
            g_strBH = strBH;
            g_strType = m_strType;
            g_strDate = date;
            g_formProgress = formProgress;

            // The version table name comes from the current account set and date globals, with
            // spaces on both sides so it can be joined straight into SQL.
            string m_strtbVersion = " tb" + Global.m_strZT + Global.m_strDate + "_Tables ";
            // For an allocation mode containing "经常" only the first six characters of date are
            // kept. Later code always takes date.Substring(0, 6), so date must be at least six
            // characters long.
            if (m_strFPFS.IndexOf("经常") != -1)
                date = date.Substring(0, 6);

            ArrayList arrXmBMs = new ArrayList();

            // Collects item codes from cells whose DYBH contains a dash and whose attribute is
            // item code or item name. Codes later defined by an "/X" line are removed, so only the
            // rest are computed by ProcessXM.
            foreach (BGDYSX bGDYSX in m_arrayBGDYSX)
            {
                BGDYSX bgdysx = (BGDYSX)bGDYSX;
                int p = bgdysx.DYBH.IndexOf("-");
                if (p == -1) continue;
                if ((bgdysx.DYSX == "项目代码") || (bgdysx.DYSX == "项目名称")) // 		项目编码
                {
                    arrXmBMs.Add(bgdysx.BM);
                }
            }

            Hashtable oHTRYBM = new Hashtable();

            Hashtable oHTPara = new Hashtable();
            string m_strCode = null;
            // Picks the newest version at or before m_strDateTimeCur, or failing that the oldest
            // one after it. For example, with versions 100 and 200 and a current value of 150 it
            // takes 100; with a current value of 50 the first query finds nothing and the second
            // returns 100.
            String sql = " Select Version from " + m_strtbVersion + " where Type ='" + EscapeSqlLiteral(m_strType) + "' and No = '" + EscapeSqlLiteral(strBH) + "' and version <='" + EscapeSqlLiteral(m_strDateTimeCur) + "' order by version desc";
            m_strCode = Global.GetSingValue(sql);
            if (m_strCode == "")
            {
                sql = " Select Version from " + m_strtbVersion + " where Type ='" + EscapeSqlLiteral(m_strType) + "' and No = '" + EscapeSqlLiteral(strBH) + "' and version >'" + EscapeSqlLiteral(m_strDateTimeCur) + "' order by version asc";
                m_strCode = Global.GetSingValue(sql);
            }

            sql = " select fpfs from " + Global.str_t_bggl + " where no='" + EscapeSqlLiteral(strBH) + "' and type='" + EscapeSqlLiteral(m_strType) + "' ";
            string fpfs = Global.GetSingValue(sql);
            bool bKSJCL;
            // bKSJCL true means department-level: result rows are keyed by zrzx only and rygh is
            // left empty when constants are spread out below.
            if (fpfs == "科室级")
                bKSJCL = true;
            else bKSJCL = false;

            // An assessment query is department-level unless some dashed cell shows a person name
            // or person code, in which case rows are kept per person.
            if (m_strType == "考核查询")
            {
                bKSJCL = true;
                foreach (BGDYSX bGDYSX in m_arrayBGDYSX)
                {
                    BGDYSX bgdysx = (BGDYSX)bGDYSX;
                    int p = bgdysx.DYBH.IndexOf("-");
                    if (p == -1) continue;
                    if ((bgdysx.DYSX == "人员名称") || (bgdysx.DYSX == "人员代码"))
                    {
                        bKSJCL = false;
                        break;
                    }
                }
            }
            string filename = gsfile;
            string str_sql = "Select QSGS from " + m_strtbVersion + " where  No = '" + EscapeSqlLiteral(strBH) + "' and type ='" + EscapeSqlLiteral(m_strType) + "' and version = '" + EscapeSqlLiteral(m_strCode) + "'";
            // The script runs only if SaveFileFromDB reports that it wrote the file; otherwise
            // nothing is evaluated and the report is treated as having no data.
            if (Global.SaveFileFromDB(str_sql, filename))
            {
                // saTemptableCreated makes sure the result table is created only once. Its
                // membership is also the test further down for whether the report has any data.
                if (!saTemptableCreated.Contains(m_str_tbResult))
                {
                    sql = " create table " + m_str_tbResult + " ( xmbm varchar(50),zrzx varchar(50),rygh varchar(50),sj float ) ";
                    Global.ExecuteSQL(sql);
                    saTemptableCreated.Add(m_str_tbResult);
                }
                StreamReader objReader = new StreamReader(filename);
                string sLine = "";
                while ((sLine = objReader.ReadLine()) != null)
                {
                    // Normalises each line: all spaces are removed, the full-width "！" becomes
                    // "!", lines starting with "!" are comments, text after "!" is dropped, and
                    // the rest is uppercased. For example "/x001 = a ！note" becomes "/X001=A".
                    sLine = sLine.Replace(" ", "");
                    sLine = sLine.Trim();
                    if (sLine == "")
                        continue;
                    sLine = sLine.Replace("！", "!");
                    if (sLine.IndexOf("!") == 0)
                        continue;
                    if (sLine.IndexOf("!") != -1)
                        sLine = sLine.Substring(0, sLine.IndexOf("!"));
                    sLine = sLine.ToUpper();
                    if (formProgress != null)
                        formProgress.ShowText(sLine);
                    // Variables are substituted from oHTPara before the line is tested, so a "#"
                    // variable is visible only to lines that come after its definition.
                    sLine = RepalceVar(sLine, oHTPara);

                    if (IsExcelFormulaOnly(sLine))
                        continue;
                    // "/?K" becomes "/K" followed by the code of the selected center, and "/G"
                    // becomes "/K^", before the line is evaluated.
                    sLine = sLine.Replace("/?K", "/K" + VELRETRO.Global.GetCodeFromText(zrzxsel));
                    sLine = sLine.Replace("/G", "/K^");
                    // A "#" line defines a variable: CacuBL evaluates it, and a result of the form
                    // NAME=VALUE is stored in oHTPara for later lines.
                    if (sLine.IndexOf("#") == 0)
                    {
                        sLine = CacuBL(sLine, m_str_tbResult, date.Substring(0, 6), bKSJCL, formProgress);
                        if (sLine.IndexOf("=") != -1)
                            oHTPara[sLine.Substring(0, sLine.IndexOf("="))] = sLine.Substring(sLine.IndexOf("=") + 1);
                    }
                    else if (sLine.IndexOf("/X") == 0)
                    {
                        // An "/X" line without "=" is only reported and skipped.
                        if (sLine.IndexOf("=") == -1)
                        {
                            if (formProgress != null)
                                formProgress.ShowText("*******错误,表框定义公式中 :" + sLine + " 错误,没有=");
                        }
                        else
                        {
                            if (sLine.IndexOf("=") != -1)
                            {
                                // The item code is the text between "/X" and "=". For example
                                // "/X001=..." gives "001". Its first match is removed from
                                // arrXmBMs so the item is not computed a second time.
                                string strXMBM = sLine.Substring(2, sLine.IndexOf("=") - 2);
                                for (int k = 0; k < arrXmBMs.Count; k++)
                                {
                                    if (Global.o2s(arrXmBMs[k]) == strXMBM)
                                    {
                                        arrXmBMs.RemoveAt(k);
                                        break;
                                    }
                                }
                            }
                            // When CacuGS returns text with no "tb_" in it, the line is treated as
                            // a constant. GetNameFromText and GetCodeFromText split that text into
                            // key and value, which go into oHTRYBM to be spread out later.
                            sLine = CacuGS(sLine, m_str_tbResult, date.Substring(0, 6), bKSJCL, formProgress);
                            if (sLine.IndexOf("tb_") == -1)
                                oHTRYBM[Global.GetNameFromText(sLine)] = Global.GetCodeFromText(sLine);
                        }
                    }
                }
                objReader.Close();
            }

            //计算新的项目	
            for (int j = 0; j < arrXmBMs.Count; j++)
            {
                // Remaining item codes are computed in list order. The first failure returns at
                // once, without building the report and without stopping the progress form.
                if (formProgress != null)
                    formProgress.ShowText("正在处理项目编码:" + arrXmBMs[j].ToString() + "...");
                if (!ProcessXM(arrXmBMs[j].ToString(), formProgress, saGJGZ, m_strFPFS, date))
                    return;
            }

            // If the result table was never registered, there is nothing to show and only a
            // message is given.
            if (saTemptableCreated.Contains(m_str_tbResult))
            {
                if (formProgress != null)
                    formProgress.ShowText("正在组织报表...");
                // Each constant becomes one row for every distinct zrzx (or zrzx and rygh pair)
                // already in the table. For example, with centers A and B and a constant K=5 at
                // department level, the rows (K,A,'',5) and (K,B,'',5) are added. The value is
                // inserted unquoted, as a numeric expression.
                if (oHTRYBM.Count > 0)
                {
                    foreach (DictionaryEntry o in oHTRYBM)
                    {
                        string strKey = Global.o2s(o.Key);
                        string strValue = Global.o2s(o.Value);
                        if (bKSJCL)
                        {
                            sql = " select distinct zrzx from " + m_str_tbResult;
                            sql = " insert into " + m_str_tbResult + " select '" + EscapeSqlLiteral(strKey) + "',zrzx,''," + strValue + " from (" + sql + ") as a ";
                            Global.ExecuteSQL(sql);
                        }
                        else
                        {
                            sql = " select distinct zrzx,rygh from " + m_str_tbResult;
                            sql = " insert into " + m_str_tbResult + " select '" + EscapeSqlLiteral(strKey) + "',zrzx,rygh," + strValue + " from (" + sql + ") as a ";
                            Global.ExecuteSQL(sql);
                        }
                    }
                }

                // ConstructTable receives the selected center as well, because it lays the result
                // table out in the cells.
                ConstructTable(m_str_tbResult, axSpreadsheet, m_arrayBGDYSX, m_strFPFS, m_strType, strBH, zrzxsel);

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
        /// Runs a sectioned script that uses m_strTableName rather than the dated version table.
        /// Marker lines choose the section, and content lines build a stored procedure, show its
        /// rows in the sheet and apply cell formulas.
        /// </summary>
        public static void PrcessKHCX_sql(string strBH, string kjq, string zrzx, string gsfile, ArrayList m_arrayBGDYSX, AxMicrosoft.Office.Interop.Owc11.AxSpreadsheet axSpreadsheet, FormProgressNew formProgress, string m_strType)
        {
            g_strBH = strBH;
            g_strType = g_strType;
            g_formProgress = formProgress;
            GetTempTable();

            Hashtable oHTPara = new Hashtable();
            string m_strCode = null;
            String sql = " Select Version from " + m_strTableName + " where Type ='" + EscapeSqlLiteral(m_strType) + "' and No = '" + EscapeSqlLiteral(strBH) + "' and version <='" + EscapeSqlLiteral(m_strDateTimeCur) + "' order by version desc";
            m_strCode = Global.GetSingValue(sql);
            if (m_strCode == "")
            {
                sql = " Select Version from " + m_strTableName + " where Type ='" + EscapeSqlLiteral(m_strType) + "' and No = '" + EscapeSqlLiteral(strBH) + "' and version >'" + EscapeSqlLiteral(m_strDateTimeCur) + "' order by version asc";
                m_strCode = Global.GetSingValue(sql);
            }
            string filename = gsfile;

            string str_sql = "Select QSGS from " + m_strTableName + " where  No = '" + EscapeSqlLiteral(strBH) + "' and type ='" + EscapeSqlLiteral(m_strType) + "' and version = '" + EscapeSqlLiteral(m_strCode) + "'";
            if (Global.SaveFileFromDB(str_sql, filename))
            {
                Microsoft.Office.Interop.Owc11.Worksheet objOWC_sheet;
                // The embedded control is used when one is given; otherwise g_WebSpreadsheet is
                // used. The same choice is made again for ScreenUpdating below.
                if (axSpreadsheet != null)
                    objOWC_sheet = axSpreadsheet.ActiveSheet;
                else
                    objOWC_sheet = g_WebSpreadsheet.ActiveSheet;

                StreamReader objReader = new StreamReader(filename);
                string sLine = "";
                // realm is a fresh temporary table name that ReplaceSQLProcedure can place into
                // procedure text.
                string realm = Global.GetTempTableName();
                String startpoint = "A2";
                String startrow = "";
                String sqlproc = "";
                int type = -1;
                // type is the current section: -1 before any marker (content is ignored), 0 start
                // cell, 1 procedure body, 2 data display, 3 calculation. A marker line only
                // switches the section.
                while ((sLine = objReader.ReadLine()) != null)
                {
                    if (formProgress != null)
                        formProgress.ShowText(sLine);
                    // Unlike the other readers, spaces are kept and text after an inline "!" is
                    // not removed, because these lines are SQL. Only lines that start with "!" are
                    // comments.
                    Global.ReplaceQJ(ref sLine);
                    sLine = sLine.Trim();
                    if (sLine.IndexOf("!") == 0)
                        continue;
                    sLine = sLine.ToUpper();
                    if (sLine == "")
                        continue;

                    if (sLine.IndexOf("@起始单元格") != -1)
                    {
                        type = 0;
                    }
                    else if (sLine.IndexOf("@过程") != -1)
                    {
                        type = 1;
                        sqlproc = "";
                    }
                    else if (sLine.IndexOf("@数据显示") != -1)
                    {
                        type = 2;
                    }
                    else if (sLine.IndexOf("@计算") != -1)
                    {
                        type = 3;
                    }
                    else if (type == 0)
                    {
                        // Every start-cell line replaces startpoint, but startrow is taken only
                        // once, from the second part GetANPart returns for the first such line.
                        startpoint = sLine;
                        if (startrow == "")
                        {
                            String colno = "";
                            Global.GetANPart(ref colno, ref startrow, sLine);
                        }
                    }
                    else if (type == 1)
                    {
                        // Procedure lines get variable and placeholder substitution; "#" lines
                        // define variables, and every other line is appended to the body.
                        sLine = RepalceVar(sLine, oHTPara);
                        sLine = Global.ReplaceSQLProcedure(kjq, zrzx, "tb" + Global.m_strZT + Global.m_strDate + "_khdy", realm, sLine);
                        if (sLine.IndexOf("#") == 0)
                        {
                            if (sLine.IndexOf("=") != -1)
                                oHTPara[sLine.Substring(0, sLine.IndexOf("="))] = sLine.Substring(sLine.IndexOf("=") + 1);
                        }
                        else
                            sqlproc = sqlproc + " " + sLine;
                    }
                    else if (type == 2)
                    {
                        ///////////////////////创建过程///////////////////////////////////////////
                        sql = " DROP PROCEDURE cxbb_query";
                        // Each display line drops, recreates and runs cxbb_query from the body
                        // built so far. The body is cleared only at a new "@过程" marker, so several
                        // display lines run the same body again.
                        if (formProgress != null)
                            formProgress.ShowText(sql);
                        Global.ExecuteSQL(sql);
                       
                        sql = " create PROCEDURE cxbb_query as " + sqlproc;
                        if (formProgress != null)
                            formProgress.ShowText(sql);
                        Global.ExecuteSQL(sql);
 
                        sql = " exec cxbb_query ";
                        if (formProgress != null)
                            formProgress.ShowText(sql + "....");
                        Global.ExecuteSQL(sql);
                       
                        if (formProgress != null)
                            formProgress.ShowText("准备数据...");
                        // The display line is then substituted the same way and used as the query
                        // whose rows ShowDataInOWC writes at startpoint.
                        sLine = RepalceVar(sLine, oHTPara);
                        sLine = Global.ReplaceSQLProcedure(kjq, zrzx, "tb" + Global.m_strZT + Global.m_strDate + "_khdy", realm, sLine);
                        // Screen updating is turned off while rows are written and turned back on
                        // afterwards. ShowDataInOWC takes startpoint by ref, so a later display
                        // line uses whatever value it leaves there.
                        if (axSpreadsheet != null)
                            axSpreadsheet.ScreenUpdating = false;
                        else
                            g_WebSpreadsheet.ScreenUpdating = false;

                        Global.ShowDataInOWC(sLine, objOWC_sheet, ref startpoint);

                        if (axSpreadsheet != null)
                            axSpreadsheet.ScreenUpdating = true;
                        else
                            g_WebSpreadsheet.ScreenUpdating = true;
                    }
                    else if (type == 3)
                    {
                        // Calculation lines read the row bounds from startpoint after display and
                        // store them as "lastrow" and "startrow", so variable substitution and
                        // "/Q" formulas can use them.
                        String firstrow = "";
                        String lastrow = "";
                        Global.GetANPart(ref firstrow, ref lastrow, startpoint);

                        oHTPara["lastrow"] = lastrow;
                        oHTPara["startrow"] = startrow;

                        ProcessKHCX_gd_gs(oHTPara, Global.O2I(lastrow), Global.O2I(startrow), "", sLine, kjq, zrzx, axSpreadsheet, formProgress);
                    } 
                }
                if (formProgress != null)
                    formProgress.ShowText("处理结束");

                objReader.Close();
            }
        }

        /// <summary>
        /// Normalises one script line the same way PrcessSJCJ does, then either runs a special
        /// lookup function or rewrites placeholders and hands the line to the single-line or
        /// multi-line cell writer.
        /// </summary>
        static void ProcessKHCX_gd_gs(Hashtable htVar, int nlastRow, int nstartRow, string stbzrzx, string gs, string kjq, string zrzx, AxMicrosoft.Office.Interop.Owc11.AxSpreadsheet axSpreadsheet, FormProgressNew formProgress)
        {
            Global.ReplaceQJ(ref gs);
            gs = gs.Replace(" ", "");
            gs = gs.Trim();
            if (gs.IndexOf("!") == 0)
                return;
            if (gs.IndexOf("!") != -1)
                gs = gs.Substring(0, gs.IndexOf("!"));
            gs = gs.ToUpper();

            // "/X" item lines and plain spreadsheet formulas are ignored in this mode.
            if (gs.IndexOf("/X") == 0)
                return;

            if (IsExcelFormulaOnly(gs))
                return;

            // For the special functions a trailing "/" is added so GetFormulaPart can find the
            // code between "/X" and the next "/". For example "B3=/TZZY/X001" gives "001". The
            // text before "=" is the target cell, and the looked-up value is written into it.
            if (gs.IndexOf("/TZZY") != -1)//特殊函数
            {                
                gs = gs + "/";
                ArrayList arrMHFormula = new ArrayList();
                Global.GetFormulaPart(gs, "/X", "/", arrMHFormula);
                if (arrMHFormula.Count <= 0)
                    return;
                string str_ZGBM = arrMHFormula[0].ToString();
                string str_zrzx = Global.GetCodeFromText(zrzx);
                // Matches the center code and the item code each followed by a space, and only
                // counts rows that have a non-empty shry and a non-empty jcsy.
                string sql = " select jcsy from tb" + Global.m_strZT + kjq.Substring(0, 6) + 
                    "_jxkh_tz where zrzx like '" + EscapeSqlLiteral(str_zrzx) + " %' and khxm like '" + EscapeSqlLiteral(str_ZGBM) + "  %' and shry <>'' and shry is not null and len(jcsy)>0";
                string[] arrFormula = gs.Split(new char[] { '=' });
                if (arrFormula.GetLength(0) > 1)
                {
                    gs = arrFormula[0] + "=" + Global.GetSingValue(sql);
                    CalExcelSingleFormula(gs, kjq, formProgress, htVar, axSpreadsheet);
                }
            }
            else if (gs.IndexOf("/IKHKS") != -1)
            {
                gs = gs + "/";
                ArrayList arrMHFormula = new ArrayList();
                Global.GetFormulaPart(gs, "/X", "/", arrMHFormula);
                if (arrMHFormula.Count <= 0)
                    return;
                string str_ZGBM = arrMHFormula[0].ToString();
                // "/IKHKS" is a two-step lookup: first the item's khks code from _jxkhzb, then
                // that code's mc name from _khdy.
                String sql = " select khks from tb" + Global.m_strZT + kjq.Substring(0, 6) + "_jxkhzb where bm= '" + EscapeSqlLiteral(str_ZGBM) + "'";

                String str_mc = Global.GetSingValue(sql).Trim();
                sql = " select mc from tb" + Global.m_strZT + kjq.Substring(0, 6) + "_khdy where bm= '" + EscapeSqlLiteral(str_mc) + "'";

                str_mc = Global.GetSingValue(sql).Trim();
                string[] arrFormula = gs.Split(new char[] { '=' });
                if (arrFormula.GetLength(0) > 1)
                {
                    gs = arrFormula[0] + "=" + str_mc;
                    CalExcelSingleFormula(gs, kjq, formProgress, htVar, axSpreadsheet);
                }
            }
            else if (gs.IndexOf("/IJBFZ") != -1)
            {
                gs = gs + "/";
                ArrayList arrMHFormula = new ArrayList();
                Global.GetFormulaPart(gs, "/X", "/", arrMHFormula);
                if (arrMHFormula.Count <= 0)
                    return;
                string str_ZGBM = arrMHFormula[0].ToString();
                String sql = " select cast(jbfz as varchar(50)) from tb" + Global.m_strZT + kjq.Substring(0, 6) + "_jxkhzb where bm= '" + EscapeSqlLiteral(str_ZGBM) + "'";

                String str_jbfz = Global.GetSingValue(sql).Trim();

                string[] arrFormula = gs.Split(new char[] { '=' });
                if (arrFormula.GetLength(0) > 1)
                {
                    // The jbfz value is written with a leading apostrophe after "=".
                    gs = arrFormula[0] + "='" + str_jbfz;
                    CalExcelSingleFormula(gs, kjq, formProgress, htVar, axSpreadsheet);
                }
            }
            else if (gs.IndexOf("/IPFBZ") != -1)
            {
                gs = gs + "/";
                ArrayList arrMHFormula = new ArrayList();
                Global.GetFormulaPart(gs, "/X", "/", arrMHFormula);
                if (arrMHFormula.Count <= 0)
                    return;
                string str_ZGBM = arrMHFormula[0].ToString();
                String sql = " select cast(PFBZ as varchar(3000)) from tb" + Global.m_strZT + kjq.Substring(0, 6) + "_jxkhzb where bm= '" + EscapeSqlLiteral(str_ZGBM) + "'";

                String str_zd = Global.GetSingValue(sql).Trim();

                string[] arrFormula = gs.Split(new char[] { '=' });
                if (arrFormula.GetLength(0) > 1)
                {
                    gs = arrFormula[0] + "=" + str_zd;
                    CalExcelSingleFormula(gs, kjq, formProgress, htVar, axSpreadsheet);
                }
            }
            else if (gs.IndexOf("/IBZYQ") != -1)
            {
                gs = gs + "/";
                ArrayList arrMHFormula = new ArrayList();
                Global.GetFormulaPart(gs, "/X", "/", arrMHFormula);
                if (arrMHFormula.Count <= 0)
                    return;
                string str_ZGBM = arrMHFormula[0].ToString();
                String sql = " select cast(BZYQ as varchar(3000)) from tb" + Global.m_strZT + kjq.Substring(0, 6) + "_jxkhzb where bm= '" + EscapeSqlLiteral(str_ZGBM) + "'";

                String str_zd = Global.GetSingValue(sql).Trim();

                string[] arrFormula = gs.Split(new char[] { '=' });
                if (arrFormula.GetLength(0) > 1)
                {
                    gs = arrFormula[0] + "=" + str_zd;
                    CalExcelSingleFormula(gs, kjq, formProgress, htVar, axSpreadsheet);
                }
            }

            else
            {
                // A bare "?K" (not "/?K") becomes an apostrophe plus zrzx with brackets and
                // underscores. For example "001(A/B)" becomes "'001[A_B]".
                if ((gs.IndexOf("?K") != -1) && (gs.IndexOf("/?K") == -1))
                {
                    string gs_code = zrzx.Replace("(", "[");
                    gs_code = gs_code.Replace(")", "]");
                    gs_code = gs_code.Replace("/", "_");
                    gs = gs.Replace("?K", "'" + gs_code);
                }
                // "?D" becomes kjq, "/?K" becomes "/K" plus stbzrzx, "/?G" becomes "/K^" plus the
                // zrzx code, and any other "/G" becomes "/K^".
                gs = gs.Replace("?D", kjq);
                gs = gs.Replace("/?K", "/K" + stbzrzx);
                gs = gs.Replace("/?G", "/K^" + VELRETRO.Global.GetCodeFromText(zrzx));
                gs = gs.Replace("/G", "/K^");

                // "$" stands for a row number: the formula is run once for each row from
                // nstartRow+1 to nlastRow. For example, start 3 and last 5 give rows 4 and 5.
                // Formulas with "|", "/LOOKUPKV" or "/Q" go to the multi-line writer instead.
                if (gs.IndexOf("$") != -1)
                {
                    for (int i = nstartRow + 1; i < (nlastRow + 1); i++)
                    {
                        string tgs = gs.Replace("$", i.ToString());
                        CalExcelSingleFormula(tgs, kjq, formProgress, htVar, axSpreadsheet);
                    }
                }
                else if ((gs.IndexOf("|")) != -1 || (gs.IndexOf("/LOOKUPKV") != -1) || (gs.IndexOf("/Q") != -1))
                    CalExcelMultiLineFormula(gs, kjq, formProgress, htVar, axSpreadsheet);
                else
                    CalExcelSingleFormula(gs, kjq, formProgress, htVar, axSpreadsheet);
            }
        }

        /// <summary>
        /// Runs an assessment-query script in fixed-layout mode: every line is applied to the
        /// current sheet through ProcessKHCX_gd_gs.
        /// </summary>
        public static void PrcessKHCX_gd(string strBH, string kjq, string zrzx, string gsfile, ArrayList m_arrayBGDYSX, AxMicrosoft.Office.Interop.Owc11.AxSpreadsheet axSpreadsheet, FormProgressNew formProgress)
        {
            g_strBH = strBH;
            g_strType = g_strType;
            g_formProgress = formProgress;
            GetTempTable();

            Hashtable oHTPara = new Hashtable();
            string m_strCode = null;
            string m_strType = "考核查询";
            String sql = " Select Version from " + m_strTableName + " where Type ='" + EscapeSqlLiteral(m_strType) + "' and No = '" + EscapeSqlLiteral(strBH) + "' and version <='" + EscapeSqlLiteral(m_strDateTimeCur) + "' order by version desc";
            m_strCode = Global.GetSingValue(sql);
            if (m_strCode == "")
            {
                sql = " Select Version from " + m_strTableName + " where Type ='" + EscapeSqlLiteral(m_strType) + "' and No = '" + EscapeSqlLiteral(strBH) + "' and version >'" + EscapeSqlLiteral(m_strDateTimeCur) + "' order by version asc";
                m_strCode = Global.GetSingValue(sql);
            }
            string filename = gsfile;

            string str_sql = "Select QSGS from " + m_strTableName + " where  No = '" + EscapeSqlLiteral(strBH) + "' and type ='" + EscapeSqlLiteral(m_strType) + "' and version = '" + EscapeSqlLiteral(m_strCode) + "'";
            if (Global.SaveFileFromDB(str_sql, filename))
            {
                //找出用户填报表的范围。
                int p;
                // Each dashed DYBH "a-b" is split into two numbers, and nlastRow keeps the largest
                // second number over all cells. For example "3-7" and "2-9" give 9.
                int nstartCol = 0;
                int nstartRow = 0;
                int nlastRow = 0;
                int nlastCol = 0;
                foreach (BGDYSX objInfo in m_arrayBGDYSX)
                {
                    p = objInfo.DYBH.IndexOf("-");
                    if (p == -1)
                        continue;

                    nstartCol = Convert.ToInt32(objInfo.DYBH.Substring(0, p));
                    nlastCol = Convert.ToInt32(objInfo.DYBH.Substring(p + 1));
                    nlastRow = Math.Max(nlastRow, nlastCol);
                }

                Microsoft.Office.Interop.Owc11.Worksheet objOWC_sheet;
                if (axSpreadsheet != null)
                    objOWC_sheet = axSpreadsheet.ActiveSheet;
                else
                    objOWC_sheet = g_WebSpreadsheet.ActiveSheet;


                // nstartRow is the count of rows in the sheet's used range.
                nstartRow = objOWC_sheet.UsedRange.Rows.Count;


                StreamReader objReader = new StreamReader(filename);
                string sLine = "";
                // stbbm is the sub-center derived from the selected center's code; it fills "/?K"
                // placeholders.
                string stbbm = VELRETRO.Global.GetSubZRZX(VELRETRO.Global.GetCodeFromText(zrzx), "tb" + VELRETRO.Global.m_strZT + VELRETRO.Global.m_strDate + "_khdy");
                while ((sLine = objReader.ReadLine()) != null)
                {
                    if (formProgress != null)
                        formProgress.ShowText(sLine);

                    // Raw lines are passed unchanged because all normalisation happens inside
                    // ProcessKHCX_gd_gs.
                    ProcessKHCX_gd_gs(oHTPara,
                        nstartRow,
                        nlastRow,
                        stbbm,
                        sLine,
                        kjq,
                        zrzx,
                        axSpreadsheet,
                        formProgress);
                }
                if (formProgress != null)
                    formProgress.ShowText("处理结束");

                objReader.Close();
            }
        }


        /// <summary>
        /// Writes one formula into many cells. rightpart holds the target text before "=", and
        /// leftpart keeps the "=" and everything after it.
        /// </summary>
        static void CalExcelMultiLineFormula(string gs, string kjq, FormProgressNew formProgress, Hashtable htVar, AxMicrosoft.Office.Interop.Owc11.AxSpreadsheet axSpreadsheet)
        {
            Microsoft.Office.Interop.Owc11.Worksheet objOWC_sheet;
            if (axSpreadsheet != null)
                objOWC_sheet = axSpreadsheet.ActiveSheet;
            else
                objOWC_sheet = g_WebSpreadsheet.ActiveSheet;
            gs = RepalceVar(gs, htVar);
            // A new result table is made for this call and stored in the shared m_str_tbResult,
            // replacing the name other methods read.
            m_str_tbResult = CreateTB_xm();
            string sql;
            String rightpart = gs.Substring(0, gs.IndexOf("="));
            String leftpart = gs.Substring(gs.IndexOf("="));

            // "/Q" is a per-row lookup. The expression is evaluated as an item, and the last
            // "_"-separated segment of the result is used as the column of the key cell. For each
            // row from startrow to lastrow, the key is read, matched against desteqsj, and the
            // destsj found is written into the target column on the same row.
            if (gs.IndexOf("/Q") != -1)
            {
                gs = gs.Replace("/Q", "\\Q");
                leftpart = "/X####" + leftpart;
                leftpart = CacuGS(leftpart, m_str_tbResult, kjq, true, formProgress);
                string [] arrTable = leftpart.Split(new char[]{'_'});
                if (arrTable.GetLength(0) <= 0)
                    return;
                string tablename = arrTable[arrTable.GetLength(0)-1];
                int start_row = Global.O2I(htVar["startrow"]);
                int last_row = Global.O2I(htVar["lastrow"]);

                for (int i = start_row; i <= last_row; i++)
                {
                    String cellname = tablename + i.ToString();
                    String str_temp = Global.o2s(objOWC_sheet.get_Range(cellname, cellname).Value2);

                    sql = " select destsj from " + leftpart + " where desteqsj='" + EscapeSqlLiteral(str_temp) + "'";
                    str_temp = Global.GetSingValue(sql);
                    cellname = rightpart + i.ToString();
                    objOWC_sheet.get_Range(cellname, cellname).Value2 = str_temp;


                }

            }
            else
            {
                // GetExcelCell expands the target text into a list of cells, and all of them are
                // first blanked with "' " so cells not filled below stay empty.
                ArrayList startcol = new ArrayList();

                if (!Global.GetExcelCell(rightpart, objOWC_sheet, startcol, formProgress))
                    return;

                objOWC_sheet.get_Range(startcol[0], startcol[startcol.Count - 1]).Value2 = "' ";

                // "/LOOKUPKV" fills the targets in order with each distinct zrzx followed by its
                // mc name from _khdy, sorted by zrzx; surplus cells stay blank. If the evaluated
                // result does not name a "tb_" table, nothing is filled.
                if (gs.IndexOf("/LOOKUPKV") != -1)
                {
                    leftpart = "/X####" + leftpart;
                    leftpart = CacuGS(leftpart, m_str_tbResult, kjq, true, formProgress);

                    if (leftpart.IndexOf("tb_") < 0)
                        return;

                    ArrayList zrzx = new ArrayList();
                    sql = " select distinct zrzx from " + leftpart;
                    sql = " select zrzx+'  '+mc from (" + sql + ") as a left outer join tb"
                        + Global.m_strZT + kjq.Substring(0, 6) + "_khdy b on a.zrzx=b.bm order by zrzx";
                    Global.FillArrayList1(zrzx, sql);

                    for (int i = 0; i < startcol.Count; i++)
                    {
                        if (i < zrzx.Count)
                            objOWC_sheet.get_Range(startcol[i], startcol[i]).Value2 = "'" + zrzx[i];
                        else
                            objOWC_sheet.get_Range(startcol[i], startcol[i]).Value2 = "' ";

                    }
                }
                else
                {
                    // A quoted cell reference pairs target cell i with source cell i. The source
                    // text, with a leading apostrophe stripped and trimmed, is reduced with
                    // GetCodeFromText and put in place of the quoted reference before the formula
                    // is written to the target.
                    ArrayList arrFormula = new ArrayList();
                    Global.GetFormulaPart(leftpart, "\"", "\"", arrFormula);
                    if (arrFormula.Count > 0)
                    {
                        string stbbm = arrFormula[0].ToString();

                        ArrayList rightcol = new ArrayList();

                        if (!Global.GetExcelCell(stbbm, objOWC_sheet, rightcol, formProgress))
                            return;
                        for (int i = 0; i < startcol.Count; i++)
                        {
                            if (i >= rightcol.Count)
                            {
                                objOWC_sheet.get_Range(startcol[i], startcol[i]).Value2 = "' ";
                                continue;
                            }
                            Microsoft.Office.Interop.Owc11.Range objrange = objOWC_sheet.get_Range(rightcol[i], rightcol[i]);
                            string tbzrzx = Global.o2s(objrange.Value2);
                            // An empty source cell, or one that reduces to an empty code, leaves
                            // its target blank. Targets beyond the number of source cells are
                            // blanked explicitly.
                            if (tbzrzx.Length == 0)
                                continue;
                            if (tbzrzx[0] == '\'')
                                tbzrzx = tbzrzx.Substring(1);
                            tbzrzx = tbzrzx.Trim();
                            if (tbzrzx.Length == 0)
                                continue;
                            tbzrzx = tbzrzx + "  ";
                            tbzrzx = Global.GetCodeFromText(tbzrzx);
                            tbzrzx = tbzrzx.Trim();
                            if (tbzrzx.Length == 0)
                                continue;
                            string gt = startcol[i] + leftpart.Replace("\"" + stbbm + "\"", tbzrzx);
                            CalExcelSingleFormula(gt, kjq, formProgress, htVar, axSpreadsheet);
                        }
                    }
                    else
                    {
                        // With no quoted reference, the same formula is written to every target
                        // cell.
                        for (int i = 0; i < startcol.Count; i++)
                        {
                            string gt = startcol[i] + leftpart;
                            CalExcelSingleFormula(gt, kjq, formProgress, htVar, axSpreadsheet);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Writes one "CELL=expression" line. "#" lines only define variables in htVar. Other lines
        /// with "/" are first evaluated by CacuBL. If the result has exactly one "=", it is written
        /// as a cell formula: an arithmetic symbol adds a leading "=", so "C5=A1+B1" becomes
        /// "=A1+B1", while "C5=12" writes 12. Any other count of "=" writes nothing.
        /// </summary>
        static void CalExcelSingleFormula(string gs, string kjq, FormProgressNew formProgress, Hashtable htVar, AxMicrosoft.Office.Interop.Owc11.AxSpreadsheet axSpreadsheet)
        {
            gs = RepalceVar(gs, htVar);
            m_str_tbResult = CreateTB_xm();

            string formulasymbol = "+-*()/";
            if (gs.IndexOf("#") == 0)
            {
                gs = CacuBL(gs, m_str_tbResult, kjq.Substring(0, 6), true, formProgress);
                if (gs.IndexOf("=") != -1)
                    htVar[gs.Substring(0, gs.IndexOf("="))] = gs.Substring(gs.IndexOf("=") + 1);
            }
            else
            {
                if (gs.IndexOf("/") != -1)
                {
                    gs = CacuBL(gs, m_str_tbResult, kjq.Substring(0, 6), true, formProgress);
                }
                bool fsymbol = false; for (int i = 0; i < formulasymbol.Length; i++)
                    if (gs.IndexOf(formulasymbol[i]) != -1)
                    {
                        fsymbol = true;
                        break;
                    }

                string[] eventseg = gs.Split(new char[] { '=' });
                if (eventseg.GetLength(0) == 2)
                {
                    Microsoft.Office.Interop.Owc11.Worksheet objOWC_sheet;
                    if (axSpreadsheet != null)
                        objOWC_sheet = axSpreadsheet.ActiveSheet;
                    else
                        objOWC_sheet = g_WebSpreadsheet.ActiveSheet;

                    if (!fsymbol)
                        objOWC_sheet.get_Range(eventseg[0], eventseg[0]).Formula = eventseg[1];
                    else
                        objOWC_sheet.get_Range(eventseg[0], eventseg[0]).Formula = "=" + eventseg[1];
                }

            }
        }

    }
}
