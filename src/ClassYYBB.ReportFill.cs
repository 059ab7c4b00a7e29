/*
 * Fills spreadsheet reports from formula scripts stored in the database. Each public entry point
 * first picks a script version: the newest one at or before m_strDateTimeCur, or else the earliest
 * later one. It saves that script to gsfile and reads it back line by line. PrcessSJCJ evaluates
 * variable lines (#) and frame lines (/X) into a result table, runs the remaining item codes
 * through ProcessXM, then calls ConstructTable. PrcessKHCX_sql runs a phased script that builds,
 * runs and displays a stored procedure. PrcessKHCX_gd sends every line to ProcessKHCX_gd_gs, which
 * fills placeholders and writes cells; CacuZBGS evaluates an operator expression with two stacks.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.Win32;
using DevExpress.XtraEditors;
using Microsoft.Office.Interop.Owc11;
using AxMicrosoft.Office.Interop.Owc11;
using ICSharpCode.SharpZipLib.Zip;

namespace VELRETRO
{
    public partial class ClassYYBB
    {
        /// <summary>
        /// Looks up sjlx for an item code and sends it to CBXM only when sjlx starts with '0' or
        /// '1', or is exactly "2" or "8". An unknown code (empty sjlx) or any other type counts as
        /// success, so only a false result from CBXM returns false.
        /// </summary>
        static private bool ProcessXM(string xmbm,FormProgressNew progress,ArrayList saGJGZ,string m_strFPFS,string date)
        {
            string sql;
            string sjlx,tbmc;
            sql =" select sjlx from " +Global .str_ys_yszb +" where bm='" +xmbm +"'";
            // A code containing "_Z" is looked up by the part before the first "_Z"; for example
            // "A01_Z2" is looked up as "A01".
            if (xmbm.IndexOf ("_Z")!= -1)
            {
                sql = " select sjlx from  " + Global.str_ys_yszb + " where bm='" +xmbm.Substring (0,xmbm.IndexOf ("_Z"))  + "'";
            }
            sjlx=Global.GetSingValue(sql);
            if (sjlx == "") return true;
            // sjlx is known to be non-empty here, so reading its first character cannot go out of
            // range.
            if (sjlx[0]=='0' || sjlx[0]=='1' || sjlx=="2"||sjlx=="8")
            {
                if (!CBXM(xmbm,sjlx,progress,saGJGZ,m_strFPFS,date)) return false;
            }
            return true;
        }
        /// <summary>
        /// Passes an empty zrzxsel, so "/?K" in the script becomes "/K" followed by
        /// Global.GetCodeFromText("").
        /// </summary>
        public static void PrcessSJCJ(string strBH, ArrayList m_arrayBGDYSX, FormProgressNew formProgress,ArrayList saGJGZ,string m_strFPFS,string m_strType,
            AxMicrosoft.Office.Interop.Owc11.AxSpreadsheet axSpreadsheet ,string date,string gsfile)
        {
            PrcessSJCJ(strBH, m_arrayBGDYSX, formProgress, saGJGZ, m_strFPFS, m_strType, axSpreadsheet, date, gsfile,"");
        }
        public static void PrcessSJCJ(string strBH, ArrayList m_arrayBGDYSX, FormProgressNew formProgress, ArrayList saGJGZ, string m_strFPFS, string m_strType,
            AxMicrosoft.Office.Interop.Owc11.AxSpreadsheet axSpreadsheet, string date, string gsfile,string zrzxsel)
        {
            // These are class-wide static fields; each call overwrites the values left by the
            // previous report.
            g_bbgs = 0;
            GetTempTable();
            g_strBH = strBH;
            g_strType = m_strType;
            g_strDate = date;
            g_formProgress = formProgress;
            ChangeYSDate2Month();
            string m_strTBName = Global.str_ys_tables;
            // alxmbm collects the BM of every cell whose DYBH has the "row-col" form and whose
            // DYSX mentions 项目代码 or 项目名称. Nothing prevents duplicates, and a later /X line removes
            // only the first matching entry.
            ArrayList alxmbm = new ArrayList();
            //确认是否需要处理和处理科目
            foreach (BGDYSX sx in m_arrayBGDYSX)
            {
                int n = sx.DYBH.IndexOf("-");
                if (n == -1) continue;
                if (sx.DYSX.IndexOf("项目代码") != -1||sx.DYSX.IndexOf("项目名称") != -1) alxmbm.Add(sx.BM );
            }
            // htConstVar holds # variables, which are substituted into every later line.
            // htConstVarInternal holds the constant results of /X formulas, which are written into
            // the result table after the script ends.
            Hashtable htConstVar = new Hashtable();
            Hashtable htConstVarInternal = new Hashtable();
            string sDataTimeExact = null;
            // The version columns are compared as strings in SQL, so the order follows the stored
            // text format. If neither query finds a row, sDataTimeExact stays "" and the QSGS
            // select looks for version ''.
            string sql = " Select Version from " + m_strTBName
                            + " where Type ='" + m_strType + "'"
                            + " and No = '" + strBH + "'"
                            + " and version <='" + m_strDateTimeCur + "'"
                            + " order by version desc";
            sDataTimeExact = Global.GetSingValue(sql);
            if (sDataTimeExact == "")
            {
                sql = " Select Version from " + m_strTBName
                    + " where Type ='" + m_strType + "'"
                    + " and No = '" + strBH + "'"
                    + " and version >'" + m_strDateTimeCur + "'"
                    + " order by version asc";
                sDataTimeExact = Global.GetSingValue(sql);
            }

            sql = " select fpfs from " + Global.str_ys_bggl
                + " where no='" + strBH + "' and type='" + m_strType + "' ";
            bool bChkFPFS;
            // A report whose fpfs is 科室级 aggregates by zrzx only; any other value aggregates by
            // zrzx and rygh (see the inserts below).
            if (Global.GetSingValue(sql) == "科室级") bChkFPFS = true;
            else bChkFPFS = false;
            // A 预算查询 report always aggregates by zrzx, unless one of its row-col cells shows 人员名称
            // or 人员代码.
            if (m_strType == "预算查询")
            {
                bChkFPFS = true;
                foreach (BGDYSX sx in m_arrayBGDYSX)
                {
                    int n = sx.DYBH.IndexOf("-");
                    if (n == -1) continue;
                    if (sx.DYSX == "人员名称" || sx.DYSX == "人员代码")
                    {
                        bChkFPFS = false;
                        break;
                    }
                }
            }
            string strTempGS = gsfile;
            string sqlSel = "Select QSGS from " + m_strTBName
                          + " where  No = '" + strBH + "'" + " and type ='" + m_strType + "'"
                          + " and version = '" + sDataTimeExact + "'";
            // If the script cannot be saved, the method skips straight to the leftover item codes.
            // It can still build a table if an earlier call already created m_str_tbResult.
            if (Global.SaveFileFromDB(sqlSel, strTempGS))
            {
                // saTemptableCreated outlives this call, so the result table is created only once
                // per name and later calls add rows to it.
                if (!saTemptableCreated.Contains(m_str_tbResult))
                {
                    sql = " create table " + m_str_tbResult + " ( xmbm varchar(50),zrzx varchar(50),rygh varchar(50),sj float ) ";
                    Global.ExecuteSQL(sql);
                    saTemptableCreated.Add(m_str_tbResult);
                }
                // Each line is normalised before use. All spaces are removed, a full-width ！
                // becomes !, a line starting with ! is a comment, and text after ! is dropped. For
                // example "#A = 1 ！x" becomes "#A=1".
                StreamReader sw = new StreamReader(strTempGS);
                while ((sql = sw.ReadLine()) != null)
                {
                    sql = sql.Replace(" ", "");
                    sql = sql.Trim();
                    if (sql=="")continue ;
                    sql = sql.Replace("！", "!");
                    if (sql.IndexOf("!") == 0)
                    {
                        continue;
                    }
                    if (sql.IndexOf("!") != -1)
                        sql = sql.Substring(0, sql.IndexOf("!"));
                    sql = sql.ToUpper();
                    if (formProgress != null)
                        formProgress.ShowText(sql);
                    // Variables are replaced before the line is dispatched, so a # variable must
                    // be defined on an earlier line than the one that uses it.
                    sql = ClassYSCacu.RepalceVar(sql, htConstVar);//替换变量

                    // Lines that are only Excel formulas are left for the spreadsheet and are not
                    // computed here.
                    if (IsExcelFormulaOnly(sql)) //为excel函数
                    {
                        continue;
                    }
                    // "/?K" takes the code of the selected zrzx, and "/G" is rewritten to "/K^"
                    // before CacuBL or CacuGS see the line.
                    sql = sql.Replace("/?K", "/K" + Global.GetCodeFromText(zrzxsel));
                    sql = sql.Replace("/G","/K^") ;
                    if (sql.IndexOf("#") == 0)//为变量定义赋值公式
                    {
                        // CacuBL gets only the first six characters of date, so date must be at
                        // least six characters long or Substring throws. The result is split at
                        // its first '=': the left side is the variable name and the right side its
                        // value.
                        sql = ClassYSCacu.CacuBL(sql, m_str_tbResult, date.Substring(0, 6), bChkFPFS, formProgress);//计算指标公式

                        if (sql.IndexOf("=") != -1)
                            htConstVar[sql.Substring(0, sql.IndexOf("=")).Trim()] = sql.Substring(sql.IndexOf("=") + 1);//把=后面部分初值赋给变量
                    }
                    else if (sql.IndexOf("/X") == 0)
                    {
                        if (sql.IndexOf("=") == -1)
                        {
                            if (formProgress  != null)
                                formProgress.ShowText("*******错误,表框定义公式中 :" + sql + " 错误,没有=");
                        }
                        else
                        {
                            if (sql.IndexOf("=") != -1)
                            {
                                // The item code lies between "/X" and the first '='. For example
                                // "/XA01=..." gives "A01", which is removed from alxmbm so
                                // ProcessXM will not compute that item a second time.
                                string sxmbm = sql.Substring(2, sql.IndexOf("=") - 2);
                                for (int i = 0; i < alxmbm.Count; i++)
                                {
                                    if (Global.o2s(alxmbm[i]) == sxmbm)
                                    {
                                        alxmbm.RemoveAt(i);
                                        break;
                                    }
                                }
                            }

                            //在表框公式中, 如果存在项目公式已经被覆盖了, 去掉该公式
                            sql = ClassYSCacu.CacuGS(sql, m_str_tbResult, date, bChkFPFS, formProgress);//计算公式(f+ (groupby *))
                            // A CacuGS result without "tb_" is a constant rather than a table. It
                            // is stored under the name and code parts taken by
                            // Global.GetNameFromText and Global.GetCodeFromText, and inserted
                            // after the script ends.
                            if (sql.IndexOf("tb_") == -1)
                                htConstVarInternal[Global.GetNameFromText(sql)] = Global.GetCodeFromText(sql);
                        }
                    }
                }
                sw.Close();
            }
            // Leftover item codes are processed in list order. The first failure returns at once,
            // without building the table or stopping the progress form.
            for (int i = 0; i < alxmbm.Count; i++)
            {
                if (formProgress != null) formProgress.ShowText("正在处理项目编码:" + alxmbm[i].ToString() + "...");
                if (!ProcessXM(alxmbm[i].ToString(),formProgress,saGJGZ ,m_strFPFS ,date)) return ;
            }

            // A table is built whenever m_str_tbResult exists, including one created by an earlier
            // call.
            if (saTemptableCreated.Contains (m_str_tbResult))    //判断是否tb已经建立
            {
                if (formProgress != null) formProgress.ShowText("正在组织报表...");
                // Each constant is spread over the rows already present: one row per distinct
                // zrzx, or per zrzx and rygh pair. For example, key A01 with value 12.5 over zrzx
                // K1 and K2 adds (A01,K1,'',12.5) and (A01,K2,'',12.5). If the table is empty,
                // nothing is added.
                if (htConstVarInternal.Count > 0)
                {
                    foreach (DictionaryEntry ht in htConstVarInternal)
                    {
                        string key = Global.o2s(ht.Key);
                        string val = Global.o2s(ht.Value);
                        if (bChkFPFS)
                        {
                            string sql3 = " select distinct zrzx from " + m_str_tbResult;
                            sql = " insert into " + m_str_tbResult +
                                " select '" + key + "',zrzx,''," + val + " from (" + sql3 + ") as a ";
                            Global.ExecuteSQL(sql);
                        }
                        else
                        {
                            string sql3 = " select distinct zrzx,rygh from " + m_str_tbResult;
                            sql = " insert into " + m_str_tbResult + " select '" + key + "',zrzx,rygh," + val + " from (" + sql3 + ") as a ";
                            Global.ExecuteSQL(sql);
                        }
                    }
                }
                //构造表格
                ConstructTable(m_str_tbResult, axSpreadsheet, m_arrayBGDYSX, m_strFPFS, m_strType ,strBH ,zrzxsel);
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
        #region 处理查询表程序
        static public void PrcessKHCX_sql(string strBH,string kjq,string zrzx,string gsfile,ArrayList m_arrayBGDYSX,  AxSpreadsheet axSpreadsheet,
            FormProgressNew formProgress, string m_strType, string sDateTable,
            Microsoft.Office.Interop.Owc11.SpreadsheetClass WebSpreadsheet, System.Collections.Hashtable htVar )
        {
            g_strBH = strBH;
            g_formProgress = formProgress;
            GetTempTable();
            #region 下载文件
            string sDataTimeExact = null;
            // This method reads scripts from m_strTableName, while PrcessSJCJ reads from
            // Global.str_ys_tables.
            string sql = " Select Version from " + m_strTableName
                            + " where Type ='" + m_strType + "'"
                            + " and No = '" + strBH + "'"
                            + " and version <='" + m_strDateTimeCur + "'"
                            + " order by version desc";
            sDataTimeExact = Global.GetSingValue(sql);
            if (sDataTimeExact == "")
            {
                sql = " Select Version from " + m_strTableName
                    + " where Type ='" + m_strType + "'"
                    + " and No = '" + strBH + "'"
                    + " and version >'" + m_strDateTimeCur + "'"
                    + " order by version asc";
                sDataTimeExact = Global.GetSingValue(sql);
            }
            string strTempGS = gsfile;
            string sqlSel = "Select QSGS from " + m_strTableName
                          + " where  No = '" + strBH + "'" + " and type ='" + m_strType + "'"
                          + " and version = '" + sDataTimeExact + "'";
            if (Global.SaveFileFromDB(sqlSel, strTempGS))
            {
                Worksheet wFrom;
                #endregion
                #region 设置工作表对象
                // The desktop control is preferred over the web spreadsheet. With neither, wFrom
                // is null and output goes only to sDateTable.
                if (axSpreadsheet != null)
                    wFrom = axSpreadsheet.ActiveSheet as Worksheet;
                else if (WebSpreadsheet != null)
                    wFrom = WebSpreadsheet.ActiveSheet as Worksheet;
                else wFrom = null;
                #endregion
                #region 打开公式文件
                StreamReader sw = new StreamReader(strTempGS);
                string sCurGs = "";
                string stbTempKHCX = Global.GetTempTableName();
                // Output starts at A2 unless a start-cell line says otherwise.
                string sStartAddress = "A2";
                string sStartRow = "";
                string sProcedure = "";
                bool bShowLine = true;
                // phase -1 means no marker has been read yet; statements before the first marker
                // are collected and then discarded.
                int phase = -1;
                ArrayList saMerge = new ArrayList();
                while ((sql = sw.ReadLine()) != null)
                {
                    if (formProgress != null) formProgress.ShowText(sql);

                    // Unlike PrcessSJCJ, inner spaces are kept and text after a later ! stays,
                    // because these lines are SQL.
                    Global.ReplaceQJ(ref sql);
                    sql = sql.Trim();
                    if (sql.IndexOf("!") == 0)
                        continue;
                    sql = sql.ToUpper();
                    if (sql == "")
                    {
                        continue;
                    }
                    // A line ending in " _" continues on the next line. "SELECT A, _" followed by
                    // "B FROM T" joins into one statement, and the markers are checked only on the
                    // joined text.
                    if (sql.Length > 2 && sql.Substring(sql.Length - 2) == " _")
                    {
                        sCurGs += " " + sql.Substring(0, sql.Length - 2) + " ";
                    }
                    else
                    {
                        if (sCurGs != "")
                            sCurGs += " " + sql;
                        else sCurGs = sql;

                        // Markers are found with IndexOf, so any statement that contains the
                        // marker text switches phase and is consumed.
                        if (sCurGs.IndexOf("@起始单元格") != -1)
                        {
                            phase = 0;
                            sCurGs = "";
                        }
                        else if (sCurGs.IndexOf("@过程") != -1)
                        {
                            phase = 1;
                            sProcedure = "";
                            sCurGs = "";
                        }
                        else if (sCurGs.IndexOf("@数据显示") != -1)
                        {
                            phase = 2;
                            sCurGs = "";
                        }
                        else if (sCurGs.IndexOf("@计算") != -1)
                        {
                            phase = 3;
                            sCurGs = "";
                        }
                        else
                        {
                            if (phase == 0)
                            {
                                // The first space-separated token is the start address. sStartRow
                                // is taken only from the first start-cell line, so later
                                // start-cell lines move the address but keep the row used by @计算.
                                ArrayList sa = Global.SplitString(sCurGs, " ");
                                sStartAddress = Global.o2s(sa[0]);
                                if (sStartRow == "")
                                {
                                    string line = "";
                                    Global.GetANPart(ref line, ref sStartRow, sCurGs);
                                }
                                // Grid lines are on by default only until the first start-cell
                                // line. After that they stay on only if that line names LINE. For
                                // example, "A5 LINE MERGE(1,2)" gives start A5, lines on and merge
                                // list ["1","2"].
                                bShowLine = false;
                                saMerge.Clear();
                                if (sa.Count > 1)
                                {
                                    foreach (string s in sa)
                                    {
                                        if (s == "LINE")
                                            bShowLine = true;
                                        else if (s.IndexOf("MERGE") >= 0)
                                        {
                                            string sMParam = s.Substring(s.IndexOf("(") + 1);
                                            sMParam = sMParam.Substring(0, sMParam.IndexOf(")"));
                                            saMerge = Global.SplitString(sMParam, ",");
                                        }
                                    }
                                }
                            }
                            else if (phase == 1)
                            {
                                // Statements are expanded with htVar and the procedure
                                // replacements. A # line only sets a variable in htVar; it never
                                // reaches the procedure body.
                                sCurGs = ClassKHCacu.RepalceVar(sCurGs, htVar);
                                sCurGs = Global.ReplaceSQLProcedure(kjq, zrzx, Global.str_ys_zrzx, stbTempKHCX, sCurGs, zrzx);
                                if (sCurGs.IndexOf("#") == 0)//为变量定义赋值公式
                                {
                                    if (sCurGs.IndexOf("=") != -1)
                                        htVar[sCurGs.Substring(0, sCurGs.IndexOf("=")).Trim()] = sCurGs.Substring(sCurGs.IndexOf("=") + 1);//把=后面部分初值赋给变量
                                    sCurGs = "";
                                    continue;
                                }
                                // The body grows until the next @过程 clears it. A second @数据显示
                                // without a new @过程 therefore recreates and reruns the same body.
                                sProcedure += " \n" + sCurGs;
                            }
                            else if (phase == 2)
                            {
                                // The procedure name is unique per report, period and unit. For
                                // example, strBH "B-1", kjq "P1" and unit code "07" give
                                // yybb_queryB_1P107.
                                string czrzx = strBH.Replace("-", "_");
                                string spname = "yybb_query" + czrzx + kjq + Global.GetCodeFromText(zrzx);
                                // The procedure is dropped first so that the following create
                                // statement does not collide with a copy from an earlier run.
                                string sql0 = " DROP PROCEDURE " + spname;   //对于含有外链的公式需要先删除函数并重建
                                if (formProgress != null) formProgress.ShowText(sql0);
                                Global.ExecuteSQL(sql0);

                                sql0 = " create PROCEDURE " + spname + " as " + sProcedure;
                                if (formProgress != null) formProgress.ShowText(sql0);
                                Global.ExecuteSQL(sql0);

                                sql0 = " exec " + spname;
                                if (formProgress != null) formProgress.ShowText(sql0 + "....");
                                Global.ExecuteSQL(sql0);
                                if (formProgress != null) formProgress.ShowText("准备数据...");

                                // The display line itself is the query shown. Unlike the procedure
                                // lines, zrzx is not passed as the last argument here.
                                sCurGs = ClassKHCacu.RepalceVar(sCurGs, htVar);
                                sCurGs = Global.ReplaceSQLProcedure(kjq, zrzx, Global.str_ys_zrzx, stbTempKHCX, sCurGs);

                                // Screen updating is switched off only while the data is written
                                // and is switched back on right after.
                                if (axSpreadsheet != null) axSpreadsheet.ScreenUpdating = false;
                                else if (WebSpreadsheet != null) WebSpreadsheet.ScreenUpdating = false;

                                if (wFrom != null)
                                    Global.ShowDataInOWC(sCurGs, wFrom, ref sStartAddress, bShowLine, saMerge);

                                if (sDateTable != null)
                                    Global.ShowDataInTable(sCurGs, sDateTable, ref sStartAddress);

                                if (axSpreadsheet != null) axSpreadsheet.ScreenUpdating = true;
                                else if (WebSpreadsheet != null) WebSpreadsheet.ScreenUpdating = true;
                            }
                            else if (phase == 3)
                            {
                                // The row number is split from the updated start address. It is
                                // stored in htVar as "lastrow", and sStartRow as "startrow", so
                                // calculation formulas can refer to both.
                                string gs1 = "", sLast = "";
                                Global.GetANPart(ref gs1, ref sLast, sStartAddress);
                                htVar["lastrow"] = sLast;
                                htVar["startrow"] = sStartRow;
                                ProcessKHCX_gd_gs(htVar, Global.O2I(sLast), Global.O2I(sStartRow), "", sCurGs,
                                    kjq, zrzx, "", axSpreadsheet, formProgress, WebSpreadsheet);
                            }
                            // Clears the statement after every non-marker line, so each statement
                            // is handled exactly once.
                            sCurGs = "";
                        }
                    }
                }
                if (formProgress != null) formProgress.ShowText("处理结束");
                sw.Close();
            }
            #endregion
        }
        /// <summary>
        /// Applies one formula line to the sheet. It returns 0 when the line is skipped or a
        /// special function lacks its parts, 1 for an Excel-only formula, and 2 when the line was
        /// written. Both callers in this class ignore the result.
        /// </summary>
        static public int ProcessKHCX_gd_gs(Hashtable htVar,int nlastRow,int nstartRow,string stbzrzx,string gs,
            string kjq,string zrzx,string unit,
            AxSpreadsheet axSpreadsheet, FormProgressNew formProgress, 
            Microsoft.Office.Interop.Owc11.SpreadsheetClass WebSpreadsheet)
        {
            gs = gs.Trim();
            // A leading ! marks the whole line as a comment; otherwise only the text after the
            // first ! is dropped.
            if (gs.IndexOf("!") == 0)
                return 0;
            if (gs.IndexOf("!") != -1)
                gs = gs.Substring(0, gs.IndexOf("!"));
            gs = gs.ToUpper();
            Global.ReplaceQJ(ref gs);
            // Frame-definition lines (/X) are not written by this method.
            if (gs.IndexOf("/X") == 0)
                return 0;
            if (IsExcelFormulaOnly(gs) == true)
            {
                return 1;
            }                        
            // Each special function works the same way. It takes the item code from the /X part,
            // reads one value from the table tb plus Global.m_strZT plus the first six characters
            // of kjq, and writes "left side=value" as a single formula.
            if (gs.IndexOf("/TZZY") != -1)//为特殊支出明细帐函数
            {
                // Appending "/" gives the last part an ending delimiter for GetFormulaPart.
                gs += "/";
                ArrayList sprX = new ArrayList();
                Global.GetFormulaPart(gs, "/X", "/", sprX);
                if (sprX.Count > 0)
                {
                    string sx = sprX[0].ToString();
                    string zrzx1 = Global.GetCodeFromText(zrzx);
                    string sqlx = " select jcsy from tb" + Global.m_strZT + kjq.Substring(0, 6)
                        + "_jxkh_tz where zrzx like '" + zrzx1 + " %' and khxm like '"
                        + sx + "  %' and shry <>'' and shry is not null and len(jcsy)>0";
                    // At least one '=' is needed. Only the text before the first '=' is kept as
                    // the target, and everything after it is replaced by the looked-up value.
                    string[] sprXG = gs.Split('=');
                    if (sprXG.GetLength(0) <= 1)
                        return 0;
                    gs = sprXG[0] + "=" + Global.GetSingValue(sqlx);
                    CalExcelSingleFormula(gs, kjq, formProgress, htVar , axSpreadsheet, WebSpreadsheet);
                    return 2;
                }
                return 0;
            }
            if (gs.IndexOf("/IKHKS") != -1)//为考核科室
            {
                gs += "/";
                ArrayList sprX = new ArrayList();
                Global.GetFormulaPart(gs, "/X", "/", sprX);
                if (sprX.Count > 0)
                {
                    string sx = sprX[0].ToString();
                    string sqlx = " select khks from tb" + Global.m_strZT + kjq.Substring(0, 6) + "_jxkhzb where bm= '" + sx + "'";
                    string worklev = Global.GetSingValue(sqlx).Trim();
                    // 考核科室 is a two-step lookup: khks from the _jxkhzb row of the item, then the
                    // name mc of that code in _khdy.
                    sqlx = " select mc from tb" + Global.m_strZT + kjq.Substring(0, 6) + "_khdy where bm= '" + worklev + "'";
                    worklev = Global.GetSingValue(sqlx).Trim();
                    string[] sprXG = gs.Split('=');
                    if (sprXG.GetLength(0) <= 1)
                        return 0;
                    gs = sprXG[0] + "=" + worklev;
                    CalExcelSingleFormula(gs, kjq, formProgress, htVar , axSpreadsheet, WebSpreadsheet);
                    return 2;
                }
                return 0;
            }
            if (gs.IndexOf("/IJBFZ") != -1)//为技术分值
            {
                gs += "/";
                ArrayList sprX = new ArrayList();
                Global.GetFormulaPart(gs, "/X", "/", sprX);
                if (sprX.Count > 0)
                {
                    string sx = sprX[0].ToString();
                    string sqlx = " select cast(jbfz as varchar(50)) from tb" + Global.m_strZT + kjq.Substring(0, 6) + "_jxkhzb where bm= '" + sx + "'";
                    string worklev = Global.GetSingValue(sqlx).Trim();
                    string[] sprXG = gs.Split('=');
                    if (sprXG.GetLength(0) <= 1)
                        return 0;
                    // Unlike the other special functions, a single quote is placed right after '='
                    // before the value.
                    gs = sprXG[0] + "='" + worklev;
                    CalExcelSingleFormula(gs, kjq, formProgress, htVar , axSpreadsheet, WebSpreadsheet);
                    return 2;
                }
                return 0;
            }
            if (gs.IndexOf("/IPFBZ") != -1)//为评分标准
            {
                gs += "/";
                ArrayList sprX = new ArrayList();
                Global.GetFormulaPart(gs, "/X", "/", sprX);
                if (sprX.Count > 0)
                {
                    string sx = sprX[0].ToString();
                    string sqlx = " select cast(PFBZ as varchar(3000)) from tb" + Global.m_strZT + kjq.Substring(0, 6) + "_jxkhzb where bm= '" + sx + "'";
                    string worklev = Global.GetSingValue(sqlx).Trim();
                    string[] sprXG = gs.Split('=');
                    if (sprXG.GetLength(0) <= 1)
                        return 0;
                    gs = sprXG[0] + "=" + worklev;
                    CalExcelSingleFormula(gs, kjq, formProgress, htVar, axSpreadsheet, WebSpreadsheet);
                    return 2;
                }
                return 0;
            }
            if (gs.IndexOf("/IBZYQ") != -1)//为标准要求
            {
                gs += "/";
                ArrayList sprX = new ArrayList();
                Global.GetFormulaPart(gs, "/X", "/", sprX);
                if (sprX.Count > 0)
                {
                    string sx = sprX[0].ToString();
                    string sqlx = " select cast(BZYQ as varchar(3000)) from tb" + Global.m_strZT + kjq.Substring(0, 6) + "_jxkhzb where bm= '" + sx + "'";
                    string worklev = Global.GetSingValue(sqlx).Trim();
                    string[] sprXG = gs.Split('=');
                    if (sprXG.GetLength(0) <= 1)
                        return 0;
                    gs = sprXG[0] + "=" + worklev;
                    CalExcelSingleFormula(gs, kjq, formProgress, htVar , axSpreadsheet, WebSpreadsheet);
                    return 2;
                }
                return 0;
            }
            // "/?KC" is replaced with the code taken from the whole unit string, before unit is
            // cut at '|'.
            gs = gs.Replace("/?KC", Global.GetCodeFromText(unit));//科目替换
            ArrayList saCX = new ArrayList();
            // Extra unit parts after '|' become the ?CX1, ?CX2 … placeholders. For example, unit
            // "U|a|b" leaves unit "U" and replaces ?CX1 with a and ?CX2 with b.
            if (unit.IndexOf("|") != -1)
            {
                string[] ssunit = unit.Split('|');
                unit = ssunit[0];
                for (int i = 1; i < ssunit.GetLength(0); i++)
                {
                    saCX.Add(ssunit[i].Trim());
                }
            }
            for (int i = 0; i < saCX.Count; i++)
            {
                string cx = Global.o2s(saCX[i]);
                string cxn = "?CX" + Global.o2s ((object)(i + 1));
                gs = gs.Replace(cxn, cx);
            }
            // A bare ?K (with no /?K in the line) becomes a quote plus zrzx with ( ) turned into [
            // ] and / into _. For example, "(01)A/B" gives "'[01]A_B".
            if (gs.IndexOf("?K") != -1 && gs.IndexOf("/?K") == -1)
            {
                string zrzx1 = zrzx.Replace("(", "[");
                zrzx1 = zrzx1.Replace(")", "]");
                zrzx1 = zrzx1.Replace("/", "_");
                gs = gs.Replace("?K", "'" + zrzx1);//科目替换
            }
            // kjq must have at least six characters: ?D takes all of it, ?Y the first four and ?M
            // the fifth and sixth.
            gs = gs.Replace("?D", kjq);//时间替换
            gs = gs.Replace("?Y", kjq.Substring (0,4));//时间替换
            gs = gs.Replace("?M", kjq.Substring (4,2));//时间替换
            gs = gs.Replace("?U", Global.GetNameFromText(unit));//单位
            gs = gs.Replace("/?K", "/K" + stbzrzx);//科目替换
            gs = gs.Replace("/?G", "/K^" + Global.GetCodeFromText(zrzx));//适用于计算公示与指标公示科目替换
            gs = gs.Replace("/G", "/K^");//适用于计算公示与指标公示科目替换
            gs = Global.ReplaceDataFomula(gs);

            gs = Global.GetGSDate_Replace(gs, kjq, kjq);//计算时间
            // /HIS is replaced with the HIS connection string minus its last character, but only
            // when that string is longer than two characters. Doubled schema prefixes left by the
            // earlier ToUpper are then collapsed to "dbo".
            if (gs.IndexOf("/HIS") != -1)//为his库有关
            {
                string strHIS1 = Global.GetHISConnstr();
                if (strHIS1.Length > 2)
                {
                    gs = gs.Replace("/HIS", strHIS1.Substring(0, strHIS1.Length - 1));
                    gs = gs.Replace("dbo.DBO", "dbo");
                    gs = gs.Replace("dbo.dbo", "dbo");
                }
            }
            gs = gs.Replace("/ZT", Global.m_strZT);//财务帐套替换

            // When an '=' comes before /SQL, the text after /SQL is run as a single-value query
            // and becomes the right side of the line. An empty result becomes four spaces. Without
            // such an '=', the line goes on with /SQL still in it.
            if (gs.IndexOf("/SQL") != -1)//为sql帐套替换
            {
                string sSQL = gs.Substring(gs.IndexOf("/SQL") + 4);
                if (gs.IndexOf("=") > 0 && gs.IndexOf ("=")<gs.IndexOf("/SQL"))
                {
                    string[] ref1 = gs.Split('=');
                    sSQL = Global.GetSingValue(sSQL);
                    if (sSQL == "") sSQL = "    ";
                    gs = ref1[0] + "=" + sSQL;
                }
            }
            // A $ makes the formula repeat once per row from nstartRow+1 to nlastRow, with $
            // replaced by the row number. For example, start 3 and last 6 write rows 4, 5 and 6.
            // With nlastRow -1 nothing is written.
            if (gs.IndexOf("$") != -1)
            {
                for (int i = nstartRow + 1; i < nlastRow + 1; i++)
                {
                    string gstemp1 = gs.Replace("$", i.ToString());
                    CalExcelSingleFormula(gstemp1, kjq, formProgress, htVar, axSpreadsheet, WebSpreadsheet);
                }
            }
            else if (gs.IndexOf("|") != -1 || gs.IndexOf("/LOOKUPKV") != -1 ||gs.IndexOf ("/Q")!=-1)
            {
                CalExcelMultiLineFormula(gs, kjq, formProgress, htVar, axSpreadsheet, WebSpreadsheet);
            }
            else
            {
                CalExcelSingleFormula(gs, kjq, formProgress, htVar, axSpreadsheet, WebSpreadsheet);
            }
            return 2;
        }
        //处理固定公示
        static public void PrcessKHCX_gd(string m_strType,string strBH,string kjq,string unit,string zrzx,
            string gsfile, ArrayList m_arrayBGDYSX, 
                        AxSpreadsheet axSpreadsheet, FormProgressNew formProgress, string sDateTable, 
            Microsoft.Office.Interop.Owc11.SpreadsheetClass WebSpreadsheet,
            System.Collections.Hashtable htVar)
        {
            // Runs a fixed-formula script. The text is not joined across lines and there are no
            // phases: every line goes to ProcessKHCX_gd_gs on its own, with the start and last
            // rows computed here.
            g_strBH = strBH;
            g_formProgress = formProgress;
            GetTempTable();
            ChangeYSDate2Month();
            #region 下载文件
            string sDataTimeExact = null;
            string sql = " Select Version from " + m_strTableName
                            + " where Type ='" + m_strType + "'"
                            + " and No = '" + strBH + "'"
                            + " and version <='" + m_strDateTimeCur + "'"
                            + " order by version desc";
            sDataTimeExact = Global.GetSingValue(sql);
            if (sDataTimeExact == "")
            {
                sql = " Select Version from " + m_strTableName
                    + " where Type ='" + m_strType + "'"
                    + " and No = '" + strBH + "'"
                    + " and version >'" + m_strDateTimeCur + "'"
                    + " order by version asc";
                sDataTimeExact = Global.GetSingValue(sql);
            }
            string strTempGS = gsfile;
            string sqlSel = "Select QSGS from " + m_strTableName
                          + " where  No = '" + strBH + "'" + " and type ='" + m_strType + "'"
                          + " and version = '" + sDataTimeExact + "'";
            if (Global.SaveFileFromDB(sqlSel, strTempGS))
            {
                int nlastRow = 0;
                int nstartRow = 0;
                // nstartRow becomes the largest row among the "row-col" DYBH values; for example,
                // "5-3" counts as row 5. A non-numeric part makes Convert.ToInt32 throw.
                foreach (BGDYSX sx in m_arrayBGDYSX)
                {
                    int n = sx.DYBH.IndexOf("-");
                    if (n == -1) continue;
                    int rint = System.Convert.ToInt32(sx.DYBH.Substring(0, n));
                    int rintcol = System.Convert.ToInt32(sx.DYBH.Substring(n + 1));
                    nstartRow = System.Math.Max(nstartRow, rint);
                }
                Worksheet wFrom;
                if (axSpreadsheet != null)
                    wFrom = axSpreadsheet.ActiveSheet as Worksheet;
                else if(WebSpreadsheet!=null)
                    wFrom = WebSpreadsheet.ActiveSheet as Worksheet;
                else wFrom = null;
                // UsedRange.Rows.Count is a number of rows. It equals the last row index only when
                // the used range begins at row 1. Without a worksheet, nlastRow is -1 and $
                // formulas write nothing.
                if (wFrom != null)
                    nlastRow = wFrom.UsedRange.Rows.Count;
                else nlastRow = -1;
                StreamReader sw = new StreamReader(strTempGS);
                // An empty table name makes "/?K" become plain "/K" in every line.
                string stbTempKHCX = "";
                while ((sql = sw.ReadLine()) != null)
                {
                    if (formProgress != null) formProgress.ShowText(sql);
                    ProcessKHCX_gd_gs(htVar, nlastRow, nstartRow, stbTempKHCX, sql ,kjq,zrzx,unit ,axSpreadsheet , 
                        formProgress, WebSpreadsheet);
                }
                if (formProgress != null) formProgress.ShowText("处理结束");
                sw.Close();
            }
            #endregion
        }
        #endregion
        #region 处理计算公式
        /// <summary>
        /// Evaluates an expression with an operator stack and an operand stack, combining operands
        /// through operate_gs. The result is either a constant or the name of a table filled with
        /// sums per zrzx.
        /// </summary>
        public static string CacuZBGS(string vsFormula, string stb_jj, string tbzrzx,ArrayList sakjq,FormProgressNew  formProgress)
        {
            CStack optr = new CStack();
            CStack opnd = new CStack();
            string strChar = null;
            int i = 0;
            string theta = null;
            string a = null;
            string b = null;
            string vs = null;
            strChar = null;
            for (i = 0; i < vsFormula.Length; i++)
            {
                if (i < vsFormula.Length - 1)
                {
                    // A minus sign directly after '(' gets a 0 in front, so "(-5)" is read as
                    // "(0-5)" and every operator has two operands.
                    if (vsFormula[i] == '(' && vsFormula[i + 1] == '-')
                    {
                        strChar = strChar + vsFormula[i];
                        strChar += "0";//为避免非法计算
                    }
                    else
                        strChar = strChar + vsFormula[i];
                }
                else
                    strChar = strChar + vsFormula[i];
            }
            vsFormula = strChar;
            strChar = null;
            string zbsymc = "zbmc";
            string s1 = vsFormula;
            int p;
            string sf = null;
            string sSY = null;
            string sOperators = "$^+-*/()!";
            vsFormula = vsFormula.ToLower();
            // "!" is the end marker and the bottom of the operator stack. A leading '-' gets a 0
            // in front for the same reason as above.
            s1 += "!";
            if (s1[0] == '-') s1 = "0" + s1;
            vsFormula = s1;
            p = 0;
            optr.SetNull();
            optr.push("!");
            opnd.SetNull();
            do
			{
                sf = read(ref p, s1);
                if (sOperators.IndexOf(sf) != -1)
				{
					while (true)
					{
						// Precede compares the top operator with the new one. '<' pushes it, '='
						// drops a matched '(' , and '>' reduces with the top two operands and
						// checks again. ' ' means unbalanced parentheses.
						switch (Precede(optr.topStack(), sf))
						{
							case ' ': 
								throw new System.ArgumentException("括号书写错误");
							  
							case '<': 
								optr.push(sf);
								break;
							
							case '=': 
								if (sf == ")")
									optr.pop();
								break;
							
							case '>': 
								sSY = optr.pop();
								// The first value popped is the right operand and the second the
								// left, so a-b keeps its order.
								vs = opnd.pop();
								a = opnd.pop();
								opnd.push(operate_gs(a, sSY, vs, tbzrzx,sakjq));
								continue;
							
						}
						break;
					}
				}
				else
					opnd.push(sf);
            } while (sf != "!" || optr.topStack() != "!");
            theta = opnd.topStack();
            // A result containing ':' is sent through operate_gs once more by adding 0.
            if (theta.IndexOf(":") != -1)
                theta = operate_gs(theta, "+", "0",tbzrzx,sakjq);
            // A result without "tb_" is a constant and comes back with "  zbmc" appended; for
            // example, 5 comes back as "5  zbmc".
            if (theta.IndexOf("tb_") == -1)
                return theta + "  " + zbsymc;//返回结果为常量
            // stb_jj must take exactly two columns, zrzx and the summed sj. The caller receives
            // the table name, not a value.
            string sql = " insert into " + stb_jj
                + "  select zrzx,sum(sj) from " + theta + " group by zrzx";
            Global.ExecuteSQL_noerr(sql);
            return stb_jj;//返回结果为表名
        }
        #endregion
    }
}
