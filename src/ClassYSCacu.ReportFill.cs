/*
 * Fills report spreadsheets from stored formula scripts. Each public entry point looks up the
 * script version in effect for the current date, writes that script's text to the given file, then
 * reads it line by line: it strips comments, substitutes variables and dispatches each line by its
 * leading marker. PrcessSJCJ evaluates project formulas into a temporary result table (xmbm, zrzx,
 * rygh, sj) and hands that table to ConstructTable. PrcessKHCX_sql runs sectioned scripts that
 * build and execute a stored procedure and pour query results into the sheet. PrcessKHCX_gd, and
 * the @计算 section, feed lines through ProcessKHCX_gd_gs, which expands lookups, placeholders and
 * row templates into CalExcelMultiLineFormula and CalExcelSingleFormula; statics such as g_strBH,
 * g_formProgress, m_str_tbResult and saTemptableCreated carry state between these calls.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using Microsoft.Office.Interop.Owc11;

namespace VELRETRO
{
    public partial class ClassYSCacu
    {
        /// <summary>
        /// Looks up the sjlx of one project code and runs CBXM only for types starting with '0' or
        /// '1', or equal to "2" or "8". Any other type, or a code with no row, counts as success.
        /// It returns false only when CBXM does, and that makes PrcessSJCJ stop processing further
        /// codes.
        /// </summary>
        private static bool ProcessXM(string xmbm, FormProgressNew progress, System.Collections.ArrayList saGJGZ, string m_strFPFS, string date)
        {
            string query = " select sjlx from " + Global.str_ys_yszb + " where bm='" + SqlText(xmbm) + "'";
            // A code carrying "_Z" is looked up by the part before it, so "A01_Z2" queries bm
            // 'A01'; CBXM still receives the full code.
            if (xmbm.IndexOf("_Z") != -1)
            {
                query = " select sjlx from  " + Global.str_ys_yszb + " where bm='" + SqlText(xmbm.Substring(0, xmbm.IndexOf("_Z"))) + "'";
            }
            string type = Global.GetSingValue(query);
            // An empty result means the code has no row in the budget table; this is treated as
            // nothing to do rather than as a failure.
            if (type == "") return true;
            // The first two tests look only at the first character, while "2" and "8" must match
            // the whole value, so "15" is processed but "21" is not.
            if (type[0] == '0' || type[0] == '1' || type == "2" || type == "8")
            {
                if (!CBXM(xmbm, type, progress, saGJGZ, m_strFPFS, date)) return false;
            }
            return true;
        }

        /// <summary>
        /// Convenience overload that passes an empty zrzxsel, so "/?K" tokens are given the code
        /// taken from an empty text.
        /// </summary>
        public static void PrcessSJCJ(string strBH, System.Collections.ArrayList m_arrayBGDYSX, FormProgressNew formProgress, System.Collections.ArrayList saGJGZ, string m_strFPFS, string m_strType, AxMicrosoft.Office.Interop.Owc11.AxSpreadsheet axSpreadsheet, string date, string gsfile)
        {
            PrcessSJCJ(strBH ,m_arrayBGDYSX , formProgress ,saGJGZ , m_strFPFS ,m_strType , axSpreadsheet , date , gsfile , "");
        }

        /// <summary>
        /// First collects the project codes bound to positioned cells. It then evaluates '#'
        /// variable lines and '/X' project lines into m_str_tbResult and runs ProcessXM for codes
        /// no '/X' line covered. Finally it adds fixed name/value rows and lays the table out with
        /// ConstructTable. The progress form is stopped at the end, but not on the early return
        /// after a failed ProcessXM.
        /// </summary>
        public static void PrcessSJCJ(string strBH, System.Collections.ArrayList m_arrayBGDYSX, FormProgressNew formProgress, System.Collections.ArrayList saGJGZ, string m_strFPFS, string m_strType, AxMicrosoft.Office.Interop.Owc11.AxSpreadsheet axSpreadsheet, string date, string gsfile,string zrzxsel)
        {
            // Shared static state is set first: g_bbgs is reset, and the report number, type, date
            // and progress form replace any values left by a previous run.
            g_bbgs = 0;
            GetTempTable();
            g_strBH = strBH;
            g_strType = m_strType;
            g_strDate = date;
            g_formProgress = formProgress;
            ChangeYSDate2Month();
            string tablename = Global.str_ys_tables;
            System.Collections.ArrayList saXM = new System.Collections.ArrayList();
            // Only entries whose DYBH contains '-' and whose DYSX mentions 项目代码 or 项目名称 contribute
            // their BM; each one becomes a ProcessXM candidate unless a '/X' line removes it
            // later.
            foreach (BGDYSX d in m_arrayBGDYSX)
            {
                int i = d.DYBH.IndexOf("-");
                if (i == -1)
                    continue;
                if (d.DYSX.IndexOf("项目代码") == -1 && d.DYSX.IndexOf("项目名称") == -1)
                    continue;
                saXM.Add(d.BM);
            }
            System.Collections.Hashtable htVarMap = new System.Collections.Hashtable();
            System.Collections.Hashtable xmlxtable = new System.Collections.Hashtable();
            string version = null;

            // Picks the newest version not later than m_strDateTimeCur, and only if none exists
            // falls back to the earliest later version; if both are empty, the script load below
            // queries with an empty version.
            version = Global.GetSingValue(" Select Version from " + tablename + " where Type ='" + SqlText(m_strType) + "' and No = '" + SqlText(strBH) + "' and version <='" + m_strDateTimeCur + "' order by version desc");
            if (version == "")
                version = Global.GetSingValue(" Select Version from " + tablename + " where Type ='" + SqlText(m_strType) + "' and No = '" + SqlText(strBH) + "' and version >'" + m_strDateTimeCur + "' order by version asc");

            string query = " select fpfs from " + Global.str_ys_bggl + " where no='" + SqlText(strBH) + "' and type='" + SqlText(m_strType) + "' ";
            bool bfpfsZRZX;

            // A '科室级' fpfs keeps results per zrzx only; any other value makes rows also carry
            // rygh.
            if (Global.GetSingValue(query) == "科室级")
                bfpfsZRZX = true;
            else
                bfpfsZRZX = false;
            // For 预算查询 the stored setting is overridden: rows are kept per zrzx unless some
            // positioned entry is 人员名称 or 人员代码, in which case rows keep rygh.
            if (m_strType == "预算查询")
            {
                bfpfsZRZX = true;
                foreach (BGDYSX d in m_arrayBGDYSX)
                {
                    int i = d.DYBH.IndexOf("-");
                    if (i == -1)
                        continue;
                    if (d.DYSX == "人员名称" || d.DYSX == "人员代码")
                    {
                        bfpfsZRZX = false;
                        break;
                    }
                }
            }

            string newf = gsfile;
            // The QSGS script is written to gsfile and read back from there. If it cannot be
            // saved, no script lines are evaluated, but the saXM codes still go through ProcessXM.
            if (Global.SaveFileFromDB("Select QSGS from " + tablename + " where  No = '" + SqlText(strBH) + "' and type ='" + SqlText(m_strType) + "' and version = '" + SqlText(version) + "'", newf))
            {
                // saTemptableCreated records which temporary tables exist, so the result table is
                // created once and then reused by later calls that use the same name.
                if (!saTemptableCreated.Contains(m_str_tbResult))
                {
                    query = " create table " + m_str_tbResult + " ( xmbm varchar(50),zrzx varchar(50),rygh varchar(50),sj float ) ";
                    Global.ExecuteSQL(query);
                    saTemptableCreated.Add(m_str_tbResult);
                }
                StreamReader sr = new StreamReader(newf);
                string str;
                while ((str = sr.ReadLine()) != null)
                {
                    // Spaces are removed everywhere, not only at the ends, so text values inside
                    // formulas also lose their spaces.
                    str = str.Replace(" ", "");
                    str = str.Trim();
                    if (str == "")
                        continue;
                    // The full-width exclamation mark is normalized so that both forms start a
                    // comment. A leading '!' drops the whole line; otherwise everything from the
                    // first '!' onward is cut.
                    str = str.Replace("！", "!");
                    if (str.IndexOf("!") == 0) continue;
                    else
                        if (str.IndexOf("!") != -1)
                            str = str.Substring(0, str.IndexOf("!"));
                    str = str.ToUpper();
                    if (formProgress != null) formProgress.ShowText(str);
                    // Macros are substituted before any marker test, so a substituted value can
                    // itself make a line start with '#' or '/X'.
                    str = RepalceVar(str, htVarMap);//替换宏
                    if (IsExcelFormulaOnly(str)) continue;
                    // Order matters: '/?K' becomes '/K' plus the code of zrzxsel before '/G'
                    // becomes '/K^'.
                    str = str.Replace("/?K", "/K" + Global.GetCodeFromText(zrzxsel));
                    str = str.Replace("/G", "/K^");
                    // '#' lines define variables. CacuBL evaluates them for the month given by the
                    // first six characters of date (for example "20240315" gives "202403"). If the
                    // returned text has '=', the text before it becomes the key and the rest the
                    // value, available to later lines.
                    if (str.IndexOf("#") == 0)
                    {
                        str = CacuBL(str, m_str_tbResult, date.Substring(0, 6), bfpfsZRZX, formProgress);
                        if (str.IndexOf("=") != -1)
                          htVarMap[str.Substring(0,str.IndexOf("="))] = str.Substring(str.IndexOf("=")+1);
                    }
                    else
                        if (str.IndexOf("/X") == 0)
                        {

                            // A '/X' line without '=' is reported on the progress form and
                            // skipped.
                            if (str.IndexOf("=") == -1)
                            {
                                if (formProgress != null) formProgress.ShowText("*******错误,表框定义公式中 :" + str + " 错误,没有=");
                                continue;
                            }
                            if (str.IndexOf("=") != -1)
                            {
                                // The code between '/X' and '=' ("/X023004=..." gives "023004") is
                                // removed from saXM once, so ProcessXM is not run again for a code
                                // the script already computes.
                                string strtempfx = str.Substring(2, str.IndexOf("=") - 2);
                                for (int i = 0; i < saXM.Count; i++)
                                {
                                    if (Global.o2s(saXM[i]) == strtempfx)
                                    {
                                        saXM.RemoveAt(i);
                                        break;
                                    }
                                }
                            }
                            // A result without "tb_" is kept in xmlxtable, keyed by its name part
                            // with its code part as the value; these entries become fixed rows
                            // after all lines are read.
                            str = CacuGS(str, m_str_tbResult, date, bfpfsZRZX, formProgress);
                            if (str.IndexOf("tb_") == -1)
                                xmlxtable[Global.GetNameFromText(str)] = Global.GetCodeFromText(str);
                        }

                }

                sr.Close();
            }
            // Codes still in saXM are those positioned on the sheet but not covered by any '/X'
            // line.
            for (int i = 0; i < saXM.Count; i++)
            {
                if (formProgress != null) formProgress.ShowText("正在处理项目编码:" + saXM[i].ToString() + "...");
                if (!ProcessXM(saXM[i].ToString(), formProgress, saGJGZ, m_strFPFS, date)) return;

            }
            // If the result table was never created, in this call or an earlier one, no script was
            // loaded and there is nothing to lay out.
            if (saTemptableCreated.Contains(m_str_tbResult))
            {
                if (formProgress != null) formProgress.ShowText("正在组织报表...");
                if (xmlxtable.Count > 0)
                {
                    // Each xmlxtable entry is copied to every distinct zrzx, or zrzx plus rygh
                    // pair, already in the table, with valu placed unquoted into sj, so it must be
                    // numeric SQL text. If the table is empty, nothing is inserted.
                    foreach (DictionaryEntry de in xmlxtable)//填写项目代码和名称
                    {

                        string name = Global.o2s(de.Key);
                        string valu = Global.o2s(de.Value);
                        if (bfpfsZRZX)
                        {
                            query = " select distinct zrzx from " + m_str_tbResult;
                            query = " insert into " + m_str_tbResult + " select '" + SqlText(name) + "',zrzx,'',"+valu+" from (" + query + ") as a ";
                            Global.ExecuteSQL(query);
                        }
                        else
                        {
                            query = " select distinct zrzx,rygh from " + m_str_tbResult;
                            query = " insert into " + m_str_tbResult + " select '" + SqlText(name) + "',zrzx,rygh,"+valu+" from (" + query + ") as a ";
                            Global.ExecuteSQL(query);
                        }
                    }
                }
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

        public static void PrcessKHCX_sql(string strBH, string kjq, string zrzx, string gsfile, System.Collections.ArrayList m_arrayBGDYSX, AxMicrosoft.Office.Interop.Owc11.AxSpreadsheet axSpreadsheet, FormProgressNew formProgress, string m_strType)
        {
            g_strBH = strBH;
            g_formProgress = formProgress;
            GetTempTable();
            System.Collections.Hashtable htVarMap = new System.Collections.Hashtable();
            string version = null;

            // Same version choice as PrcessSJCJ: the newest version up to m_strDateTimeCur, else
            // the earliest later one, here read from m_strTableName.
            version = Global.GetSingValue(" Select Version from " + m_strTableName + " where Type ='" + SqlText(m_strType) + "' and No = '" + SqlText(strBH) + "' and version <='" + m_strDateTimeCur + "' order by version desc");
            if (version == "")
                version = Global.GetSingValue(" Select Version from " + m_strTableName + " where Type ='" + SqlText(m_strType) + "' and No = '" + SqlText(strBH) + "' and version >'" + m_strDateTimeCur + "' order by version asc");

            string newf = gsfile;
            if (Global.SaveFileFromDB("Select QSGS from " + m_strTableName + " where  No = '" + SqlText(strBH) + "' and type ='" + SqlText(m_strType) + "' and version = '" + SqlText(version) + "'", newf))
            {
                Microsoft.Office.Interop.Owc11.Worksheet sheet;
                if (axSpreadsheet != null) sheet = axSpreadsheet.ActiveSheet;
                else sheet = g_WebSpreadsheet.ActiveSheet;
                StreamReader sr = new StreamReader(newf);
                string str;
                //处理临时表的表名与草表台账冲突
                string tempTabName = Global.GetTempTableName();
                string dqcell = "A2";
                string startcell = "";
                string sql = "";
                // Section state is -1 before any marker and 0 to 3 for the four sections. A line
                // containing a marker anywhere switches the section and is not otherwise
                // processed.
                int iscacu = -1;
                while ((str = sr.ReadLine()) != null)
                {
                    if (formProgress != null) formProgress.ShowText(str);

                    // Spaces inside these SQL lines are kept, and only a leading '!' marks a
                    // comment; text after a later '!' stays in the line.
                    Global.ReplaceQJ(ref str);
                    str = str.Trim();
                    if (str.IndexOf("!") == 0) continue;
                    str = str.ToUpper();
                    if (str == "") continue;
                    if (str.IndexOf("@起始单元格") != -1)
                    {
                        iscacu = 0;
                        continue;
                    }
                    if (str.IndexOf("@过程") != -1)
                    {
                        iscacu = 1;
                        // Entering a '@过程' section discards any earlier body, so later display
                        // lines use only the latest procedure section.
                        sql = "";
                        continue;
                    }
                    if (str.IndexOf("@数据显示") != -1)
                    {
                        iscacu = 2;
                        continue;
                    }
                    if (str.IndexOf("@计算") != -1)
                    {
                        iscacu = 3;
                        continue;
                    }
                    if (iscacu == 0)
                    {
                        // Every start-cell line moves dqcell, but startcell keeps the second part
                        // that GetANPart returns for the first such line only; it is later used as
                        // the start row number.
                        dqcell = str;
                        if (startcell == "")
                        {
                            string strcolumn = "";
                            Global.GetANPart(ref strcolumn, ref startcell, str);
                        }
                    }
                    else
                        if (iscacu == 1)
                        {
                            // Variables are replaced with ClassKHCacu's RepalceVar, not the one
                            // PrcessSJCJ uses.
                            str = ClassKHCacu.RepalceVar(str, htVarMap);
                            //替换科目类
                            str = Global.ReplaceSQLProcedure(kjq, zrzx, Global.str_ys_zrzx, tempTabName, str);
                            // '#' lines in this section only set variables and are never added to
                            // the SQL body.
                            if (str.IndexOf("#") == 0)
                            {
                                if (str.IndexOf("=") != -1)
                                    htVarMap[str.Substring(0, str.IndexOf("="))] = str.Substring(str.IndexOf("=") + 1);
                                continue;
                            }
                            sql = sql + " " + str;
                            continue;

                        }
                        else
                            if (iscacu == 2)
                            {
                                // The procedure is dropped and created again for every display
                                // line, so each line first runs the current '@过程' body and then
                                // shows its own query.
                                string strq1 = " DROP PROCEDURE cxbb_query";
                                if (formProgress != null) formProgress.ShowText(strq1);
                                Global.ExecuteSQL(strq1);
                                strq1 = " create PROCEDURE cxbb_query as " + sql;
                                if (formProgress != null) formProgress.ShowText(strq1);
                                Global.ExecuteSQL(strq1);
                                strq1 = " exec cxbb_query ";
                                if (formProgress != null) formProgress.ShowText(strq1 + "....");
                                Global.ExecuteSQL(strq1);
                                if (formProgress != null) formProgress.ShowText("准备数据...");
                                //替换科目
                                str = ClassKHCacu.RepalceVar(str, htVarMap);
                                str = Global.ReplaceSQLProcedure(kjq, zrzx, Global.str_ys_zrzx, tempTabName, str);
                                // Screen updating is off only around ShowDataInOWC. That call
                                // receives dqcell by reference, so the next display line writes
                                // from wherever the previous one left it.
                                if (axSpreadsheet != null) axSpreadsheet.ScreenUpdating = false;
                                else g_WebSpreadsheet.ScreenUpdating = false;
                                Global.ShowDataInOWC(str, sheet, ref dqcell);
                                if (axSpreadsheet != null) axSpreadsheet.ScreenUpdating = true;
                                else g_WebSpreadsheet.ScreenUpdating = true;
                                continue;
                            }
                        else
                            if (iscacu == 3)
                            {
                                // The row part of dqcell becomes lastrow and the start row becomes
                                // startrow, both usable as variables. ProcessKHCX_gd_gs receives
                                // them as the bounds of '$' templates, along with an empty
                                // stbzrzx, so '/?K' becomes a bare '/K'.
                                string strcolumn = "";
                                string dqrow = "";
                                Global.GetANPart(ref strcolumn, ref dqrow, dqcell);
                                htVarMap["lastrow"] = dqrow;
                                htVarMap["startrow"] = startcell;
                                ProcessKHCX_gd_gs(htVarMap, Global.O2I(dqrow), Global.O2I(startcell), "", str, kjq, zrzx, axSpreadsheet, formProgress);
                                continue;
                            }
                }
                if (formProgress != null) formProgress.ShowText("处理结束");
                sr.Close();

            }
        }

        /// <summary>
        /// Normalizes one formula line and routes it. Comments, '/X' lines and pure Excel formulas
        /// are dropped. Five marker forms look up a text for the first '/X' code and write it to
        /// the cell left of '='. Other lines have their placeholders replaced and then go to row
        /// expansion, CalExcelMultiLineFormula or CalExcelSingleFormula.
        /// </summary>
        private static void ProcessKHCX_gd_gs(System.Collections.Hashtable htVar, int nlastRow, int nstartRow, string stbzrzx, string gs, string kjq, string zrzx, AxMicrosoft.Office.Interop.Owc11.AxSpreadsheet axSpreadsheet, FormProgressNew formProgress)
        {
            Global.ReplaceQJ(ref gs);
            gs = gs.Replace(" ", "");
            gs = gs.Trim();
            if (gs.IndexOf("!") == 0) return;
            else
                if (gs.IndexOf("!") != -1)
                    gs = gs.Substring(0, gs.IndexOf("!"));
            gs = gs.ToUpper();
            if (gs.IndexOf("/X") == 0) return;
            if (IsExcelFormulaOnly(gs)) return;
            //班组增减元
            if (gs.IndexOf("/TZZY") != -1)
            {
                // The trailing '/' lets GetFormulaPart end the last code; for the example below,
                // the first '/X' code taken is "023004".
                gs = gs + "/";
                System.Collections.ArrayList sa = new System.Collections.ArrayList();
                Global.GetFormulaPart(gs, "/X", "/", sa);
                if (sa.Count <= 0) return;
                string bm = sa[0].ToString();
                //班组增减元公式格式/TZZY/LZJJ20101001/X023004/TZKS4260/X003501=?科室的增减原因
                string zrzxCode = Global.GetCodeFromText(zrzx);
                //查找到班组的增减原因
                string sql = " select jcsy from tb" + Global.m_strZT + kjq.Substring(0, 6) + "_jxkh_tz where zrzx like '" + SqlText(zrzxCode) + " %' and khxm like '" + SqlText(bm) + "  %' and shry <>'' and shry is not null and len(jcsy)>0";
                // Lines without '=' are skipped; the looked-up text replaces everything after the
                // first '=' and becomes the cell's content.
                string[] s3 = gs.Split('=');
                if (s3.GetLength(0) <= 1) return;
                gs = s3[0] + "=" + Global.GetSingValue(sql);

                CalExcelSingleFormula(gs, kjq, formProgress, htVar, axSpreadsheet);
                return;
            }
            //考核考评班组
            if (gs.IndexOf("/IKHKS") != -1)
            {
                gs = gs + "/";
                System.Collections.ArrayList sa = new System.Collections.ArrayList();
                Global.GetFormulaPart(gs, "/X", "/", sa);
                if (sa.Count <= 0) return;
                string bm = sa[0].ToString();
                //查找到班组的考核考评班组对应的名称
                string sql = " select khks from tb" + Global.m_strZT + kjq.Substring(0, 6) + "_jxkhzb where bm= '" + SqlText(bm) + "'";
                string jxkh_ksrq = Global.GetSingValue(sql).Trim();
                sql = " select mc from tb" + Global.m_strZT + kjq.Substring(0, 6) + "_khdy where bm= '" + SqlText(jxkh_ksrq) + "'";
                jxkh_ksrq = Global.GetSingValue(sql).Trim();
                string[] s3 = gs.Split('=');
                if (s3.GetLength(0) <= 1) return;
                gs = s3[0] + "=" + jxkh_ksrq;
                CalExcelSingleFormula(gs, kjq, formProgress, htVar, axSpreadsheet);
                return;
            }

            //工资核算方案
            if (gs.IndexOf("/IJBFZ") != -1)
            {
                gs = gs + "/";
                System.Collections.ArrayList sa = new System.Collections.ArrayList();
                Global.GetFormulaPart(gs, "/X", "/", sa);
                if (sa.Count <= 0) return;
                string bm = sa[0].ToString();
                //查找到班组的工资方案
                string sql = " select cast(jbfz as varchar(50)) from tb" + Global.m_strZT + kjq.Substring(0, 6) + "_jxkhzb where bm= '" + SqlText(bm) + "'";
                string jbfz = Global.GetSingValue(sql).Trim();
                string[] s3 = gs.Split('=');
                if (s3.GetLength(0) <= 1) return;
                // The leading apostrophe keeps the looked-up value as text in the cell rather than
                // letting the sheet read it as a number.
                gs = s3[0] + "='" + jbfz;
                CalExcelSingleFormula(gs, kjq, formProgress, htVar, axSpreadsheet);
                return;
            }
            //查找到班组的工去批复文件
            if (gs.IndexOf("/IPFBZ") != -1)
            {
                gs = gs + "/";
                System.Collections.ArrayList sa = new System.Collections.ArrayList();
                Global.GetFormulaPart(gs, "/X", "/", sa);
                if (sa.Count <= 0) return;
                string bm = sa[0].ToString();
                //查找到班组的批复文件
                string sql = " select cast(PFBZ as varchar(3000)) from tb" + Global.m_strZT + kjq.Substring(0, 6) + "_jxkhzb where bm= '" + SqlText(bm) + "'";
                string pfbz = Global.GetSingValue(sql).Trim();
                string[] s3 = gs.Split('=');
                if (s3.GetLength(0) <= 1) return;
                gs = s3[0] + "=" + pfbz;
                CalExcelSingleFormula(gs, kjq, formProgress, htVar, axSpreadsheet);
                return;
            }
            //查找到班组的工资批复依据
            if (gs.IndexOf("/IBZYQ") != -1)
            {
                gs = gs + "/";
                System.Collections.ArrayList sa = new System.Collections.ArrayList();
                Global.GetFormulaPart(gs, "/X", "/", sa);
                if (sa.Count <= 0) return;
                string bm = sa[0].ToString();
                //查找到班组的批复依据
                string sql = " select cast(BZYQ as varchar(3000)) from tb" + Global.m_strZT + kjq.Substring(0, 6) + "_jxkhzb where bm= '" + SqlText(bm) + "'";
                string pfbz = Global.GetSingValue(sql).Trim();
                string[] s3 = gs.Split('=');
                if (s3.GetLength(0) <= 1) return;
                gs = s3[0] + "=" + pfbz;
                CalExcelSingleFormula(gs, kjq, formProgress, htVar, axSpreadsheet);
                return;
            }
            
            // A bare '?K' is replaced by zrzx as text. Brackets and '_' take the place of '(', ')'
            // and '/', so the separators CalExcelSingleFormula tests for do not turn the text into
            // a formula. The replacement is skipped when '/?K' is also present.
            if (gs.IndexOf("?K") != -1 && gs.IndexOf("/?K") == -1)
            {
                string kjm = zrzx;
                kjm = kjm.Replace("(", "[");
                kjm = kjm.Replace(")", "]");
                kjm = kjm.Replace("/", "_");
                gs = gs.Replace("?K", "'" + kjm);
            }
            // '?D' becomes kjq and '/?K' becomes '/K' plus stbzrzx. '/?G' is handled before '/G'
            // and so receives the zrzx code after '/K^'.
            gs = gs.Replace("?D", kjq);
            gs = gs.Replace("/?K", "/K" + stbzrzx);
            gs = gs.Replace("/?G", "/K^" + Global.GetCodeFromText(zrzx));
            gs = gs.Replace("/G", "/K^");
            // '$' marks a row template, evaluated once for each row from nstartRow+1 to nlastRow
            // inclusive; bounds 3 and 6 give rows 4, 5 and 6. If nlastRow is not above nstartRow,
            // nothing is written.
            if (gs.IndexOf("$") != -1)
            {
                for (int i = nstartRow + 1; i < nlastRow + 1; i++)
                {
                    string t = gs.Replace("$", i.ToString());
                    CalExcelSingleFormula(t, kjq, formProgress, htVar, axSpreadsheet);
                }
                return;
            }
            else if (gs.IndexOf("|") != -1 || gs.IndexOf("/LOOKUPKV") != -1 || gs.IndexOf("/Q") != -1)
                CalExcelMultiLineFormula(gs, kjq, formProgress, htVar, axSpreadsheet);
            else CalExcelSingleFormula(gs, kjq, formProgress, htVar, axSpreadsheet);
        }

        

        /// <summary>
        /// Fills the sheet below its defined cells from the 预算查询 script, sending every line through
        /// ProcessKHCX_gd_gs with the sub-units of zrzx as stbzrzx. The arguments are passed so
        /// that nlastRow gets the used-range row count and nstartRow the highest DYBH row. A '$'
        /// template therefore covers rows 6 to 20 when the highest defined row is 5 and the used
        /// range has 20 rows.
        /// </summary>
        public static void PrcessKHCX_gd(string strBH, string kjq, string zrzx, string gsfile, System.Collections.ArrayList m_arrayBGDYSX, AxMicrosoft.Office.Interop.Owc11.AxSpreadsheet axSpreadsheet, FormProgressNew formProgress)
        {
            g_strBH = strBH;
            g_strType = g_strType;
            g_formProgress = formProgress;
            GetTempTable();
            ChangeYSDate2Month();
            System.Collections.Hashtable htVarMap = new System.Collections.Hashtable();
            string type = "预算查询";
            string version = null;

            version = Global.GetSingValue(" Select Version from " + m_strTableName + " where Type ='" + type + "' and No = '" + SqlText(strBH) + "' and version <='" + m_strDateTimeCur + "' order by version desc");
            if (version == "")
                version = Global.GetSingValue(" Select Version from " + m_strTableName + " where Type ='" + type + "' and No = '" + SqlText(strBH) + "' and version >'" + m_strDateTimeCur + "' order by version asc");

            string newf = gsfile;

            if (Global.SaveFileFromDB("Select QSGS from " + m_strTableName + " where  No = '" + SqlText(strBH) + "' and type ='" + type + "' and version = '" + SqlText(version) + "'", newf))
            {
                int nstartrow = 0;
                int nendrow = 0;
                // nendrow is the largest number after '-' among positioned entries ("2-5" and
                // "3-12" give 12); a non-numeric part makes Convert.ToInt32 throw.
                foreach (BGDYSX d in m_arrayBGDYSX)
                {
                    int i = d.DYBH.IndexOf("-");
                    if (i == -1)
                        continue;
                    int ffirst = System.Convert.ToInt32(d.DYBH.Substring(0, i));
                    int fsecond = System.Convert.ToInt32(d.DYBH.Substring(i + 1));
                    nendrow = Math.Max(nendrow, fsecond);
                }
                Microsoft.Office.Interop.Owc11.Worksheet sheet;
                if (axSpreadsheet != null) sheet = axSpreadsheet.ActiveSheet;
                else sheet = g_WebSpreadsheet.ActiveSheet;
                // The used range's row count, not its last row number, is taken as the row bound.
                nstartrow = ((Microsoft.Office.Interop.Owc11.Range)((Microsoft.Office.Interop.Owc11.Range)sheet.UsedRange).Rows).Count;

                StreamReader sr = new StreamReader(newf);
                string str;
                // The sub-unit list comes from the khdy table of Global.m_strDate, while the
                // lookups in ProcessKHCX_gd_gs use the period taken from kjq.
                string szrzx = Global.GetSubZRZX(Global.GetCodeFromText(zrzx), "tb" + Global.m_strZT + Global.m_strDate + "_khdy");
                while ((str = sr.ReadLine()) != null)
                {
                if (formProgress != null) formProgress.ShowText(str);
                    ProcessKHCX_gd_gs(htVarMap, nstartrow, nendrow, szrzx, str, kjq, zrzx, axSpreadsheet, formProgress);

                }
                if (formProgress != null) formProgress.ShowText("处理结束");
                sr.Close();

            }
        }

        

        //处理新建数据公式中的/|公式 (项目性质)
        private static void CalExcelMultiLineFormula(string gs, string kjq, FormProgressNew formProgress, System.Collections.Hashtable htVar, AxMicrosoft.Office.Interop.Owc11.AxSpreadsheet axSpreadsheet)
        {
            // Expands one formula over several target cells, named by the part left of '='; all
            // targets are first blanked as text. With /LOOKUPKV they receive 'code  name' rows for
            // the units found. With a quoted cell spec, each target gets the formula with a code
            // read from the matching source cell. Otherwise every target gets the same right-hand
            // side.
            Microsoft.Office.Interop.Owc11.Worksheet sheet;
            if (axSpreadsheet != null) sheet = axSpreadsheet.ActiveSheet;
            else sheet = g_WebSpreadsheet.ActiveSheet;
            gs = RepalceVar(gs, htVar);

            // m_str_tbResult is replaced by a new table from CreateTB_xm, so from here on the
            // shared result name refers to this table.
            m_str_tbResult = CreateTB_xm();
            string query;
            string cellformulapart = gs.Substring(0, gs.IndexOf("="));
            // The right part keeps its '=', so each target cell's text can later be prefixed to it
            // directly.
            string calcsformulapart = gs.Substring(gs.IndexOf("="));
            //计算出所有的单元格
            System.Collections.ArrayList dycells = new System.Collections.ArrayList();
            if (!Global.GetExcelCell(cellformulapart, sheet, dycells, formProgress)) return;
            //现时都设置为文本格式
            sheet.get_Range((object)dycells[0], (object)dycells[dycells.Count - 1]).set_Value(Microsoft.Office.Interop.Owc11.XlRangeValueType.xlRangeValueDefault, (object)"' ");
            //展开取数
            if (gs.IndexOf("/LOOKUPKV") != -1)
            {
                calcsformulapart = "/X####" + calcsformulapart;//以#号替换班组编码，不可以以*号（在中文情况下要切换到英状态输入，汗）
                // CacuGS must return a table name containing "tb_"; any other result ends the
                // method and leaves the targets blank.
                calcsformulapart = CacuGS(calcsformulapart, m_str_tbResult, kjq, true, formProgress);
                if (calcsformulapart.IndexOf("tb_") < 0)
                    return;
                System.Collections.ArrayList values = new System.Collections.ArrayList(); ;
                query = " select distinct zrzx from " + calcsformulapart;
                // Values are 'code  name' texts ordered by zrzx, with mc left-joined from the
                // period's _khdy. The i-th value goes to the i-th target, targets beyond the
                // values are blanked, and values beyond the targets are dropped.
                query = " select zrzx+'  '+mc from (" + query + ") as a left outer join tb" + Global.m_strZT + kjq.Substring(0, 6) + "_khdy b on a.zrzx=b.bm order by zrzx";
                Global.FillArrayList1(values, query);
                //取出对应的值设置
                for (int i = 0; i < dycells.Count; i++)
                {
                    if (i >= values.Count)
                        sheet.get_Range((object)dycells[i], (object)dycells[i]).set_Value(Microsoft.Office.Interop.Owc11.XlRangeValueType.xlRangeValueDefault, (object)"' ");
                    else
                        sheet.get_Range((object)dycells[i], (object)dycells[i]).set_Value(Microsoft.Office.Interop.Owc11.XlRangeValueType.xlRangeValueDefault, (object)("'" + values[i]));
                }
            }
            else
            {
                System.Collections.ArrayList lines = new System.Collections.ArrayList();
                // Only the first double-quoted part is used; it names source cells that are read
                // in step with the targets.
                Global.GetFormulaPart(calcsformulapart, "\"", "\"", lines);
                if (lines.Count > 0)
                {

                    string itemformula = lines[0].ToString();
                    System.Collections.ArrayList values = new System.Collections.ArrayList(); ;
                    if (!Global.GetExcelCell(itemformula, sheet, values, formProgress)) return;
                    for (int i = 0; i < dycells.Count; i++)
                    {
                        if (i >= values.Count)
                        {
                            sheet.get_Range((object)dycells[i], (object)dycells[i]).set_Value(Microsoft.Office.Interop.Owc11.XlRangeValueType.xlRangeValueDefault, (object)"' ");
                            continue;
                        }
                        
                        Microsoft.Office.Interop.Owc11.Range rangesec = sheet.get_Range((object)values[i], (object)values[i]);
                        // An empty source leaves its target blank. A leading apostrophe and
                        // surrounding spaces are stripped, then the two-space separator of the
                        // 'code  name' layout is appended before GetCodeFromText takes the code
                        // part.
                        string llvalue = Global.o2s(rangesec.get_Value(Microsoft.Office.Interop.Owc11.XlRangeValueType.xlRangeValueDefault));
                        if (llvalue.Length == 0)
                            continue;
                        if (llvalue[0] == '\'')
                            llvalue = llvalue.Substring(1);
                        llvalue = llvalue.Trim();
                        if (llvalue.Length == 0)
                            continue;
                        llvalue = llvalue + "  ";
                        llvalue = Global.GetCodeFromText(llvalue);
                        llvalue = llvalue.Trim();
                        if (llvalue.Length == 0)
                            continue;
                        // For example, target "D4", right side "=/X\"B4:B9\"/..." and a matching
                        // source holding "'0101  Name" give "D4=/X0101/...".
                        string fcxformula = dycells[i] + calcsformulapart.Replace("\"" + itemformula + "\"", llvalue);
                        CalExcelSingleFormula(fcxformula, kjq, formProgress, htVar, axSpreadsheet);
                    }
                }
                else
                {
                    for (int i = 0; i < dycells.Count; i++)
                    {
                        string fcxformula = dycells[i] + calcsformulapart;
                        CalExcelSingleFormula(fcxformula, kjq, formProgress, htVar, axSpreadsheet);
                    }
                }
            }

        }

        /// <summary>
        /// Evaluates a 'CELL=expression' line. '#' lines are evaluated and stored as variables in
        /// htVar. Other lines containing '/' are first evaluated by CacuBL for the month in kjq,
        /// then written to the cell. Text with any of + - * ( ) / is set as a formula with '='
        /// added; other text is set as given, so "C5=100" sets 100 and "C5=A1+B1" sets =A1+B1.
        /// </summary>
        private static void CalExcelSingleFormula(string gs, string kjq, FormProgressNew formProgress, System.Collections.Hashtable htVar, AxMicrosoft.Office.Interop.Owc11.AxSpreadsheet axSpreadsheet)
        {
            gs = RepalceVar(gs, htVar);
            // A new temporary table is created for every call, including each row of a '$'
            // template, and it becomes m_str_tbResult.
            m_str_tbResult = CreateTB_xm();
            string fseps = "+-*()/";
            if (gs.IndexOf("#") == 0)
            {
                // htVar is the caller's map, so a variable stored here is visible to later lines
                // of the same script run.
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
                bool blfs = false;
                for (int i = 0; i < fseps.Length; i++)
                {
                    if (gs.IndexOf(fseps[i]) != -1)
                    {
                        blfs = true;
                        break;
                    }
                }
                // Nothing is written unless the line splits into exactly two parts on '='.
                string[] s3 = gs.Split('=');
                if (s3.GetLength(0) == 2)
                {
                    Microsoft.Office.Interop.Owc11.Worksheet sheet;
                    if (axSpreadsheet != null) sheet = axSpreadsheet.ActiveSheet;
                    else sheet = g_WebSpreadsheet.ActiveSheet;
                    if (!blfs)
                        sheet.get_Range((object)s3[0], (object)s3[0]).Formula = (object)s3[1];
                    else
                        sheet.get_Range((object)s3[0], (object)s3[0]).Formula = (object)"=" + s3[1];
                }
            }
        }

    }

}
