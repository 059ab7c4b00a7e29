/*
 * Loads a formula script, either from a given file or after saving a report row's formula column
 * to disk, expands placeholders and variables in each line, and runs it: procedure lines go to the
 * database as SQL, and display lines fill an OWC spreadsheet. The readers (GetVarDescriptArrays,
 * GetNVarDescriptArrays, GetFormulaArrays) pass each line through ReplaceFormula. ProcessFormula
 * then walks the expanded lines by segment and hands procedure lines to Exec_Formula, which
 * recurses for foreach blocks. GetTableData and GetTableData_gys drive the chain for one report:
 * they bind caller parameters by position, run the script into a new spreadsheet and can export it
 * as HTML. Global.m_strOperator, ClassConvertData.htArray and the ClassYYBB table names are shared
 * static state that these methods change.
 */
using System;
using System.Collections;
using System.IO;

namespace VELRETRO
{
    public class ClassFormulaVer2
    {
        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal built by
        /// concatenation, e.g. a'b becomes a''b; null passes through unchanged.
        /// </summary>
        private static string EscapeSql(string s)
        {
            return s == null ? s : s.Replace("'", "''");
        }

        /// <summary>
        /// Expands one script line. zt is not read; the account set inserted for /ZT comes from
        /// Global.m_strZT, and kjq is passed as both period arguments of GetGSDate_Replace.
        /// </summary>
        public static string ReplaceFormula(string gs, string kjq, string zt, string tbtemp, string zrzx, Hashtable htVar)
        {
            Global.ReplaceQJ(ref gs);
            // Upper-casing comes before the token replacements, so tokens match only in upper case
            // and the whole line, literals included, becomes upper case; text inserted afterwards
            // keeps its own case.
            gs = gs.ToUpper();
            gs = Global.ReplaceDataFomula(gs);
            gs = Global.GetGSDate_Replace(gs, kjq, kjq);
            if (gs.IndexOf("/HIS") != -1)
            {
                string strhisconn = Global.GetHISConnstr();
                // With a connection text of two characters or fewer, the /HIS token is left in the
                // line; otherwise its last character is dropped before insertion.
                if (strhisconn.Length > 2)
                {
                    gs = gs.Replace("/HIS", strhisconn.Substring(0, strhisconn.Length - 1));
                    // Inserting the connection prefix can leave a doubled owner segment; these two
                    // replacements collapse it to a single dbo.
                    gs = gs.Replace("dbo.DBO", "dbo");
                    gs = gs.Replace("dbo.dbo", "dbo");
                }
            }
            // An empty tbtemp, as the report-number overload passes, simply deletes the token.
            gs = gs.Replace("/TEMP", tbtemp);
            gs = gs.Replace("/ZT", Global.m_strZT);
            gs = gs.Replace("/?KC", Global.GetCodeFromText(zrzx));
            gs = gs.Replace("/?KN", Global.GetNameFromText(zrzx));
            // Variables are substituted last, so values taken from htVar are not searched for the
            // tokens above.
            gs = ClassKHCacu.RepalceVar(gs, htVar);
            return gs;
        }

        /// <summary>
        /// Returns the text after "VAR " of each declaration line, after expansion. The prefix test
        /// runs after ReplaceFormula's upper-casing, so a declaration written as "var " matches
        /// too.
        /// </summary>
        public static ArrayList GetVarDescriptArrays(string file, string kjq, string zt, string tbtemp, string zrzx, Hashtable htVar)
        {
            ArrayList saResult = new ArrayList();
            string strT = "VAR ";   //参数说明类型
            string strLine;
            StreamReader sr = new StreamReader(file);                    //读入公式文件
            while ((strLine = sr.ReadLine()) != null)
            {
                strLine = strLine.Trim();
                if (strLine.Length <= 0 || strLine[0] == '!')  //说明行
                    continue;
                strLine = ReplaceFormula(strLine, kjq, zt, tbtemp, zrzx, htVar);
                if (strLine.IndexOf(strT) == 0)
                    saResult.Add(strLine.Substring(strT.Length));
            }
            sr.Close();    //关闭
            return saResult;
        }
        /// <summary>
        /// First writes the report's formuladata from tb{zt}_bbsj to file and returns an empty list
        /// if that fails. It then keeps only the name part of each declaration, found with
        /// Global.GetNameFromText. Parameter order differs from the other overload: zt comes before
        /// kjq.
        /// </summary>
        public static ArrayList GetVarDescriptArrays(string rpno, string zt, string kjq, string file)
        {
            ArrayList saResult = new ArrayList();
            string strT = "VAR ";   //参数说明类型
            string strLine;
            if (!Global.SaveFileFromDB("Select formuladata from tb" + zt + "_bbsj where  reportNo = '" + EscapeSql(rpno) + "' ", file)) return saResult;

            // An empty table, so no variables are substituted while these declarations are read.
            Hashtable htVar = new Hashtable();
            StreamReader sr = new StreamReader(file);                    //读入公式文件
            while ((strLine = sr.ReadLine()) != null)
            {
                strLine = strLine.Trim();
                if (strLine.Length <= 0 || strLine[0] == '!')  //说明行
                    continue;
                strLine = ReplaceFormula(strLine, kjq, zt, "","", htVar);
                if (strLine.IndexOf(strT) == 0)
                {
                    string s = Global.GetNameFromText(strLine.Substring(strT.Length).Trim());
                    saResult.Add(s);
                }
            }
            sr.Close();    //关闭
            return saResult;
        }

        /// <summary>
        /// Works like the file overload of GetVarDescriptArrays with the prefix "NVAR "; such lines
        /// do not start with "VAR ", so the VAR readers skip them.
        /// </summary>
        public static ArrayList GetNVarDescriptArrays(string file, string kjq, string zt, string tbtemp, string zrzx, Hashtable htVar)
        {
            ArrayList saResult = new ArrayList();
            string strLine;
            string strT = "NVAR ";   //参数说明类型
            StreamReader sr = new StreamReader(file);                    //读入公式文件
            while ((strLine = sr.ReadLine()) != null)
            {
                strLine = strLine.Trim();
                if (strLine.Length <= 0 || strLine[0] == '!')  //说明行
                    continue;
                strLine = ReplaceFormula(strLine, kjq, zt, tbtemp, zrzx, htVar);
                if (strLine.IndexOf(strT) == 0)
                    saResult.Add(strLine.Substring(strT.Length));
            }
            sr.Close();    //关闭
            return saResult;
        }
        /// <summary>
        /// Each script is split on spaces and needs at least three words. The first word becomes
        /// the htVar key and the third, upper-cased and trimmed, selects the value in htvalue.
        /// Example: "#A X code" sets htVar["#A"] to htvalue["CODE"]; a missing entry stores null.
        /// </summary>
        public static void ReplaceNVar(ArrayList saVarScript, Hashtable htvalue, Hashtable htVar)
        {
            foreach (string s in saVarScript)
            {
                ArrayList sa = Global.SplitString(s, " ");
                string svar = "";
                string svalue = "";
                if (sa.Count < 3)
                    continue;
                svar = Global.o2s(sa[1]);
                svalue = Global.o2s(sa[2]).ToUpper().Trim();
                htVar[sa[0]] = htvalue[svalue];
            }
        }
        /// <summary>
        /// Builds the line list that ProcessFormula runs. Comment lines and lines starting with
        /// upper-case "VAR " are added raw and unexpanded. A line ending in " _" continues onto the
        /// next line: the marker is cut and a space added, so "SELECT A _" then "FROM T" becomes
        /// "SELECT A FROM T", expanded once as a whole. If the file ends on a continued line, the
        /// pending text is not added.
        /// </summary>
        public static ArrayList GetFormulaArrays(string file, string kjq, string zt, string tbtemp, string zrzx, Hashtable htVar)
        {
            ArrayList saResult = new ArrayList();
            string strLine;
            StreamReader sr = new StreamReader(file);                    //读入公式文件
            string strTemp = "";
            while ((strLine = sr.ReadLine()) != null)
            {
                strLine = strLine.Trim();
                if (strLine.Length <= 0)
                    continue;
                else if (strLine[0] == '!' || strLine.IndexOf("VAR ") == 0)
                {
                    saResult.Add(strLine);
                    continue;
                }
                // Requiring a length over 2 means the line has text before the " _" marker.
                if (strLine.Length > 2 && strLine.Substring(strLine.Length - 2) == " _")
                    strTemp += strLine.Substring(0, strLine.Length - 2)+" ";
                else
                {
                    strTemp += strLine;
                    strTemp = ReplaceFormula(strTemp, kjq, zt, tbtemp, zrzx, htVar);
                    saResult.Add(strTemp);
                    strTemp = "";
                }
            }
            sr.Close();    //关闭
            return saResult;
        }
        /// <summary>
        /// Runs the line list as a small state machine on iGSSegment: 0 anchor lines, 1 procedure
        /// lines collected, 2 one display line, 3 one calculation line, -1 any other line. The
        /// display and calculation states last for a single line and then drop back to -1.
        /// ClassConvertData.htArray is cleared at the start and end, so foreach value arrays do not
        /// carry over between runs.
        /// </summary>
        public static void ProcessFormula(ArrayList sasql, string kjq, string zt, string zrzx, Hashtable htVar, AxMicrosoft.Office.Interop.Owc11.AxSpreadsheet axSpreadsheet, Microsoft.Office.Interop.Owc11.SpreadsheetClass WebSpreadsheet, FormProgressNew formProgress)
        {
            string strTemp;
            string strTempTable = Global.GetTempTableName();
            // Default anchor when the script has no anchor segment.
            string strAnchor = "A2";  //工作表位置
            string strAnchorRow = "";
            int iGSSegment = -1;
            bool bIsLine = true;
            ClassConvertData.htArray.Clear();
            Microsoft.Office.Interop.Owc11.Worksheet activeSheet = null;
            // The sheet comes from whichever host is given, the ActiveX control first; with
            // neither, display lines are skipped but still run their procedure.
            if (axSpreadsheet != null)
                activeSheet = axSpreadsheet.ActiveSheet;
            else if (WebSpreadsheet != null)
                activeSheet = WebSpreadsheet.ActiveSheet;
            ArrayList ssqlhc = new ArrayList();
            foreach (string sData in sasql)
            {
                if (sData.IndexOf("VAR ") == 0)//参数行
                {
                    if (formProgress != null)
                        formProgress.ShowText(sData);
                    continue;
                }
                strTemp = sData;
                // Markers are found anywhere in the line with IndexOf; the marker line itself is
                // consumed.
                if (strTemp.IndexOf("@起始单元格") != -1)
                {
                    iGSSegment = 0;
                    strTemp = "";
                    continue;
                }
                else if (strTemp.IndexOf("@过程") != -1)
                {
                    iGSSegment = 1;
                    // A new procedure marker throws away lines collected for an earlier segment
                    // that were never displayed.
                    ssqlhc.Clear();
                    strTemp = "";
                    continue;
                }
                else if (strTemp.IndexOf("@数据显示") != -1)
                {
                    iGSSegment = 2;
                    strTemp = "";
                    continue;
                }
                else if (strTemp.IndexOf("@计算") != -1)
                {
                    iGSSegment = 3;
                    strTemp = "";
                    continue;
                }
                //自动显示参数
                if (strTemp.IndexOf("#") == 0)
                {
                    // A '#' line with a plain "=" and no '#' after it is stored in htVar before
                    // segment handling, e.g. "#N=5" sets htVar["#N"] to "5"; "#A=#B" and "#S+=1"
                    // are not stored here. The line is still processed by its segment afterwards.
                    if (strTemp.IndexOf("=") != -1 && strTemp.IndexOf("+=") == -1 && strTemp.Substring(strTemp.IndexOf("=") + 1).IndexOf("#") == -1)
                    {
                        htVar[strTemp.Substring(0, strTemp.IndexOf("=")).Trim()] = strTemp.Substring(strTemp.IndexOf("=") + 1);
                    }
                }
                if (iGSSegment == 0)//起始单元格
                {
                    // The first word becomes the anchor. The start row is set from the first
                    // anchor line only, so later anchor lines move the anchor without changing
                    // startrow.
                    ArrayList saData = Global.SplitString(strTemp, " ");
                    strAnchor = Global.o2s(saData[0]);
                    if (strAnchorRow == "")
                    {
                        string strOut1 = "";
                        Global.GetANPart(ref strOut1, ref strAnchorRow, strTemp);
                    }
                    if (saData.Count > 1)
                    {
                        // A second word of LINE keeps line mode and any other word turns it off; a
                        // line without a second word keeps the previous mode.
                        if (Global.o2s(saData[1]) == "LINE")
                            bIsLine = true;
                        else
                            bIsLine = false;
                    }
                }
                else if (iGSSegment == 1)
                {
                    ssqlhc.Add(strTemp);
                }
                else if (iGSSegment == 2)
                {
                    // The collected procedure runs only now, when the line after the display
                    // marker arrives, and is run again for each later display segment.
                    iGSSegment = -1;
                    Exec_Formula(ssqlhc, kjq, zt, "", "", htVar, formProgress);
                    if (formProgress != null)
                        formProgress.ShowText("准备数据...");
                    if (strTemp == "")
                        continue;
                    // A bare "#name" line is replaced by that variable's stored text, so a display
                    // query can be held in a variable.
                    if (strTemp[0] == '#' && strTemp.IndexOf("=") == -1)
                        strTemp = Global.o2s(htVar[strTemp]);
                    strTemp = ClassKHCacu.RepalceVar_always(strTemp, htVar);
                    strTemp = Global.ReplaceSQLProcedure(kjq, zrzx, Global.str_ys_zrzx, strTempTable, strTemp);
                    if (axSpreadsheet != null)
                        axSpreadsheet.ScreenUpdating = false;
                    else if (WebSpreadsheet != null)
                        WebSpreadsheet.ScreenUpdating = false;
                    // ShowDataInOWC takes the anchor by reference, so later display lines continue
                    // from the position it leaves and the calculation segment reads its row from
                    // there.
                    if(activeSheet != null)
                        Global.ShowDataInOWC(strTemp, activeSheet, ref strAnchor, bIsLine);
                    if (axSpreadsheet != null)
                        axSpreadsheet.ScreenUpdating = true;
                    else if (WebSpreadsheet != null)
                        WebSpreadsheet.ScreenUpdating = true;
                }
                else if (iGSSegment == 3)
                {
                    iGSSegment = -1;
                    string strOut1 = ""; string strOut2 = "";
                    // The second output for the current anchor becomes lastrow, while startrow
                    // keeps the value taken from the first anchor line.
                    Global.GetANPart(ref strOut1, ref strOut2, strAnchor);
                    htVar["lastrow"] = strOut2;
                    htVar["startrow"] = strAnchorRow;
                    ClassYYBB.ProcessKHCX_gd_gs(htVar, Global.O2I(strOut2), Global.O2I(strAnchorRow), "", strTemp, kjq, zrzx, "", axSpreadsheet, formProgress, WebSpreadsheet);
                }
                else
                {
                    // Any other line has variables substituted and goes to ProcessKHCX_gd_gs with
                    // row 1; only a return of 1 also sends it to CalExcelSingleFormula.
                    strTemp = ClassKHCacu.RepalceVar(strTemp, htVar);
                    if (1 == ClassYYBB.ProcessKHCX_gd_gs(htVar, 1, Global.O2I(strAnchorRow), "", strTemp, kjq, zrzx, "", axSpreadsheet, formProgress, WebSpreadsheet))
                    {
                        ClassYYBB.CalExcelSingleFormula(strTemp, kjq, formProgress, htVar, axSpreadsheet, WebSpreadsheet);
                    }
                }
            }
            ClassConvertData.htArray.Clear();
        }

        /// <summary>
        /// Runs procedure lines in order. A non-empty paramname is substituted into every line when
        /// copied and again per line. Each line then has variables replaced. It is handled as a Set
        /// command, a foreach block, a '!' message, a '#' assignment, or else run as SQL, with a
        /// bare "#name" first swapped for its stored text. The first failed SQL statement reports
        /// Global.m_strLastErr and stops this list; inside a foreach body only that pass stops and
        /// the next value still runs.
        /// </summary>
        public static void Exec_Formula(ArrayList sasql, string kjq, string strzt, string paramname, string paramvalue, Hashtable htVar, FormProgressNew formProgress)
        {
            string strTemp;
            ArrayList ssqlhc = new ArrayList();
            foreach (string s in sasql)
            {
                if (paramname != null && paramname != "")
                    strTemp = ClassConvertData.TranslateSql_ParamValue(s, paramname, paramvalue);
                else
                    strTemp = s;
                ssqlhc.Add(strTemp);
            }
            for (int i = 0; i < ssqlhc.Count; i++)
            {
                string sData = Global.o2s(ssqlhc[i]);
                strTemp = sData;
                if (paramname != null && paramname != "")
                    strTemp = ClassConvertData.TranslateSql_ParamValue(strTemp, paramname, paramvalue);
                strTemp = ClassKHCacu.RepalceVar(strTemp, htVar);
                // The profile setting is read again for each line, so the SQL trace follows the
                // checkbox while running.
                if (formProgress != null && Global.o2b(Global.GetProfileValue("数据采集", "SQL", true)))
                    formProgress.ShowText("处理指令："+sData+"-->"+strTemp);
                //公式 SET FOREACH对大小写不敏感
                strTemp = strTemp.Replace("SET", "Set");
                strTemp = strTemp.Replace("FOREACH", "foreach");
                //支持 字段更新(集)，迭代
                if (ClassConvertData.TranslateSql_Set(strTemp, formProgress, htVar))
                {
                    continue;
                }
                else
                {
                    string sName1 = null, sName2 = null;
                    if (ClassConvertData.TranslateSql_Foreach(strTemp, ref sName1, ref sName2))
                    {
                        // Collects the block body from the next line. The first line that trims to
                        // "{" is dropped, nested braces are kept, and collection stops at the
                        // matching "}". Because i is left on that brace, the outer loop resumes
                        // after it. Example: foreach, "{", a, "{", b, "}", "}", c gives the body
                        // a, "{", b, "}", and running continues at c.
                        i++;
                        ArrayList ssqlhc_child = new ArrayList();
                        int iParen = 0;
                        for (; i < ssqlhc.Count; i++)
                        {
                            if (Global.o2s(ssqlhc[i]).Trim() == "{")
                            {
                                iParen++;
                                if (iParen == 1)
                                    continue;
                            }
                            if (Global.o2s(ssqlhc[i]).Trim() == "}")
                            {
                                iParen--;
                                if (iParen == 0)
                                    break;
                            }
                            ssqlhc_child.Add(ssqlhc[i]);
                        }
                        // Values come from ClassConvertData.htArray under the second name. When
                        // there is no such array, the body is reported and skipped, its lines
                        // already consumed. Each value runs the body as a recursive call with the
                        // first name as parameter.
                        ArrayList saValueSource = (ArrayList)ClassConvertData.htArray[sName2];
                        if (saValueSource == null)
                        {
                            if (formProgress != null)
                                formProgress.ShowText(sName2 + "找不到对象名");
                            continue;
                        }
                        foreach(string sValue in saValueSource)
                        {
                            Exec_Formula(ssqlhc_child, kjq, strzt, sName1, sValue, htVar, formProgress);
                        }
                        continue;
                    }
                }
                // Blank lines are removed by GetFormulaArrays but can reappear after variable
                // substitution; such lines are skipped here.
                if (strTemp == "")
                    continue;
                if (strTemp[0] == '!')
                {
                    if (formProgress != null)
                        formProgress.ShowText(strTemp);
                    continue;
                }
                if (strTemp[0] == '#' && strTemp.IndexOf("=") != -1)
                {
                    // "+=" is rewritten as a plain assignment that repeats the name on the right:
                    // "#S+=X" becomes "#S=#SX" before substitution.
                    if (strTemp.IndexOf("+=") != -1)
                    {
                        string s1 = strTemp.Substring(0, strTemp.IndexOf("+="));
                        string s2 = "=" + s1 + strTemp.Substring(strTemp.IndexOf("+=") + 2);
                        strTemp = s1 + s2;
                    }

                    strTemp = ClassKHCacu.RepalceVar(strTemp, htVar);
                    // The name is the text before the first "=", trimmed; the value after it keeps
                    // its spacing.
                    string svar = strTemp.Substring(0, strTemp.IndexOf("=")).Trim();
                    string svalue = strTemp.Substring(strTemp.IndexOf("=") + 1);

                    htVar[svar] = svalue;
                    continue;
                }
                if (strTemp[0] == '#' && strTemp.IndexOf("=") == -1)
                    strTemp = Global.o2s(htVar[strTemp]);                //值字典
                // A bare name whose stored text is empty leaves nothing to run, so the line is
                // skipped.
                if (strTemp == "")
                    continue;
                strTemp = ClassKHCacu.RepalceVar_always(strTemp, htVar);
                if (!Global.ExecuteSQL_noerr(strTemp))
                {
                    if (formProgress != null)
                        formProgress.ShowText("★★★★错误：" + Global.m_strLastErr);
                    break;
                }
            }
        }

        /// <summary>
        /// Renders one report from tb{zt}_bbsj. It loads the layout HTML through a scratch aaa.htm
        /// in path, saves the formula text to path+kjq+strBH+".gs", binds parameters and runs the
        /// script into a new spreadsheet. It returns the exported HTML path when bOutAsFile is set,
        /// the .gs path otherwise, and "" when the formula cannot be saved. path must not be empty,
        /// since its last character is read.
        /// </summary>
        public static string GetTableData_gys(
            string strBH,
            string kjq,
            string zt,
            System.Collections.ArrayList htParaIn,
            string m_strType,
            string path,
            bool bcalcu, bool bOutAsFile)
        {
            Microsoft.Office.Interop.Owc11.SpreadsheetClass spreadsheet1 = new Microsoft.Office.Interop.Owc11.SpreadsheetClass();
            if (path[path.Length - 1] != '\\')
                path += "\\";
            ArrayList saTemp = new ArrayList();
            string sTempValue = Global.o2s(htParaIn[0]);
            // An empty Global.m_strDateD is set to kjq followed by "01" and stays set after
            // return.
            if (Global.m_strDateD == "") Global.m_strDateD = kjq + "01";
            if (sTempValue == "") sTempValue = kjq;
            string sTable = " tb" + zt + "_bbsj ";
            //获取表头
            string strOperator_orig = Global.m_strOperator;
            // The operator name is swapped for a temporary name so that temporary tables and the
            // export file get a name of their own; every return puts it back.
            Global.m_strOperator = Global.GetTempTableName() + "1";
            string path1 = path + "aaa.htm";
            // The old layout file is deleted so a failed load cannot pick up an earlier report's
            // layout.
            if (System.IO.File.Exists(path1))
                System.IO.File.Delete(path1);
            if (Global.SaveFileFromDB("Select formdata from " + sTable + " where  reportNo = '" + EscapeSql(strBH) + "' ", path1))
            {
                spreadsheet1.HTMLURL = path1;
            }
            //获取参数       

            string gsName = path + kjq + strBH + ".gs";
            // Every exit drops the temporary tables and then restores the operator name.
            if (!Global.SaveFileFromDB("Select formuladata from " + sTable + " where  reportNo = '" + EscapeSql(strBH) + "' ", gsName))
            {
                Global.DropTempTables();
                Global.m_strOperator = strOperator_orig;
                return "";
            }
            string strTempTable = Global.GetTempTableName() + "temp";
            Hashtable htVar = new Hashtable();
            // The script is read with Global.m_strDate and Global.m_strZT, not the kjq and zt
            // arguments.
            ArrayList saVar = GetVarDescriptArrays(gsName, Global.m_strDate, Global.m_strZT, strTempTable,"", htVar);
            // Binding is by position: the i-th declaration with at least three words gets
            // htParaIn[i] under its first word. A shorter declaration is skipped but still uses
            // its index, so with declarations of 3, 2 and 3 words, htParaIn[1] is ignored.
            for (int i = 0; i < saVar.Count; i++)
            {
                string script = Global.o2s(saVar[i]);
                ArrayList ssql = Global.SplitString(script, " ");
                if (ssql.Count < 3)
                    continue;
                htVar[ssql[0]] = Global.o2s(htParaIn[i]);
            }
            //获取脚本
            ArrayList sasql = GetFormulaArrays(gsName, Global.m_strDate, Global.m_strZT, strTempTable, "", htVar);


            ProcessFormula(sasql, Global.m_strDate, Global.m_strZT, "", htVar, null, spreadsheet1, null);

            if (bOutAsFile )
            {
                // Named from the temporary operator name, so each call gets its own export file.
                gsName = path + Global.m_strOperator + ".htm";
                spreadsheet1.Export(gsName, Microsoft.Office.Interop.Owc11.SheetExportActionEnum.ssExportActionNone, Microsoft.Office.Interop.Owc11.SheetExportFormat.ssExportHTML);
            }
            //=================================复原
            Global.DropTempTables();
            // Restored only after DropTempTables, which runs while the temporary operator name is
            // still set.
            Global.m_strOperator = strOperator_orig;

            return gsName;
        }


        /// <summary>
        /// Works like GetTableData_gys but takes layout and formula from tb{zt}{kjq}_Tables via
        /// ClassYYBB.LoadTable and the QSGS column. It also sets ClassYYBB's static table names,
        /// which stay set after return.
        /// </summary>
        public static string GetTableData(
            string strBH,
            string kjq,
            string zt,
            System.Collections.ArrayList htParaIn,
            string m_strType,
            string path,
            bool bcalcu, bool bOutAsFile)
        {
            Microsoft.Office.Interop.Owc11.SpreadsheetClass spreadsheet1 = new Microsoft.Office.Interop.Owc11.SpreadsheetClass();
            if (path[path.Length - 1] != '\\')
                path += "\\";
            ArrayList saTemp = new ArrayList();
            string sTempValue = Global.o2s(htParaIn[0]);
            if (Global.m_strDateD == "") Global.m_strDateD = kjq + "01";
            if (sTempValue == "") sTempValue = kjq;
            string sTable = " tb" + zt + kjq + "_Tables ";
            ClassYYBB.m_strTableName = sTable;
            ClassYYBB.m_strBGDYSX = " tb" + zt + kjq + "_BGDYSX ";
            ClassYYBB.m_strBGGL = " tb" + zt + kjq + "_BGGL ";
            //获取表头
            string strOperator_orig = Global.m_strOperator;
            Global.m_strOperator = Global.GetTempTableName() + "1";
            ClassYYBB.LoadTable(strBH, path, m_strType, spreadsheet1, saTemp);
            // Picks the highest version not above the first parameter (kjq when that is empty),
            // else the lowest one above it. The comparison is on text: with versions "1", "3",
            // "5", a value of "4" picks "3" and "0" picks "1". Finding neither returns "".
            string sVERSION = Global.GetSingValue(" Select Version from " + sTable + " where Type ='" + EscapeSql(m_strType) + "' and No = '" + EscapeSql(strBH) + "' and version <='" + EscapeSql(sTempValue) + "' order by version desc");
            if (sVERSION == "")
                sVERSION = Global.GetSingValue(" Select Version from " + sTable + " where Type ='" + EscapeSql(m_strType) + "' and No = '" + EscapeSql(strBH) + "' and version >'" + EscapeSql(sTempValue) + "' order by version asc");
            if (sVERSION == "")
            {
                Global.DropTempTables();
                Global.m_strOperator = strOperator_orig;
                return "";
            }
            //获取参数       

            string gsName = path + kjq + strBH + ".gs";
            if (!Global.SaveFileFromDB("Select QSGS from " + sTable + " where  No = '" + EscapeSql(strBH) + "' and type ='" + EscapeSql(m_strType) + "' and version = '" + EscapeSql(sVERSION) + "'", gsName))
            {
                Global.DropTempTables();
                Global.m_strOperator = strOperator_orig;
                return "";
            }
            string strTempTable = Global.GetTempTableName() + "temp";
            Hashtable htVar = new Hashtable();
            ArrayList saVar = GetVarDescriptArrays(gsName, Global.m_strDate, Global.m_strZT, strTempTable, "",htVar);
            for (int i = 0; i < saVar.Count; i++)
            {
                string script = Global.o2s(saVar[i]);
                ArrayList ssql = Global.SplitString(script, " ");
                if (ssql.Count < 3)
                    continue;
                htVar[ssql[0]] = Global.o2s(htParaIn[i]);
            }
            //获取脚本
            ArrayList sasql = GetFormulaArrays(gsName, Global.m_strDate, Global.m_strZT, strTempTable, "",htVar);


            ProcessFormula(sasql, Global.m_strDate, Global.m_strZT, "", htVar, null, spreadsheet1, null);

            if (bOutAsFile )
            {
                gsName = path + Global.m_strOperator + ".htm";
                spreadsheet1.Export(gsName, Microsoft.Office.Interop.Owc11.SheetExportActionEnum.ssExportActionNone, Microsoft.Office.Interop.Owc11.SheetExportFormat.ssExportHTML);
            }
            //=================================复原
            Global.DropTempTables();
            Global.m_strOperator = strOperator_orig;

            return gsName;
        }
    }
}
