/*
 * Computes report data into OWC11 spreadsheets, then either publishes the sheet as a web page or
 * stores it. For ledger-style reports, PrcessSJCJ_zb fetches the report's formula script into a
 * text file. It then runs PrcessSJCJ_zb_kjq once per month from January up to the requested month,
 * collects rows in the temporary result table m_str_tbResult, and lays that table out on the sheet
 * with ConstructTable_zb. CalExcel then writes the script's plain spreadsheet formulas into cells.
 * WebGetPage and ProcessKHSJCJ are the entry points: the first wraps the filled sheet in an HTML
 * page, and the second runs each day of a range and stores the sheet's image and values in that
 * period's tables. State passes through static fields such as g_WebSpreadsheet, g_shZb and
 * saTemptableCreated, so calls depend on what earlier calls left behind.
 */
using System;   
using System.Collections;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraEditors;

using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32;
using ICSharpCode.SharpZipLib.Zip;

namespace VELRETRO
{
    public partial class ClassKHCacu
    {
        private static int m_random = 0;
        private static string stb_ks = "";

        private static string m_constr_his = null;//20080514
         


        /// <summary>
        /// Names of temporary tables already created in this process. PrcessSJCJ_zb_kjq creates
        /// m_str_tbResult only when its name is absent, then adds it. Later steps treat its
        /// presence as the sign that result data exists. Being static, the list outlasts a single
        /// report run.
        /// </summary>
        public static ArrayList saTemptableCreated = new ArrayList();

        /// <summary>
        /// These names are built once, when the class is first used, from Global.m_strZT and
        /// Global.m_strDate, with a space on each side so they splice straight into SQL. Later
        /// changes to those globals do not reach them; PrcessSJCJ_zb builds its own _Tables name
        /// from the current values instead.
        /// </summary>
        private static string m_strTableZRZX = " tb" + Global.m_strZT + Global.m_strDate + "_KHDY ";
        private static string m_strTableRY = " tb" + Global.m_strZT + Global.m_strDate + "_KHRYDY ";
        private static string m_strTableZRZXBMDZ = " tb" + Global.m_strZT + Global.m_strDate + "_KHDYBMDZ ";
        private static string m_strTableRYJSBMDZ = " tb" + Global.m_strZT + Global.m_strDate + "_KHRYBMDZ ";
        private static string m_strTableName = " tb" + Global.m_strZT + Global.m_strDate + "_Tables ";
        private static string m_strBGDYSX = " tb" + Global.m_strZT + Global.m_strDate + "_bgdysx ";
        private static string m_strBGGL = Global.str_t_bggl;
        private static string g_strBH = "";
        private static string g_strType = "";
        private static FormProgressNew g_formProgress = null;
        public static string m_strTT_zy = "tb_temp_ry_zy_jx";
        public static string m_strTT_mz = "tb_temp_ry_mz_jx";
        /// <summary>
        /// True while ledger-style processing runs; WebGetPage clears it on the running-style path
        /// and sets it again before calling PrcessSJCJ_zb.
        /// </summary>
        private static bool g_bzb = false;
        /// <summary>
        /// 0, 1 or 2, set by PrcessSJCJ_zb from the responsibility-center text when the HIS_KBQ
        /// setting is "1".
        /// </summary>
        private static  int g_bbgs = 0;
        /// <summary>
        /// ConstructTable, ConstructTable_zb and CalExcel use this sheet whenever they get a null
        /// AxSpreadsheet, so WebGetPage must set it before that path runs.
        /// </summary>
        private static Microsoft.Office.Interop.Owc11.SpreadsheetClass g_WebSpreadsheet = null;
        private static string g_path = "";
        /// <summary>
        /// Result table shared with PrcessSJCJ_zb_kjq; PrcessSJCJ_zb points it at its own table
        /// only around each monthly call and sets it back to null afterwards.
        /// </summary>
        private static Hashtable g_shZb = null;

        /// <summary>
        /// 读取报表 bh 的表样到表格，打印属性读进 bgdysx（见 ReportLayout.Load）
        /// </summary>
        public static void LoadTable(string bh, string path, string type, Microsoft.Office.Interop.Owc11.SpreadsheetClass sheet, ArrayList bgdysx)
        {
            // ReportLayout.Load returns the layout file to show or an empty string, in which case
            // the sheet keeps what it had.
            string file = ReportLayout.Load(m_strTableName, m_strBGDYSX, m_strDateTimeCur, bh, path, type, bgdysx);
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
            // A null axSpreadsheet means the web path, so g_WebSpreadsheet must already be set.
            // Any fpfs text without 科室 selects the per-person layout, and a null zrzxsel becomes
            // an empty code.
            ReportLayout.Construct(tbResult, axSpreadsheet != null ? axSpreadsheet.ActiveSheet : g_WebSpreadsheet.ActiveSheet,
                bgdysx, fpfs.IndexOf("科室") == -1, false, Global.str_t_khdy, Global.str_t_khry, Global.GetCodeFromText(zrzxsel ?? ""));
        }

        /// <summary>
        /// 账簿式：结果表每个日期和摘要一行排进表格，bks 为按科室（见 ReportLayout.Construct）
        /// </summary>
        internal static void ConstructTable_zb(string tbResult, AxMicrosoft.Office.Interop.Owc11.AxSpreadsheet axSpreadsheet, ArrayList bgdysx, string fpfs, string type, string bh, bool bks)
        {
            // The ledger flag is passed as true and no responsibility-center filter is applied.
            ReportLayout.Construct(tbResult, axSpreadsheet != null ? axSpreadsheet.ActiveSheet : g_WebSpreadsheet.ActiveSheet,
                bgdysx, !bks, true, Global.str_t_khdy, Global.str_t_khry, "");
        }

        #region 过账簿处理程序
        /// <summary>
        /// Runs the formula script in gsfile for one accounting period and writes results into
        /// m_str_tbResult. date needs at least six characters, because its first six go to CacuBL
        /// and CacuGS. zrzx is the center text put in place of /?K. Variables defined by # lines
        /// live only for this call.
        /// </summary>
        public static void PrcessSJCJ_zb_kjq(string strBH, ArrayList m_arrayBGDYSX, FormProgressNew formProgress, ArrayList saGJGZ, string m_strFPFS, string m_strType, bool bks, string date, string gsfile, string zrzx)
        {
     
            string strSQL2;
            ArrayList arrayZRZX = new ArrayList();
            int nIndex;

            // Gathers the BM of each cell definition whose DYBH contains '-' and whose DYSX is
            // 项目代码 or 项目名称; an /X line whose name matches one removes the first match from this
            // list.
            foreach (BGDYSX yDYSX in m_arrayBGDYSX)
            {
                nIndex = yDYSX.DYBH.IndexOf("-");
                if (nIndex == -1)
                {
                    continue;
                }

                if (yDYSX.DYSX == "项目代码" || yDYSX.DYSX == "项目名称")
                    arrayZRZX.Add(yDYSX.BM);
            }
            Hashtable saKey = new Hashtable();
            // When g_shZb is null, the values go into a table local to this call.
            Hashtable m_sh = g_shZb != null ? g_shZb : new Hashtable();
            string gsfilezb = gsfile;

          

            string mgs;
            string tt;
            bool bLinezb = false;
            
            //下面语法是aceess填加temp库中的m_str_tbResult字段
            if (!saTemptableCreated.Contains(m_str_tbResult))
            {

                // Created once per process, with sj defaulting to 0 and the date and summary
                // columns defaulting to empty text.
                strSQL2 = " create table "+m_str_tbResult + " ( xmbm varchar(50),zrzx varchar(50),rygh varchar(50),sj float default 0,tdatetime varchar(50) default '',zy varchar(50) default '' ) ";
                Global.ExecuteSQL(strSQL2);
                saTemptableCreated.Add(m_str_tbResult);
            }
            System.IO.StreamReader sr = new System.IO.StreamReader(gsfilezb);
            while ((mgs = sr.ReadLine()) != null)
            {
                // Each line is cleaned the same way: spaces removed, full-width ！ made '!', lines
                // starting with '!' skipped, text from '!' cut off, then upper-cased. For example,
                // "/x a = b ！note" becomes "/XA=B".
                mgs = mgs.Replace(" ", "");
                mgs = mgs.Trim();
                mgs = mgs.Replace("！", "!");
                if (mgs.IndexOf("!") == 0)
                    continue;
                if (mgs.IndexOf("!") != -1)
                    mgs = mgs.Substring(0, mgs.IndexOf("!"));
                mgs = mgs.ToUpper();

                // Earlier # variables are substituted first; then /?K is bound to this period's
                // center and /G becomes /K^, so CacuGS sees only the /K form.
                mgs = RepalceVar(mgs, saKey);
                mgs = mgs.Replace("/?K", "/K"+ zrzx);

                mgs = mgs.Replace("/G", "/K^");

                // A # line defines a variable: CacuBL evaluates it, and if the result still
                // contains '=', the text before the first '=' becomes the key and the rest the
                // value for later lines. Results without '=' are dropped.
                if (mgs.IndexOf("#") == 0)
                {
                    mgs = CacuBL(mgs, m_str_tbResult, date.Substring(0, 6), bks, formProgress);
                    if (mgs.IndexOf("=") != -1)
                        saKey[mgs.Substring(0, mgs.IndexOf("="))] = mgs.Substring(mgs.IndexOf("=") + 1);

                    continue;
                }

                // Only lines that start with /X produce output; every other line, empty ones
                // included, is skipped without a message.
                if (mgs.IndexOf("/X") != 0)
                {
                    continue;
                }

                // An /X line without '=' is reported on the progress form, when there is one, and
                // then skipped.
                if (mgs.IndexOf("=") == -1)
                {
                    if (formProgress != null)
                        formProgress.ShowText("*******错误,表框定义公式中 :" + mgs + " 错误,没有=");
                    continue;
                }

                if (mgs.IndexOf("=") != -1)
                {

                    // The name between /X and the first '=': for "/XA01=..." it is "A01".
                    tt = mgs.Substring(2, mgs.IndexOf("=") - 2);
                    for (int i = 0; i < arrayZRZX.Count; i++)
                    {
                        if (Global.o2s(arrayZRZX[i]) == tt)
                        {
                            arrayZRZX.RemoveAt(i);
                            break;
                        }
                    }
                }


                // CacuGS evaluates the line for this period's year and month; its result text
                // decides below whether anything is kept in m_sh.
                mgs = CacuGS(mgs, m_str_tbResult, date.Substring(0, 6), bks, formProgress, true, zrzx);

                // A result that contains no "tb_" is kept in m_sh by name and code. This m_sh is
                // the caller's table when called from PrcessSJCJ_zb.
                if (mgs.IndexOf("tb_") == -1)
                    m_sh[Global.GetNameFromText(mgs)] = Global.GetCodeFromText(mgs);
            }
            sr.Close();
        }
        #endregion

        #region 账簿式处理程序
        /// <summary>
        /// Entry point for ledger-style reports: sets the shared g_ fields, fetches the formula
        /// script, runs it month by month and then lays out the collected result table.
        /// </summary>
        public static void PrcessSJCJ_zb(string strBH, ArrayList m_arrayBGDYSX, FormProgressNew formProgress, ArrayList saGJGZ, string m_strFPFS, string m_strType, AxMicrosoft.Office.Interop.Owc11.AxSpreadsheet axSpreadsheet, string date, string gsfile, string zrzx)
        {
            g_bbgs = 0;
            // g_bbgs is reset first, so it stays 0 unless this account set's HIS_KBQ setting is
            // "1". Then text with 病区 and no 组 gives 1. Text with 组 after 病区 gives 2, and g_xzbm
            // gets what lies between them, so "X病区3组" gives "3". Text with 组 before 病区 leaves 0.
            string strKBQ = Global.GetSingValue(" select sj from tbyyjbxx_zt where zt='" + SqlStr(Global.m_strZT) + "' and  mc='HIS_KBQ'");
            if (strKBQ == "1")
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

            g_strBH = strBH;
            g_strType = m_strType;
            g_strDate = date;
            g_formProgress = formProgress;
            g_bzb = true;
            GetTempTable();

            string strTableName = " tb" + Global.m_strZT + Global.m_strDate + "_Tables ";
            // The loop steps one month at a time from January of Global.m_strDate's year to the
            // last day of date's month. If date is in month 3 of the same year, that makes three
            // calls, for months 01, 02 and 03.
            string dateFrom = Global.m_strDate.Substring(0, 4) + "0101";
            string dateTo = Global.GetMaxDayofMonth(date);
            Hashtable m_sh = new Hashtable();
            string strVersion = null;
            bool bks;
            string strSQL;

            // Takes the newest layout version not later than m_strDateTimeCur; only when none
            // exists does the second query take the earliest later one. Versions are compared as
            // strings.
            strSQL = " Select Version from " + strTableName +
                " where Type ='" + SqlStr(m_strType) + "' and No = '" + SqlStr(strBH) + "' and version <='" + SqlStr(m_strDateTimeCur) +
                "' order by version desc";
            strVersion = Global.GetSingValue(strSQL);

            if (strVersion == "")
            {
                strSQL = " Select Version from " + strTableName +
                    " where Type ='" + SqlStr(m_strType) + "' and No = '" + SqlStr(strBH) + "' and version >'" + SqlStr(m_strDateTimeCur) +
                    "' order by version asc";
                strVersion = Global.GetSingValue(strSQL);
            }

            strSQL = " select fpfs from " + Global.str_t_bggl +
                " where no='" + SqlStr(strBH) + "' and type='" + SqlStr(m_strType) + "' ";
            // Only the exact value 科室级 makes the report per center; anything else, an empty result
            // included, makes it per person.
            if (Global.GetSingValue(strSQL) == "科室级")
                bks = true;
            else
                bks = false;

            strSQL = "Select QSGS from " + strTableName +
              " where  No = '" + SqlStr(strBH) + "' and type ='" + SqlStr(m_strType) + "' and version = '" + SqlStr(strVersion) + "'";
            // When the QSGS script cannot be saved to gsfile, no month is computed, and the check
            // below shows the no-data message unless the result table already exists.
            if (Global.SaveFileFromDB(strSQL, gsfile))
            {
                for (DateTime dateT = Global.s2t(dateFrom); dateT <= Global.s2t(dateTo); dateT = dateT.AddMonths(1))
                {
                    string strKjq = dateT.ToString("yyyyMM");
                    string strTableKHDY = "tb" + Global.m_strZT + strKjq + "_KHDY";
                    // GetSubZRZX is given this month's _KHDY table name together with zrzx, and
                    // its result is the center text passed on for the month.
                    string strSubZRZX = Global.GetSubZRZX(zrzx, strTableKHDY);
                    // g_shZb is set only around the call, so all monthly runs add to the same
                    // m_sh; after the loop, g_kjq holds the last month run.
                    g_shZb = m_sh;
                    PrcessSJCJ_zb_kjq(strBH, m_arrayBGDYSX, formProgress, saGJGZ, m_strFPFS, m_strType, bks, strKjq, gsfile, strSubZRZX);
                    g_shZb = null;
                    g_kjq = strKjq;
                }
            }

            // The result table's presence, not its row count, decides between building the report
            // and showing the no-data message.
            if (saTemptableCreated.Contains(m_str_tbResult))
            {
                if (formProgress != null)
                    formProgress.ShowText("正在组织报表...");

                // m_sh is created empty in this method and is filled by PrcessSJCJ_zb_kjq for
                // each month.
                if (m_sh.Count > 0)
                {
                    // Each value kept in m_sh is copied onto every distinct center (per-center
                    // report), or every distinct center and person, already in the result table;
                    // the name becomes the item code, and rygh is empty per center. strCode goes
                    // into the SQL unquoted, so it must be a numeric literal or expression. An
                    // empty table gets no rows.
                    foreach (DictionaryEntry entry in m_sh)
                    {
                        string strName = Global.o2s(entry.Key);
                        string strCode = Global.o2s(entry.Value);
                        if (bks)
                        {
                            strSQL = " select distinct zrzx from " + m_str_tbResult;
                            strSQL = " insert into " + m_str_tbResult + " select '" + SqlStr(strName) + "',zrzx,''," + strCode +
                                " from (" + strSQL + ") as a ";
                            Global.ExecuteSQL(strSQL);
                        }
                        else
                        {
                            strSQL = " select distinct zrzx,rygh from " + m_str_tbResult;
                            strSQL = " insert into " + m_str_tbResult + " select '" + SqlStr(strName) + "',zrzx,rygh," + strCode +
                                " from (" + strSQL + ") as a ";
                            Global.ExecuteSQL(strSQL);
                        }
                    }
                }

                // Runs only after every month and the m_sh rows have been written.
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
        #endregion

        /// <summary>
        /// Tells whether a script line is a plain spreadsheet formula that CalExcel can write as
        /// is. Any '#', '|' or '?' rules it out, as does a listed code right after '='. Codes
        /// longer than two characters are rejected anywhere; two-character ones only after ';', ','
        /// or '('. So "A1=B1/D2" stays a formula, because /D there divides by cell D2.
        /// </summary>
        public static bool IsExcelFormulaOnly(string gs)
        {
            ArrayList arrayFun = new ArrayList();
            arrayFun.Add("/I");
            arrayFun.Add("/B");
            arrayFun.Add("/D");
            arrayFun.Add("/X");
            arrayFun.Add("/K");
            arrayFun.Add("/G");
            arrayFun.Add("/R");
            arrayFun.Add("/L");
            arrayFun.Add("/V");
            arrayFun.Add("/?K");
            arrayFun.Add("/SUMF");
            arrayFun.Add("/COUNTF");
            arrayFun.Add("/COUNTV");
            arrayFun.Add("/LOOKUPF");
            arrayFun.Add("/AVERAGEF");
            arrayFun.Add("/E");
            arrayFun.Add("/Q");
            //先检查一下，不能出现
            if (gs.IndexOf("#") != -1) return false;
            if (gs.IndexOf("|") != -1) return false;
            if (gs.IndexOf("?") != -1) return false;

            foreach (string fun in arrayFun)
            {
                if (gs.IndexOf("=" + fun) != -1) return false;

                if (fun.Length > 2)
                {
                    if (gs.IndexOf(fun) != -1) return false;
                    continue;
                }
                else
                {
                    if (gs.IndexOf(";" + fun) != -1) return false;
                    if (gs.IndexOf("," + fun) != -1) return false;
                    if (gs.IndexOf("(" + fun) != -1) return false;
                }


            }


            return true;

        }

        #region 计算Excel的公式
        /// <summary>
        /// Writes the plain formulas of the report's script into the sheet, or into the web sheet
        /// when axSpreadsheet is null. The script is fetched from the database into gsfile again,
        /// overwriting whatever gsfile held.
        /// </summary>
        public static void CalExcel(string strBH, ArrayList m_arrayBGDYSX, AxMicrosoft.Office.Interop.Owc11.AxSpreadsheet axSpreadsheet, string m_strType, string gsfile)
        {
            string strVersion = null;
            string[] sal;
            int nIndex;
            int nDYBH, nDYBH1;
            int nRowEnd = 0;



            string strSQL;
            // Same version choice as in PrcessSJCJ_zb, but against the static m_strTableName.
            strSQL = " Select Version from " + m_strTableName +
                " where Type ='" + SqlStr(m_strType) + "' and No = '" + SqlStr(strBH) + "' and version <='" + SqlStr(m_strDateTimeCur) +
                "' order by version desc";
            strVersion = Global.GetSingValue(strSQL);



            if (strVersion == "")
            {

                strSQL = " Select Version from " + m_strTableName +
                    " where Type ='" + SqlStr(m_strType) + "' and No = '" + SqlStr(strBH) + "' and version >'" + SqlStr(m_strDateTimeCur) +
                    "' order by version asc";

                strVersion = Global.GetSingValue(strSQL);


            }



            // Every cell is unlocked before formulas are written; nothing here locks them again.
            if (axSpreadsheet != null)
                axSpreadsheet.ActiveSheet.Cells.Locked = false;
            else
                g_WebSpreadsheet.ActiveSheet.Cells.Locked = false;

            string gsfilezb = gsfile;
            strSQL = "Select QSGS from " + m_strTableName +
              " where  No = '" + SqlStr(strBH) + "' and type ='" + SqlStr(m_strType) + "' and version = '" + SqlStr(strVersion) + "'";
            if (Global.SaveFileFromDB(strSQL, gsfilezb))
            {
                int nEndCol = 0;

                foreach (BGDYSX sx in m_arrayBGDYSX)
                {

                    nIndex = sx.DYBH.IndexOf("-");
                    if (nIndex == -1)
                    {
                        continue;
                    }
                    // Both halves of DYBH must be integers; Convert.ToInt32 throws on anything
                    // else, which ends the whole call.
                    nDYBH = Convert.ToInt32(sx.DYBH.Substring(0, nIndex));
                    nDYBH1 = Convert.ToInt32(sx.DYBH.Substring(nIndex + 1));
                    nEndCol = Math.Max(nEndCol, nDYBH1);
                }
                Microsoft.Office.Interop.Owc11.Worksheet mm;
                if (axSpreadsheet != null)
                    mm = axSpreadsheet.ActiveSheet;
                else
                    mm = g_WebSpreadsheet.ActiveSheet;
                // The row fill below ends at the used range's row count.
                nRowEnd = mm.UsedRange.Rows.Count;

                string mgs;
                System.IO.StreamReader sr = new System.IO.StreamReader(gsfilezb);
                while ((mgs = sr.ReadLine()) != null)
                {
                    mgs = mgs.Replace(" ", "");
                    mgs = mgs.Trim();
                    // Unlike PrcessSJCJ_zb_kjq, this loop skips blank lines and substitutes no
                    // variables.
                    if (mgs == "")
                        continue;

                    mgs = mgs.Replace("！", "!");
                    if (mgs.IndexOf("!") == 0)
                        continue;
                    if (mgs.IndexOf("!") != -1)
                        mgs = mgs.Substring(0, mgs.IndexOf("!"));
                    mgs = mgs.ToUpper();


                    if (!IsExcelFormulaOnly(mgs))
                    {
                        continue;   //直接跳过单行函数  
                    }

                    // A '$' marks a row template: each '$' is replaced by every row number after
                    // the defined rows. So "C$=A$+B$" with nEndCol 3 and nRowEnd 5 sets C4 to
                    // =A4+B4 and C5 to =A5+B5.
                    if (mgs.IndexOf("$") != -1)
                    {
                        // DYBH is "column-row" (as ClassBBSave reads it), so nEndCol holds the
                        // largest row number of the definitions and the fill starts after it; the
                        // end row comes from the used range.
                        for (int i = nEndCol + 1; i < nRowEnd + 1; i++)
                        {
                            string mNum = mgs.Replace("$", i.ToString());

                            // The part before the first '=' is the target cell, and the rest is
                            // joined back with '=' behind a leading one. So "D1=IF(A1=1,2,3)" sets
                            // D1 to =IF(A1=1,2,3).
                            sal = mNum.Split('=');
                            if (sal.GetLength(0) < 2)
                            {
                                continue;
                            }
                            string formular = "";
                            for (int ii = 1; ii < sal.GetLength(0); ii++)
                                formular = formular + "=" + sal[ii].ToString();

                            // A bad cell address or formula leaves that cell as it was, and the
                            // loop goes on without reporting an error.
                            try
                            {
                                mm.get_Range(sal[0], sal[0]).Formula = formular;
                            }

                            catch (Exception)
                            { 
                            
                            }
                        }
                    }
                    else
                    {
                        // Lines without '$' write a single cell in the same way.
                        sal = mgs.Split('=');
                        if (sal.GetLength(0) < 2)
                        {
                            continue;
                        }
                        string formular = "";
                        for (int ii = 1; ii < sal.GetLength(0); ii++)
                            formular = formular + "=" + sal[ii].ToString();

                        try
                        {

                            mm.get_Range(sal[0], sal[0]).Formula = formular;
                        }
                        catch (Exception)
                        { }
                    }
                }
                sr.Close();
            }
        }
        #endregion

        /// <summary>
        /// Fills axSpreadsheet according to the report's fpfs, exports it to Temp.htm in path, and
        /// writes Temp1.htm, a page embedding the spreadsheet control that loads Temp.htm. Only the
        /// bare name Temp1.htm is returned, so the caller joins it with path; both files must stay
        /// in one folder because the page names Temp.htm relatively.
        /// </summary>
        public static string   WebGetPage(string bh, string zrzx, string kjq, string m_strType, string path, Microsoft.Office.Interop.Owc11.SpreadsheetClass axSpreadsheet)
        {
            // Set first, since every later call here passes a null AxSpreadsheet and so works on
            // this sheet.
            g_WebSpreadsheet = axSpreadsheet;
            GetTempTable();

            String outputfile = "";
            string pageFile = "Temp.htm";

            // path must not be empty, because its last character is read to decide whether to add
            // a backslash.
            if (path[path.Length - 1] != '\\')
                path = path + "\\";

            g_path = path; 
            outputfile = path + pageFile;
            if (File.Exists(outputfile))
                File.Delete(outputfile);


            
           
       

            ArrayList m_arrayBGDYSX= new ArrayList();

            LoadTable(bh, path, "考核查询", axSpreadsheet, m_arrayBGDYSX);
            string gsfile = path + "gs.txt";
            string fpfs;
            
            // fpfs picks the route: 固定式 runs PrcessKHCX_gd then CalExcel, while 活动式 and 账簿式 first
            // collect the type-3 rules. Any other value exports the sheet with only the loaded
            // layout.
            fpfs = Global.GetSingValue(" select fpfs from " + m_strBGGL + " where no='" + SqlStr(bh) + "' and type='" + SqlStr(m_strType) + "'");
            if (fpfs == "固定式")
            {
                PrcessKHCX_gd(bh, kjq, zrzx, gsfile, m_arrayBGDYSX, null,null);
                CalExcel(bh, m_arrayBGDYSX, null, m_strType, gsfile);
            }
            else if (fpfs == "活动式" || fpfs == "账簿式")
            {
                
                ArrayList saGJGZ1;
                saGJGZ1 = new ArrayList();
                saGJGZ1.Clear();

                ArrayList m_ArrayList_gs = new ArrayList();
                string strSQLZB = " select gs from " + Global.str_t_xmcb_gs +
                  " where type='3' order by line";
                Global.FillArrayList1(m_ArrayList_gs, strSQLZB);
                string mgs;
                // Each rule is trimmed, passed through ReplaceQJ, stripped of spaces, upper-cased
                // and cut at the first '!'; empty rules are dropped and the rest keep their line
                // order.
                for (int i = 0; i < m_ArrayList_gs.Count; i++)
                {
                    mgs = m_ArrayList_gs[i].ToString().Trim();
                    Global.ReplaceQJ(ref mgs);
                    mgs = mgs.Replace(" ", "");
                    mgs = mgs.ToUpper();
                    if (mgs.IndexOf("!") != -1)
                        mgs = mgs.Substring(0, mgs.IndexOf("!"));
                    mgs = mgs.Trim();
                    if (mgs == "")
                        continue;
                    saGJGZ1.Add(mgs);
                }
                g_bzb = false;
                // The running style passes 经常 as fpfs and 考核查询 as type; the ledger style passes
                // the caller's type to PrcessSJCJ_zb and then runs PrcessKHCX_gd and CalExcel on
                // the same sheet.
                if (fpfs == "活动式")
                    PrcessSJCJ(bh, m_arrayBGDYSX, null, saGJGZ1,
                        "经常", "考核查询", null, kjq, gsfile, zrzx);
                if (fpfs == "账簿式")
                {
                    g_bzb = true;
                    PrcessSJCJ_zb(bh, m_arrayBGDYSX, null, saGJGZ1,
                       "经常", m_strType, null, kjq, gsfile, zrzx);
                    PrcessKHCX_gd(bh, kjq, zrzx, gsfile, m_arrayBGDYSX, null,null);

                    CalExcel(bh, m_arrayBGDYSX, null, m_strType, gsfile);
                }
            }

            // Both files have fixed names inside path, so calls that share a path overwrite each
            // other's Temp.htm and Temp1.htm.
            axSpreadsheet.Export(outputfile, Microsoft.Office.Interop.Owc11.SheetExportActionEnum.ssExportActionNone, Microsoft.Office.Interop.Owc11.SheetExportFormat.ssExportHTML);
            string pageFile1 = "Temp1.htm";
            string outputfile_1 = path + pageFile1;
            if (File.Exists(outputfile_1))
                File.Delete(outputfile_1);
            StreamWriter sw = new StreamWriter(outputfile_1, false);
            sw.WriteLine("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\" >");
            sw.WriteLine("<HTML>");
            sw.WriteLine("<FONT face=\"宋体\">");
            // The classid selects the OWC11 spreadsheet control, and HTMLURL points it at Temp.htm
            // by bare file name; boolean PARAM values use -1 for true and 0 for false.
            sw.WriteLine("<OBJECT style=\"WIDTH: 100%; HEIGHT: 100%\" classid=\"clsid:0002E559-0000-0000-C000-000000000046\" CODEBASE=\"owc11.dll\" VIEWASTEXT>");
            sw.WriteLine("<PARAM NAME=\"DataType\" VALUE=\"HTMLDATA\">");
            sw.WriteLine("<PARAM NAME=\"HTMLURL\" VALUE=\"" + pageFile + "\">");
            sw.WriteLine("<PARAM NAME=\"AllowPropertyToolbox\" VALUE=\"-1\">");
            sw.WriteLine("<PARAM NAME=\"AutoFit\" VALUE=\"0\">");
            sw.WriteLine("<PARAM NAME=\"Calculation\" VALUE=\"-4105\">");
            // Unlike the fixed values around it, this one is copied from the filled sheet.
            sw.WriteLine("<PARAM NAME=\"DisplayColumnHeadings\" VALUE=\"" + axSpreadsheet.DisplayColumnHeadings.ToString() + "\">"); //这个很重要不能删除
            sw.WriteLine("<PARAM NAME=\"DisplayGridlines\" VALUE=\"0\">"); //这个很重要不能删除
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

           

            return pageFile1;

        }

        #region 处理生成数据
        /// <summary>
        /// Builds and stores report strBH for each day from dateFrom to dateTo, or once for
        /// dateFrom's month when its send frequency is 经常. Each pass computes the sheet, applies
        /// CalExcel, adds a row to that month's _BGXX table, stores the exported HTML in it and
        /// saves the cell values through ClassBBSave.
        /// </summary>
        public static void ProcessKHSJCJ(string strBH, string dateFrom, string dateTo, string path, FormProgressNew formProgress, AxMicrosoft.Office.Interop.Owc11.AxSpreadsheet axSpreadsheet)
        {
            GetTempTable();

            ArrayList m_arrayBGDYSX = new ArrayList();

            if (path[path.Length - 1] != '\\')
                path = path + "\\";

            //装载指标数据到m_arrayBGDYSX
            LoadTable(strBH, path, "考核", axSpreadsheet, m_arrayBGDYSX);

            ArrayList saGJGZ;
            saGJGZ = new ArrayList();

            saGJGZ.Clear();


            ArrayList m_ArrayList_gs = new ArrayList();
            string strSQL = " select gs from " + Global.str_t_xmcb_gs +
              " where type='3' order by line";
            Global.FillArrayList1(m_ArrayList_gs, strSQL);


            string mgs;
            for (int i = 0; i < m_ArrayList_gs.Count; i++)
            {
                mgs = m_ArrayList_gs[i].ToString().Trim();
                Global.ReplaceQJ(ref mgs);
                mgs = mgs.Replace(" ", "");
                mgs = mgs.ToUpper();
                if (mgs.IndexOf("!") != -1)
                    mgs = mgs.Substring(0, mgs.IndexOf("!"));
                mgs = mgs.Trim();
                if (mgs == "")
                    continue;
                saGJGZ.Add(mgs);

            }

            // Rows left from an earlier run are deleted so this run starts with an empty result
            // table; the table itself is kept.
            if (saTemptableCreated.Contains(m_str_tbResult))
            {
                strSQL = " delete from " + m_str_tbResult;
                Global.ExecuteSQL(strSQL);
            }

            string strType = "考核";
            string strFPFS;  //分配方式
            strSQL = " select fspl from " + m_strBGGL +
                " where no='" + SqlStr(strBH) + "' and type='考核'";
            string strFSPL;  //发送频率
            strFSPL = Global.GetSingValue(strSQL);

            strSQL = "select fpfs from " + m_strBGGL +
                " where no = '" + SqlStr(strBH) + "' and type ='" + strType + "'";
            strFPFS = Global.GetSingValue(strSQL);

            string gsfile = path + "gs.txt";

            // With 经常, the range shrinks to dateFrom alone, and the period key below is yyyyMM, so
            // one pass covers the month.
            if (strFSPL == "经常") dateTo = dateFrom;

            DateTime dateT1 = Global.s2t(dateFrom);
            DateTime dateT2 = Global.s2t(dateTo);


            for (DateTime dateT = dateT1; dateT <= dateT2; dateT = dateT.AddDays(1))
            {

                // Period key for this pass: yyyyMMdd per day, or its first six characters for 经常.
                m_strDateTimeCur = dateT.ToString("yyyyMMdd");

                if (strFSPL == "经常")
                    m_strDateTimeCur = m_strDateTimeCur.Substring(0, 6);

                PrcessSJCJ(strBH, m_arrayBGDYSX, formProgress, saGJGZ, strFPFS, "考核", axSpreadsheet, m_strDateTimeCur, gsfile);
                // PrcessSJCJ（GetTempTable）把 m_strDateTimeCur 设回了 m_strDateD：这一天的表按这一天存
                m_strDateTimeCur = dateT.ToString(strFSPL == "经常" ? "yyyyMM" : "yyyyMMdd");

                CalExcel(strBH, m_arrayBGDYSX, axSpreadsheet, "考核", gsfile);

                string mDwmc;
                mDwmc = Global.GetSingValue(" select mc from tb_his_zt where bh='" + SqlStr(Global.m_strZT) + "'");
                string mBBLX = "自动采集";
                string m_CJAPP = "";


                string mDateT;
                string mDateF;
                string mBz = "";


                // Both date fields of the new row take the period key, which the UPDATE below uses
                // to find the row again.
                mDateT = m_strDateTimeCur;
                mDateF = m_strDateTimeCur;

                string mTableName;
                // The table is picked by the key's year and month, so a day range crossing months
                // writes into each month's own table.
                mTableName = " tb" + Global.m_strZT + m_strDateTimeCur.Substring(0, 6) + "_BGXX ";
                // The row is inserted before the UPDATE so there is a row to take the image;
                // values are positional, so their order must match the table's columns.
                strSQL = " Insert into " + mTableName +
                    " values('" + SqlStr(strBH)
                     + "','" + strType
                      + "','" + SqlStr(mDwmc)
                     + "','" + mBBLX
                     + "','" + m_CJAPP
                     + "','" + SqlStr(mDateT)
                     + "','','" + SqlStr(mDateF)
                     + "',0xffffffff,'" + mBz + "')";


                Global.ExecuteSQL(strSQL);


                // gsfile is reused: the HTML export overwrites the formula text, which CalExcel
                // fetches from the database again on the next pass.
                axSpreadsheet.Export(gsfile,
                     Microsoft.Office.Interop.Owc11.SheetExportActionEnum.ssExportActionNone,
                   Microsoft.Office.Interop.Owc11.SheetExportFormat.ssExportHTML);

                strSQL = " UPDATE  " + mTableName
                    + " set frame =@image "
                    + " where  No ='" + SqlStr(strBH)
                    + "' and Type ='" + strType
                    + "' and DateTime_CZ = '" + SqlStr(mDateF) + "'";

                // The UPDATE's @image parameter is paired with the "image" name passed here
                // together with the exported file.
                Global.SaveFileToDB(strSQL, "image", gsfile);


                // Cell values are saved under the same period key, after the formulas are in and
                // the image is stored.
                ClassBBSave.SaveSpreadToTable(m_strDateTimeCur, strBH, strType, strFPFS, "", m_arrayBGDYSX, axSpreadsheet);
            }

        }
        #endregion
  
    }//end class
}
