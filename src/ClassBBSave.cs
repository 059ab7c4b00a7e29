/*
 * Writes the values of a filled OWC spreadsheet into per-period database tables, keyed either by
 * responsibility centre alone or by centre and person. A public overload stores the sheet, either
 * the ActiveX control or a SpreadsheetClass, in static fields and forwards to the core overload.
 * The core overload derives table names from Global.m_strZT and the first six characters of the
 * operating date, clears the shared row lists, runs CheckRY and/or CheckZRZX, and then calls
 * SaveDB_R or SaveDB_K. Both save methods locate columns and item columns from the BGDYSX
 * definitions, delete the report's earlier rows and insert one row per non-zero numeric cell. All
 * state is static, so each save uses whatever the last entry call set.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Data.SqlClient;
using System.Data.OleDb;
using DevExpress.XtraEditors;
using AxMicrosoft.Office.Interop.Owc11;
using Microsoft.Office.Interop.Owc11;//用于OWC操作
 

namespace VELRETRO
{
    public partial class ClassBBSave
    {
        public ClassBBSave()
        {
        }

        #region 保存收集结果
        /// <summary>
        /// Row lists shared with CheckZRZX and CheckRY; the save methods read entry i-1 for data
        /// row i, so their order must match the sheet's data rows.
        /// </summary>
        private static ArrayList m_listZRZX=new ArrayList();
        private static ArrayList m_listRY = new ArrayList();
        private static ArrayList m_listXM = new ArrayList();
        /// <summary>
        /// Only one of these two sheet fields is non-null after an entry overload; SaveDB_K and
        /// SaveDB_R test axSpreadsheet first and otherwise use axSpreadsheetclass.
        /// </summary>
        private static AxSpreadsheet axSpreadsheet = null;
        private static SpreadsheetClass axSpreadsheetclass = null;
        /// <summary>
        /// Table names padded with spaces on both sides so they can be concatenated straight into
        /// SQL text; set by the core overload according to m_strType.
        /// </summary>
        private static string m_stZRZX="";
        private static string m_stRYDY = "";
        private static string m_stXMBM = "";
        private static string m_strType = "";//收入/考核
        /// <summary>
        /// Entry for the ActiveX control: clears the SpreadsheetClass field so the save methods
        /// read this control.
        /// </summary>
        public static bool SaveSpreadToTable(string strDateCZ,string strNo,string strType,string m_strFPFS,string st,ArrayList m_arrayBGDYSX,AxSpreadsheet axSpreadsheet1)
        {//保存收集结果
         //strDateCZ操作日期
            axSpreadsheet = axSpreadsheet1;
            axSpreadsheetclass = null;
            return SaveSpreadToTable(strDateCZ,strNo,strType,m_strFPFS,st,m_arrayBGDYSX);
        }
         /// <summary>
         /// Entry for a SpreadsheetClass instance: clears the control field so the save methods
         /// read this object instead.
         /// </summary>
         public static bool SaveSpreadToTable(string strDateCZ,string strNo,string strType,string m_strFPFS,string st,ArrayList m_arrayBGDYSX,SpreadsheetClass axSpreadsheet1) 
         {//保存收集结果
             //strType收入/考核
         //strDateCZ操作日期
            axSpreadsheet = null;
            axSpreadsheetclass = axSpreadsheet1;
            return SaveSpreadToTable(strDateCZ,strNo,strType,m_strFPFS,st,m_arrayBGDYSX);
        }
        /// <summary>
        /// Core save: it does not set a sheet itself and uses the one left by the last entry
        /// overload. The return value is only the combined result of the checks; the save method's
        /// own result is not returned.
        /// </summary>
        public static bool SaveSpreadToTable(string strDateCZ,string strNo,string strType,string m_strFPFS,string st,ArrayList m_arrayBGDYSX)
        {//保存收集结果
            //strDateCZ操作日期
            m_strType = strType;
            // With no table given, the target is built as "tb" + Global.m_strZT + the first six
            // characters of strDateCZ + a suffix chosen by type and by whether m_strFPFS contains
            // "个人" (_r) or not (_k). For any other type, st stays empty. strDateCZ must have at
            // least six characters, or Substring throws.
            if (st == "")
            {
                if(m_strType=="考核")
                {
                    if (m_strFPFS.IndexOf("个人") == -1)
                        st = "tb" + Global.m_strZT + strDateCZ.Substring(0, 6) + "_khsj_k";
                    else
                        st = "tb" + Global.m_strZT + strDateCZ.Substring(0, 6) + "_khsj_r";
                }
                else if(m_strType=="收入")
                {
                     if (m_strFPFS.IndexOf("个人") == -1)
                        st = "tb" + Global.m_strZT + strDateCZ.Substring(0, 6) + "_hisdata_k";
                    else
                        st = "tb" + Global.m_strZT + strDateCZ.Substring(0, 6) + "_hisdata_r";
                }
            }

            // Lookup tables for the same period: 考核 uses the KHDY, KHRYDY and JXKHZB tables, 收入
            // the zrzx, RYDY and srxm tables; SaveDB_R reads them only for 收入.
            if (m_strType == "考核")
            {
                m_stZRZX = " tb" + Global.m_strZT + strDateCZ.Substring(0, 6) + "_KHDY ";
                m_stRYDY = " tb" + Global.m_strZT + strDateCZ.Substring(0, 6) + "_KHRYDY ";
                m_stXMBM = " tb" + Global.m_strZT + strDateCZ.Substring(0, 6) + "_JXKHZB ";
            }
            else if (m_strType == "收入")
            {
                m_stZRZX = " tb" + Global.m_strZT + strDateCZ.Substring(0, 6) + "_zrzx ";
                m_stRYDY = " tb" + Global.m_strZT + strDateCZ.Substring(0, 6) + "_RYDY ";
                m_stXMBM = " tb" + Global.m_strZT + strDateCZ.Substring(0, 6) + "_srxm ";
            }
            // Cleared before the checks run, so nothing from an earlier save is read as a row of
            // this sheet.
            m_listZRZX.Clear();
            m_listRY.Clear();
            m_listXM.Clear();

            bool bRes = true;
            // Because of &&, if CheckRY returns false, CheckZRZX is not called for a method
            // containing both "个人" and "科室".
            if (m_strFPFS.IndexOf("个人") != -1)
            {//个人
                bRes = bRes && CheckRY(m_arrayBGDYSX);
            }
            if (m_strFPFS.IndexOf("科室") != -1)
            {//科室
                bRes = bRes && CheckZRZX(m_arrayBGDYSX);
            }
            // The per-person path wins whenever m_strFPFS contains "个人", even if it also contains
            // "科室"; the save runs regardless of the check results.
            if (m_strFPFS.IndexOf("个人") != -1)
                SaveDB_R(strNo,strDateCZ,st,m_arrayBGDYSX);
            else
                SaveDB_K(strNo,strDateCZ,st,m_arrayBGDYSX);
            return bRes;
        }
        /// <summary>
        /// Doubles every single quote so a value can sit inside a quoted SQL literal, e.g. a'b
        /// becomes a''b; null is passed back unchanged.
        /// </summary>
        private static string EscapeSql(string strValue)
        {//SQL文本值中的单引号
            if (strValue == null) return strValue;
            return strValue.Replace("'", "''");
        }
        /// <summary>
        /// Saves per responsibility centre: finds the centre column and the item columns, deletes
        /// the report's old rows, then inserts each non-zero cell. Returns true whether or not
        /// anything was written, including when no centre column is found.
        /// </summary>
        private static bool SaveDB_K(string strNo,string strDateCZ,string strTable_hssj_k,ArrayList m_arrayBGDYSX)
        {
            bool bRes = true;
            bool isZrzx = false;
            long colZrzx = 0;
            int iRowNum = 0;
            strNo = EscapeSql(strNo);
            strDateCZ = EscapeSql(strDateCZ);
            if (axSpreadsheet != null)
                iRowNum = axSpreadsheet.ActiveSheet.UsedRange.Rows.Count;
            else
                iRowNum = axSpreadsheetclass.ActiveSheet.UsedRange.Rows.Count;             
            long m_iminRow = 0;
            long m_imaxCol = 0;
            ArrayList m_listXmHang = new ArrayList();
            ArrayList m_listXmBm = new ArrayList();
            // fspl is read from Global.str_t_bggl for this report number and type, and decides how
            // much old data the delete removes.
            string fspl = Global.GetSingValue(" select fspl from " + Global.str_t_bggl + " where NO ='" + strNo + "' and type='" + m_strType + "'");
            string strSql = " delete from " + strTable_hssj_k + " where bgly='" + strNo + "' and type='"+m_strType +"' and datetime='" + strDateCZ + "'";
            // If fspl contains "经常", all of the report's rows of this type are deleted, not just
            // those for this operating date.
            if (fspl.IndexOf("经常") != -1)
            {
                strSql = " delete from " + strTable_hssj_k + " where bgly='" + strNo + "' and type='" + m_strType + "'";
            }
            // DYBH has the form "col-row"; e.g. "3-5" gives col 3 and row 6, because of the +1.
            // m_imaxCol ends as the largest column and m_iminRow as the largest row+1 of all
            // definitions; entries without "-" are skipped.
            foreach (BGDYSX m_bgly in m_arrayBGDYSX)
            {
                int j = m_bgly.DYBH.IndexOf("-");
                if (j == -1) continue;
                int col = Convert.ToInt32(m_bgly.DYBH.ToString().Substring(0, j));
                if (m_imaxCol < col) m_imaxCol = col;
                int row = Convert.ToInt32(m_bgly.DYBH.ToString().Substring(j + 1)) + 1;//绝对值

                if (m_iminRow < row) m_iminRow = row;
                if (m_bgly.HLFX == "列")//列
                {

                    if (m_bgly.DYSX == "责任中心代码")
                    {
                        isZrzx = true;
                        colZrzx = col;
                    }
                }
                else
                {//项目行
                    // Definitions that are not columns and whose DYSX contains "项目" or "依据" become
                    // item columns; m_listXmHang and m_listXmBm stay index-aligned (column, item
                    // code).
                    if (m_bgly.DYSX.IndexOf("项目") != -1 || m_bgly.DYSX.IndexOf("依据") != -1)
                    {//项目
                        m_listXmHang.Add(Convert.ToString(col));
                        m_listXmBm.Add(m_bgly.BM);
                    }
                }
            }
            // Falls back to a "责任中心名称" column only when no "责任中心代码" column was found; if several
            // match, the last one wins.
            if (!isZrzx)
            {
                foreach (BGDYSX m_bgly in m_arrayBGDYSX)
                {
                    int j = m_bgly.DYBH.IndexOf("-");
                    if (j == -1) continue;
                    int col = Convert.ToInt32(m_bgly.DYBH.ToString().Substring(0, j));
                    int row = Convert.ToInt32(m_bgly.DYBH.ToString().Substring(j + 1)) + 1;//绝对值
                    if (m_bgly.HLFX == "列")//列
                    {

                        if (m_bgly.DYSX == "责任中心名称" && !isZrzx)
                        {
                            colZrzx = col;
                        }
                    }
                }
            }
            // Checked before the data range is taken, which needs the definitions' columns.
            if (colZrzx == 0)
            {
                System.Windows.Forms.MessageBox.Show("没有找到责任中心");
                return bRes;
            }
            // The report's earlier rows go only once the sheet can be saved in their place.
            Global.ExecuteSQL(strSql);
            // The data range runs from column 1 (row from m_iminRow - 1) to column m_imaxCol (row
            // from the sheet's used-row count), both computed by Global.CacuCellfromNum.
            Microsoft.Office.Interop.Owc11.Range rgdata;
            if (axSpreadsheet != null)
                rgdata = axSpreadsheet.get_Range(Global.CacuCellfromNum("A", 1, 1, m_iminRow - 1), Global.CacuCellfromNum("A", m_imaxCol, 0, iRowNum));
            else
                rgdata = axSpreadsheetclass.get_Range(Global.CacuCellfromNum("A", 1, 1, m_iminRow - 1), Global.CacuCellfromNum("A", m_imaxCol, 0, iRowNum));

            long rows = rgdata.Rows.Count; long cols = rgdata.Columns.Count;
            string strZrzx = "";
            string strXmcode = "";
            double dSum = 0.0;
            strSql = "";
            // Row i of the range pairs with m_listZRZX[i - 1]; rows past the list's end are
            // skipped, as are rows whose centre is empty or a single space.
            for (int i = 1; i <= rows; i++)
            {
                if (!(i-1 < m_listZRZX.Count)) continue;
                strZrzx = EscapeSql((string) m_listZRZX[i - 1]);
                if (strZrzx == "" || strZrzx == " ") continue;
                for (int j = 0; j < m_listXmHang.Count; j++)
                {
                    strXmcode = EscapeSql(Convert.ToString(m_listXmBm[j]));
                    string strCell = Global.CacuCellfromNum("A", Convert.ToInt32(m_listXmHang[j]), 0, i);
                    // Cells read relative to rgdata, so row i means the i-th row of the data
                    // range, not of the sheet.
                    string strTemp = Convert.ToString(rgdata.get_Range(strCell, strCell).get_Value(XlRangeValueType.xlRangeValueDefault));
                    if (strTemp == null || strTemp == "") continue;
                    try
                    {
                        dSum = Convert.ToDouble(strTemp);
                    }
                    catch
                    {
                        continue;
                    }
                    // Empty, non-numeric and near-zero (|value| < 0.00001) cells write nothing.
                    if (Math.Abs(dSum) < 0.00001) continue;
                    string strTable = strTable_hssj_k;
                    if (m_strType == "考核")
                    {//个人定义除项目代码,责任中心,考核时间,被考核人
                        strSql = " Insert into " + strTable + " values('" + strXmcode + "','" + m_strType + "','" + strZrzx + "','" + strDateCZ + "','" + strNo + "','" + dSum + "',0)";
                        // When ExecuteSQL returns -1 for the insert, the existing row with the
                        // same item, type, centre, date and report gets dSum added instead, so
                        // repeated keys accumulate. For 考核, sj is cast to float for the addition
                        // and back to varchar(50).
                        if (-1 == Global.ExecuteSQL(strSql))
                        {
                            strSql = " update " + strTable + " set sj=cast( cast(sj as float) +" + dSum + " as varchar(50)) where xmbm='" + strXmcode + "' and type='" + m_strType + "' and zrzx='" + strZrzx + "' and dateTime = '" + strDateCZ + "' and bgly='" + strNo + "'";
                            Global.ExecuteSQL(strSql);
                        }
                    }
                    else
                    {//个人定义除项目代码,责任中心,收入时间,发放人,发放人工号,被发放人,被发放人工号
                        // 收入 rows fill the person and issuer fields with empty strings, since this
                        // path has no person column.
                        strSql = " Insert into " + strTable + " values('" + strXmcode + "','" + m_strType + "','" + strZrzx + "','',''," +
                                            "'','','','" +
                                              strDateCZ + "','" + strNo + "','','" + dSum + "',0,'','')";
                        if (-1 == Global.ExecuteSQL(strSql))
                        {
                            strSql = " update " + strTable + " set sj=sj+" + dSum + " where xmbm='" + strXmcode + "' and type='" + m_strType + "' and zrzx='" + strZrzx + "' and dateTime = '" + strDateCZ + "' and bgly='" + strNo + "'";
                            Global.ExecuteSQL(strSql);
                        }
                    }
                }
            }
            return bRes;
        }
        /// <summary>
        /// Per-person save: like SaveDB_K but needs both a person column and a centre column, and
        /// writes person-level rows keyed additionally by rygh.
        /// </summary>
        private static bool SaveDB_R(string strNo,string strDateCZ,string strTable_hssj_r,ArrayList m_arrayBGDYSX)
        {
            bool bRes = true;
            bool isRY = false;
            bool isZrzx = false;
            long colRy = 0;
            long colZrzx = 0;
            int iRowNum = 0;
            strNo = EscapeSql(strNo);
            strDateCZ = EscapeSql(strDateCZ);
            if (axSpreadsheet != null)
                iRowNum = axSpreadsheet.ActiveSheet.UsedRange.Rows.Count;
            else
                iRowNum = axSpreadsheetclass.ActiveSheet.UsedRange.Rows.Count; 
            long m_iminRow = 0;
            long m_imaxCol = 0;
            ArrayList m_listXmHang = new ArrayList();
            ArrayList m_listXmBm = new ArrayList();
            string fspl=Global.GetSingValue(" select fspl from " + Global.str_t_bggl +" where NO ='" + strNo + "' and type='"+m_strType+"'");
            // This delete does not filter on type, unlike SaveDB_K's; with "经常" in fspl it removes
            // all of the report's rows.
            string strSql = " delete from " + strTable_hssj_r+ " where bgly='" + strNo + "' and dateTime = '" + strDateCZ + "'";
            if (fspl.IndexOf("经常") != -1)
            {
                strSql = " delete from " + strTable_hssj_r + " where bgly='" + strNo + "'";
            }
            foreach (BGDYSX m_bgly in m_arrayBGDYSX)
            {
                int j = m_bgly.DYBH.IndexOf("-");
                if (j == -1) continue;
                int col = Convert.ToInt32(m_bgly.DYBH.ToString().Substring(0, j));
                if (m_imaxCol < col) m_imaxCol = col;
                int row = Convert.ToInt32(m_bgly.DYBH.ToString().Substring(j + 1)) + 1;//绝对值

                if (m_iminRow < row) m_iminRow = row;
                // Code columns ("人员代码", "责任中心代码") are preferred and set the flags that block the
                // name fallbacks below.
                if (m_bgly.HLFX == "列")//列
                {
                    if (m_bgly.DYSX == "人员代码")
                    {
                        isRY = true;
                        colRy = col;
                    }
                    if (m_bgly.DYSX == "责任中心代码")
                    {
                        isZrzx = true;
                        colZrzx = col;
                    }

                }
                else
                {//项目行
                    if (m_bgly.DYSX.IndexOf("项目") != -1 || m_bgly.DYSX.IndexOf("依据") != -1)
                    {//项目
                        m_listXmHang.Add(Convert.ToString(col));
                        m_listXmBm.Add(m_bgly.BM);
                    }
                }
            }
            // Only fills whichever of the two is still missing, from "人员姓名" or "责任中心名称"; as
            // before, the last matching definition wins.
            if (!isRY || !isZrzx)
            {
                foreach (BGDYSX m_bgly in m_arrayBGDYSX)
                {
                    int j = m_bgly.DYBH.IndexOf("-");
                    if (j == -1) continue;
                    int col = Convert.ToInt32(m_bgly.DYBH.ToString().Substring(0, j));
                    int row = Convert.ToInt32(m_bgly.DYBH.ToString().Substring(j + 1)) + 1;//绝对值
                    if (m_bgly.HLFX == "列")//列
                    {
                        if (m_bgly.DYSX == "人员姓名" && !isRY)
                        {
                            colRy = col;
                        }
                        if (m_bgly.DYSX == "责任中心名称" && !isZrzx)
                        {
                            colZrzx = col;
                        }
                    }
                }
            }
            // Both columns are required; if either is missing, nothing is deleted or written and
            // bRes (still true) is returned.
            if (colRy == 0 || colZrzx==0)
            {
                System.Windows.Forms.MessageBox.Show("没有找到责任中心或者人员");
                return bRes;
            }
            Global.ExecuteSQL(strSql);
            Microsoft.Office.Interop.Owc11.Range rgdata;
            if (axSpreadsheet != null)
                rgdata = axSpreadsheet.get_Range(Global.CacuCellfromNum("A", 1, 1, m_iminRow-1), Global.CacuCellfromNum("A", m_imaxCol, 0, iRowNum));
            else
                rgdata = axSpreadsheetclass.get_Range(Global.CacuCellfromNum("A", 1, 1, m_iminRow-1), Global.CacuCellfromNum("A", m_imaxCol, 0, iRowNum));
 
            long rows = rgdata.Rows.Count; long cols = rgdata.Columns.Count;
            string strZrzx = "";
            string strRy="";
            string strXmcode="";
            double dSum = 0.0;
            string code_rydy="";
            string code_zrzx = "";
            string code_xmzb = "";
            strSql = "";
            // A row is used only when both m_listZRZX and m_listRY have an entry at i - 1; the two
            // lists are indexed in step.
            for (int i = 1; i <= rows; i++)
            {
                if (!(i-1<m_listZRZX.Count)) continue;
                if (!(i - 1 < m_listRY.Count)) continue;
                strZrzx = EscapeSql((string) m_listZRZX[i - 1]);
                strRy = EscapeSql((string) m_listRY[i - 1]);
                // For 收入, internal codes are looked up once per data row: the person's NBBM is
                // matched by GH and by the centre's MC, looked up from its BM, and the centre's
                // NBBM by BM. Each lookup is a separate query.
                if (m_strType != "考核")
                {
                    code_rydy = EscapeSql(Global.GetSingValue(" select NBBM from " + m_stRYDY + " where GH ='" + strRy + "' and zrzx='" + EscapeSql(Global.GetSingValue(" select MC from " + m_stZRZX + " where BM ='" + strZrzx + "'")) + "'"));
                    code_zrzx = EscapeSql(Global.GetSingValue(" select NBBM from " + m_stZRZX +" where BM ='" + strZrzx + "'"));
                }
                for (int j = 0; j < m_listXmHang.Count; j++)
                {
                    strXmcode = EscapeSql(Convert.ToString(m_listXmBm[j]));
                    if (m_strType != "考核")
                    {//个人定义除项目代码,责任中心,收入时间,发放人,发放人工号,被发放人,被发放人工号
                        // The item's internal code comes from m_stXMBM by DM; one query per item
                        // per row.
                        code_xmzb = EscapeSql(Global.GetSingValue(" select NBBM from " + m_stXMBM + " where DM ='"+strXmcode+"'"));
                    }
                    // Here the cell row is i + 1 within rgdata, while the list entry used is i -
                    // 1.
                    string strCell = Global.CacuCellfromNum("A", Convert.ToInt32(m_listXmHang[j]), 0, (i+1));
                    string strTemp = Convert.ToString(rgdata.get_Range(strCell, strCell).get_Value(XlRangeValueType.xlRangeValueDefault));
                    if (strTemp == null || strTemp == "") continue;
                    try
                    {
                        dSum = Convert.ToDouble(strTemp);
                    }
                    catch
                    {
                        continue;
                    }                    
                    if (Math.Abs(dSum) < 0.00001) continue;
                    string strTable = strTable_hssj_r;
                    if (m_strType == "考核")
                    {//个人定义除项目代码,责任中心,考核时间,被考核人
                        strSql = " Insert into " + strTable + " values('" + strXmcode + "' ,'" + m_strType + "','" + strZrzx + "','" + strRy + "','" +
                                        strDateCZ + "','" + strNo + "','" + dSum + "',0)";
                        if (-1 == Global.ExecuteSQL(strSql))
                        {
                            strSql = " update " + strTable + " set sj=cast( cast(sj as float) +" + dSum + " as varchar(50)) where xmbm='" + strXmcode + "' and type='" + m_strType + "' and zrzx='" + strZrzx + "' and rygh='" + strRy + "' and dateTime = '" + strDateCZ + "' and bgly='" + strNo + "'";
                            Global.ExecuteSQL(strSql);
                        }
                    }
                    else
                    {//个人定义除项目代码,责任中心,收入时间,发放人,发放人工号,被发放人,被发放人工号
                        // 收入 rows also record the current user's name and code from Global as the
                        // issuer.
                        strSql = " Insert into " + strTable + " values('" + strXmcode + "','" + code_xmzb + "','" + m_strType + "','" + strZrzx + "','" + code_zrzx + "','" + strRy + "','" + code_rydy + "'," +
                                  "'" + EscapeSql(Global.strUserName) + "','" + EscapeSql(Global.strUserCode) + "','" + strDateCZ + "','" + strNo + "','','" + dSum + "',0,'','')";
                        if (-1 == Global.ExecuteSQL(strSql))
                        {
                            strSql = " update " + strTable + " set sj=sj+" + dSum + " where xmbm='" + strXmcode + "' and type='" + m_strType + "' and zrzx='" + strZrzx + "' and rygh='" + strRy + "' and dateTime = '" + strDateCZ + "' and bgly='" + strNo + "'";
                            Global.ExecuteSQL(strSql);
                        }
                    }
                }
            }
            // Always true here; only the early return above reports a missing column, and it does
            // so through the message box.
            return bRes;
        }
        #endregion

    }
}
