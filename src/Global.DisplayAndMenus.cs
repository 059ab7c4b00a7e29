/*
 * Moves query results into OWC worksheets or into cell-keyed tables, and imports worksheet cells
 * back the same way. It also applies stored menu permissions to DevExpress bar menus, rebuilds the
 * parent codes of the medical-item code table, and clears or prunes a period's allocation tables.
 * The import methods take startcell by ref and move it below the rows they wrote, so calls can be
 * chained down a sheet. MenuSetting reads one permission path per row and hands the rest of the
 * path to the recursive ChangeMenuEnabled. CreateDB and CreatZT assign the shared formProgress
 * field before starting the worker thread that reports to it and disposes it, so that order must
 * stay.
 */
using System;
using System.Data.OleDb;
using System.Collections;
using System.IO;
using System.Data;
using System.Windows.Forms;
using System.Threading;
using Microsoft.Office.Interop.Owc11;
using DevExpress.XtraBars;
using System.Management;

namespace VELRETRO
{
    public partial class Global
    {
        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string SqlLiteral(string value)
        {
            // Doubling each quote keeps the value inside a single-quoted SQL literal, so "it's"
            // becomes "it''s"; null becomes the empty string.
            return value == null ? "" : value.Replace("'", "''");
        }

        #region 数据导入
        /// <summary>
        /// Buffers every row first because the value array can only be sized once the row count is
        /// known, then writes it to the sheet in a single range assignment; when line is true the
        /// block also gets continuous borders.
        /// </summary>
        public static void ShowDataInOWC(string sql, Worksheet wk, ref string startcell, bool line)
        {
            string strColNO = "", strRowNo = "";
            // strColNO and strRowNo come from startcell and anchor both range corners and the new
            // start cell below.
            GetANPart(ref  strColNO, ref strRowNo, startcell);
            string strValue;
            // Holds one ArrayList per row, in reader order.
            ArrayList m_arrL = new ArrayList();
            int RowNum = 0;
            OleDbConnection myConnection = null;
            OleDbDataReader dr = null;
            GetReaders(sql, ref myConnection, ref dr);
            int iColumn = 0;
            try
            {
                while (dr.Read())
                {
                    ArrayList row_list = new ArrayList();
                    // Set on every row; the last value gives the array width.
                    iColumn = dr.FieldCount;
                    for (int i = 0; i < dr.FieldCount; i++)
                    {
                        string sType = dr.GetFieldType(i).ToString();

                        string txt = GetRecorderString(dr, i);
                        // Zero is written as a blank cell.
                        if (txt == "0") txt = "";
                        // A leading apostrophe is the spreadsheet convention for storing a value
                        // as text, so a string such as "007" is not turned into the number 7.
                        if (sType == "System.String") txt = "'" + (txt);
                        row_list.Add(txt);

                    }
                    m_arrL.Add(row_list);
                    RowNum++;
                }
            }
            catch
            {
                // A failed read writes nothing and leaves the start cell where it was.
                if (dr != null) dr.Close();
                myConnection.Close();
                return;
            }
            if (dr != null) dr.Close();
            myConnection.Close();
            if (m_arrL.Count > 0)
            {
                // Rows by columns, filled from the buffered lists in the same order.
                object[,] o = new object[m_arrL.Count, iColumn];
                for (int i = 0; i < m_arrL.Count; i++)
                {
                    ArrayList l2 = (ArrayList)m_arrL[i];
                    for (int j = 0; j < l2.Count; j++)
                    {
                        o[i, j] = l2[j];
                    }
                }
                object sty, sby;
                // sty is the anchor at column 1 with no row offset; sby is iColumn columns wide
                // and Count-1 rows down, so 3 rows of 4 fields fill a 4-by-3 block.
                sty = CacuCellfromNum(strColNO, 1, O2I(strRowNo), 0);
                sby = CacuCellfromNum(strColNO, iColumn, O2I(strRowNo), m_arrL.Count - 1);
                wk.get_Range(sty, sby).set_Value(Microsoft.Office.Interop.Owc11.XlRangeValueType.xlRangeValueDefault, o);

                if (line)
                {
                    // The whole range gets a border line first; the left, top and inner horizontal
                    // edges are then set explicitly.
                    wk.get_Range(sty, sby).Borders.LineStyle = XlLineStyle.xlContinuous;
                    wk.get_Range(sty, sby).Borders[XlBordersIndex.xlEdgeLeft].LineStyle = XlLineStyle.xlContinuous;
                    wk.get_Range(sty, sby).Borders[XlBordersIndex.xlEdgeTop].LineStyle = XlLineStyle.xlContinuous;
                    wk.get_Range(sty, sby).Borders[XlBordersIndex.xlInsideHorizontal].LineStyle = XlLineStyle.xlContinuous;
                }
                // Auto-fit runs over every used row of the sheet, not only the rows just written.
                wk.UsedRange.EntireRow.AutoFit();
            }
            // Offsetting by RowNum puts the next start just below the block; with no rows the
            // start row is unchanged.
            startcell = CacuCellfromNum(strColNO, 1, O2I(strRowNo), RowNum);
        }
        /// <summary>
        /// 从sql语句得到的数据导入表中
        /// </summary>
        public static void ShowDataInTable(string sql, string datetable, ref string startcell)
        {
            // Stores each non-zero field as a (col,row,data) row of datetable, keyed by the cell
            // it would occupy, instead of writing to a sheet.
            string strColNO = "", strRowNo = "";
            GetANPart(ref  strColNO, ref strRowNo, startcell);
            string cell;
            int RowNum = 0;
            string colno = "";
            string rowno = "";
            string txt;
            OleDbConnection myConnection = null;
            OleDbDataReader dr = null;
            GetReaders(sql, ref myConnection, ref dr);
            try
            {
                while (dr.Read())
                {
                    for (int i = 0; i < dr.FieldCount; i++)
                    {
                        // The cell for field i is computed and then split again, because the table
                        // keys on separate column and row strings.
                        cell = CacuCellfromNum(strColNO, i + 1, O2I(strRowNo), RowNum);
                        GetANPart(ref colno, ref rowno, cell);
                        txt = GetRecorderString(dr, i);
                        // A zero field is skipped entirely, so any row already stored for that
                        // cell is left as it was.
                        if (txt == "0")
                        {
                            continue;
                        }
                        // Delete and insert go in one batch, keeping at most one row per cell.
                        sql = "delete from " + datetable + " where col='" + colno + "' and row='" + rowno + "' insert into " + datetable + " (col,row,data) values('" + colno + "','" + rowno + "','" + SqlLiteral(txt) + "')";
                        ExecuteSQL(sql);
                    }
                    RowNum++;
                }
            }
            catch
            { }
            // An exception ends the loop early; startcell is still moved down by the rows
            // completed so far.
            if (dr != null) dr.Close();
            myConnection.Close();
            startcell = CacuCellfromNum(strColNO, 1, O2I(strRowNo), RowNum);
        }
        /// <summary>
        /// 数据快速插入OWC中，tb是timeare中的表
        /// </summary>
        public static void ShowDataInOWC_fast(string sql, Worksheet wk, ref string startcell, string tb)
        {
            // Sizes the value array from tb rather than from the query: the row count from
            // count(*) and the column count from one row of tb, so sql should return no more rows
            // or fields than tb holds.
            string strColNO = "", strRowNo = "";
            GetANPart(ref  strColNO, ref strRowNo, startcell);
            string strValue;
            string strsql;
            int rowCounter = 0;

            strsql = " select count(*) from " + tb;
            rowCounter = GetSingValueInt(strsql);

            // An empty tb writes nothing and leaves startcell unchanged.
            if (rowCounter <= 0) return;
            strsql = " select top 1 * from " + tb;
            ArrayList tb2 = new ArrayList();
            // The column count is taken as the number of values GetMultiValue puts in tb2 for the
            // single-row select.
            GetMultiValue(strsql, tb2);
            int columnCounter = tb2.Count;

            object[,] xiaoji = new object[rowCounter, columnCounter];
            // Reused as the write cursor and then as the count of rows actually read.
            rowCounter = 0;
            OleDbConnection myConnection = null;
            OleDbDataReader dr = null;
            GetReaders(sql, ref myConnection, ref dr);
            try
            {
                while (dr.Read())
                {
                    for (int i = 0; i < dr.FieldCount; i++)
                    {
                        string sType = dr.GetFieldType(i).ToString();

                        string txt = GetRecorderString(dr, i);
                        // Unlike ShowDataInOWC, zeros are kept and not blanked.
                        if (sType == "System.String") txt = "'" + (txt);
                        xiaoji[rowCounter, i] = txt;
                    }
                    rowCounter = rowCounter + 1;
                }
            }
            catch
            { }
            if (dr != null) dr.Close();
            myConnection.Close();
            // The far corner is counted from column A with a row base of 0, so with a start row of
            // 5 and 10 rows read the row offset is 14, the tenth row counted from 5.
            string lastcol = CacuCellfromNum("A", columnCounter, 0, rowCounter + O2I(strRowNo) - 1);
            Microsoft.Office.Interop.Owc11.Range sr = wk.get_Range(startcell, lastcol);
            // Row height and the two-decimal format apply to the whole block, text cells included.
            sr.RowHeight = 20;

            sr.set_Value(XlRangeValueType.xlRangeValueDefault, xiaoji);
            sr.NumberFormat = "0.00";
            startcell = CacuCellfromNum(strColNO, 1, O2I(strRowNo), rowCounter);
        }
        #endregion

        #region 菜单权限
        public static void MakeMenuUnabled(string menuName, BarManager barManager1)
        {
            // Hides the item instead of disabling it.
            SetMenuVisible(menuName, false, barManager1);
        }
        public static void SetMenuVisible(string menuName, bool val, BarManager barManager1)
        {
            // Only the first BarButtonItem with that name changes; sub-menus and other item types
            // are never matched, and no match changes nothing.
            for (int i = 0; i < barManager1.Items.Count; i++)
            {
                if ((barManager1.Items[i] is BarButtonItem) && (barManager1.Items[i].Name == menuName))
                {
                    if (val)
                        barManager1.Items[i].Visibility = BarItemVisibility.Always;
                    else
                        barManager1.Items[i].Visibility = BarItemVisibility.Never;
                    break;
                }
            }
        }

        public static void ChangeMenuEnabled(BarSubItem parentItem, string[] stringArray, int pointer)
        {
            // Walks one menu level, enabling the item whose caption matches stringArray[pointer]
            // and descending into it for the next path segment.
            for (int i = 0; i < parentItem.LinksPersistInfo.Count; i++)
            {
                string parentItem1 = null;
                // Text from the last '(' on is dropped before comparing, so a caption "Report(R)"
                // matches the segment "Report".
                if (parentItem.LinksPersistInfo[i].Item.Caption.LastIndexOf('(') < 0)
                {
                    parentItem1 = parentItem.LinksPersistInfo[i].Item.Caption;
                }
                else
                {
                    parentItem1 = parentItem.LinksPersistInfo[i].Item.Caption.Substring(0, @parentItem.LinksPersistInfo[i].Item.Caption.LastIndexOf('('));
                }

                if (parentItem1 == stringArray[pointer])
                {
                    parentItem.LinksPersistInfo[i].Item.Enabled = true;
                    // The loop stops only on a matching sub-menu; a matching plain item is enabled
                    // and the search continues, so later items with the same caption are enabled
                    // too.
                    if (parentItem.LinksPersistInfo[i].Item is BarSubItem)
                    {
                        BarSubItem tm = (BarSubItem)parentItem.LinksPersistInfo[i].Item;
                        if (tm.ItemLinks.Count != 0)
                        {
                            // pointer is advanced before the bounds check: for the path
                            // "File|Open|Recent" it goes 1, 2, and at 3 the recursion stops.
                            if ((pointer = pointer + 1) <= stringArray.Length - 1) ChangeMenuEnabled(tm, stringArray, pointer);
                        }
                        break;
                    }
                }
            }
        }

        public static void MenuSetting(string m_strProgType, DevExpress.XtraBars.BarManager barManager1, string loginGH)
        {
            // Permission rows are filtered by the shared account m_strZT, by QX starting with
            // m_strProgType followed by "|", and by the login code.
            OleDbConnection myConnection = ConnectDB();
            OleDbCommand myCommand = null;
            OleDbDataAdapter myDataAdapter = null;
            try
            {
                string sqlSelect = "SELECT GH, QX From tbQX_zt  where zt='" + SqlLiteral(m_strZT) + "' and qx like '" + SqlLiteral(m_strProgType) + "|%' and gh='" + SqlLiteral(loginGH) + "'";
                myCommand = myConnection.CreateCommand();
                myCommand.CommandText = sqlSelect;
                myDataAdapter = new OleDbDataAdapter();
                myDataAdapter.SelectCommand = myCommand;
                DataSet myDataSet = new DataSet();
                myDataAdapter.Fill(myDataSet, "tbQX");
                #region 菜单菜单
                DataTable dataTable = myDataSet.Tables["tbQX"];
                DataRow dtrow;

                for (int count = 0; count < (dataTable).Rows.Count; count++)
                {
                    dtrow = dataTable.Rows[count];
                    // Rechecks the code with an exact, case-sensitive comparison on the C# side.
                    if (((string)dtrow["GH"]) == loginGH)
                    {
                        string[] strArray = null;
                        string strQX = dtrow["QX"].ToString();

                        // Everything up to the first "|" is dropped, so "P|File|Open" gives the
                        // path ["File","Open"].
                        strQX = strQX.Substring(strQX.IndexOf("|") + 1);
                        strArray = strQX.Split('|');
                        for (int i = 0; i < barManager1.Bars.Count; i++)
                        {
                            // Only the first bar named "menuBar" is searched.
                            if (barManager1.Bars[i].BarName == "menuBar")
                            {
                                DevExpress.XtraBars.Bar b = barManager1.Bars[i];
                                for (int j = 0; j < (b).LinksPersistInfo.Count; j++)
                                {
                                    string m2 = null;
                                    if (b.LinksPersistInfo[j].Item.Caption.LastIndexOf('(') < 0)
                                    {
                                        m2 = b.LinksPersistInfo[j].Item.Caption;
                                    }
                                    else
                                    {
                                        m2 = b.LinksPersistInfo[j].Item.Caption.Substring(0, b.LinksPersistInfo[j].Item.Caption.LastIndexOf('('));
                                    }

                                    if (m2 == strArray[0])
                                    {
                                        try
                                        {
                                            int qxpointer = 0;
                                            // The cast throws when the top-level item is not a
                                            // BarSubItem; the catch then enables that item
                                            // directly.
                                            DevExpress.XtraBars.BarSubItem bbSubItem = (DevExpress.XtraBars.BarSubItem)b.LinksPersistInfo[j].Item;
                                            if (bbSubItem.LinksPersistInfo.Count != 0)
                                            {

                                                // On this path only matching descendants are enabled
                                                // through ChangeMenuEnabled, starting from path
                                                // segment 1; the top-level item's Enabled is set
                                                // only in the catch.
                                                if ((qxpointer = qxpointer + 1) <= strArray.Length - 1) ChangeMenuEnabled(bbSubItem, strArray, qxpointer);
                                            }
                                        }
                                        catch
                                        {
                                            b.LinksPersistInfo[j].Item.Enabled = true;
                                        }
                                        break;
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
                #endregion
            }
            finally
            {
                // Adapter, command and connection are released even when the query or fill throws.
                if (null != myDataAdapter) myDataAdapter.Dispose();
                if (null != myCommand) myCommand.Dispose();
                myConnection.Close();
            }
        }

        #endregion

        #region  编码维护
        public static void RefreshYLXMBM()
        {
            // Copies code and name pairs from the HIS item table when a HIS connection string is
            // configured, then derives each code's parent code sjbm from the configured level
            // lengths.
            string strSql;
            #region 获取HIS医疗项目编码
            string pubcon = GetHISConnstr();
            if (pubcon != "")
            {
                // pubcon is placed directly before the table name.
                strSql = "select ProviceItemCode,name from  " + pubcon + "his_srxm where   flag='1' ";
                OleDbConnection myConnection = null;
                OleDbDataReader dr = null;
                GetReaders(strSql, ref myConnection, ref dr);
                try
                {
                    while (dr.Read())
                    {
                        string bm = SqlLiteral(GetRecorderString(dr, 0));
                        string mc = SqlLiteral(GetRecorderString(dr, 1));
                        strSql = " select count(*) from tbylxmbmdy where bm='" + bm + "'";
                        // Count first, then update or insert, so each code is kept as a single
                        // row.
                        if (GetSingValueInt(strSql) > 0) strSql = "update tbylxmbmdy set mc='" + mc + "' where bm='" + bm + "'"; else strSql = " insert into tbylxmbmdy (bm,mc) values('" + bm + "','" + mc + "')";
                        ExecuteSQL(strSql);
                    }
                }
                catch { }
                if (dr != null) dr.Close();
                myConnection.Close();
            }
            #endregion
            strSql = " select sj from " + str_t_rwxx + " where mc='医疗服务项目编码级数'";
            // Zero or fewer levels stops here, after the HIS copy and before any parent code is
            // touched.
            int iEncodeLevels = O2I(GetSingValue(strSql));
            if (iEncodeLevels <= 0) return;
            int iLocation = 0;
            int iOldLevelCodeLength = 0;
            // With lengths 2, 2 and 3, level 2 sets sjbm=left(bm,2) for codes longer than 2 and
            // level 3 sets left(bm,4) for codes longer than 4, so a 7-character code ends up with
            // its first 4 characters.
            for (int iLevel = 1; iLevel <= iEncodeLevels; iLevel++)
            {
                strSql = " select sj from " + str_t_rwxx + " where mc='医疗服务项目第" + iLevel.ToString() + "级编码长度'";
                int iCodeLength = O2I(GetSingValue(strSql));
                if (iLevel == 1)
                {
                    // The first level only sets the offset; its length is kept for the final
                    // default-parent step.
                    iOldLevelCodeLength = iCodeLength;
                    iLocation += iCodeLength;
                    continue;
                }
                strSql = " update tbylxmbmdy set sjbm=left(bm," + iLocation.ToString() + ") where len(bm)>" + iLocation.ToString();
                ExecuteSQL(strSql);
                iLocation += iCodeLength;
            }
            // Each pass drops one character from every parent code that is not itself a code, so
            // "0102" becomes "010" when only "010" exists; 15 passes bound how far this can
            // shorten a code.
            for (int i = 0; i < 15; i++)
            {
                strSql = " update tbylxmbmdy set sjbm =left(sjbm,len(sjbm)-1) where sjbm is not null and sjbm <>'' and sjbm not in ( select bm from tbylxmbmdy)";
                ExecuteSQL(strSql);
            }

            // Makes sure the catch-all code '0' ('其他') exists before anything is pointed at it.
            strSql = " select count(*) from tbylxmbmdy where bm='0'";
            if (!(GetSingValueInt(strSql) > 0))
            {
                strSql = " insert into tbylxmbmdy (bm,mc) values('0','其他')";
                ExecuteSQL(strSql);
            }
            // Codes longer than the first level that still have no parent are attached to '0';
            // first-level codes keep an empty parent.
            strSql = " update tbylxmbmdy set sjbm ='0' where (sjbm is null or sjbm ='' ) and len(bm)>" + iOldLevelCodeLength.ToString();
            ExecuteSQL(strSql);
        }
        #endregion

        #region 彩信显示
        public static System.Drawing.Color ColorFromExecel(int rgb)
        {
            // The int is read in Excel's 0x00BBGGRR layout, but FromArgb(int) treats it as ARGB,
            // so R and B come out swapped; they are swapped back with full alpha, turning Excel
            // red 255 into Color red.
            System.Drawing.Color c, c2;
            c = System.Drawing.Color.FromArgb(rgb);
            c2 = System.Drawing.Color.FromArgb(255, c.B, c.G, c.R);
            return c2;
        }
        public static System.Drawing.Image resizeImage(System.Drawing.Image imgToResize, System.Drawing.Size size)
        {
            // Both axes scale by the width ratio, which keeps the aspect ratio: 400x300 fitted to
            // width 200 gives 200x150 whatever size.Height is.
            int sourceWidth = imgToResize.Width;
            int sourceHeight = imgToResize.Height;
            float nPercent = 0;
            float nPercentW = 0;
            float nPercentH = 0;
            nPercentW = ((float)size.Width / (float)sourceWidth);
            nPercentH = ((float)size.Height / (float)sourceHeight);
            nPercent = nPercentW;
            int destWidth = (int)(sourceWidth * nPercent);
            int destHeight = (int)(sourceHeight * nPercent);
            // The returned bitmap is new and belongs to the caller; the source image is not
            // changed.
            System.Drawing.Bitmap b = new System.Drawing.Bitmap(destWidth, destHeight);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage((System.Drawing.Image)b);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            g.DrawImage(imgToResize, 0, 0, destWidth, destHeight);
            // The drawing surface is released before the bitmap is handed back.
            g.Dispose();

            return (System.Drawing.Image)b;
        }
        #endregion

        #region 分配

        /// <summary>
        /// 把owc文件中数据导入到数据库中
        /// </summary>
        /// <param name="wk">Owc文件中sheet</param>
        /// <param name="dataTable">对应展分配中的timearea</param>
        /// <param name="m_arrayNoDataCell">无效的单元格</param>
        public static void PutOwcDataToTable(Worksheet wk, string dataTable, ArrayList m_arrayNoDataCell)
        {
            // Appends one (column,row,value) row to dataTable for each used cell whose trimmed
            // value is neither empty, "0" nor "0.00" and whose address is not in
            // m_arrayNoDataCell; no existing row is removed, so each call adds rows.
            string sql;
            foreach (Microsoft.Office.Interop.Owc11.Range r in wk.UsedRange)
            {
                string data = o2s(get_Values(r)).Trim();
                if (data == "" || data == "0" || data == "0.00") continue;
                string strcell = get_Address(r);
                // Matching is on the exact address string from get_Address, so m_arrayNoDataCell
                // must hold addresses in that same form.
                if (m_arrayNoDataCell.Contains(strcell) == true)
                {
                    continue;
                }

                string xx, yy;
                xx = "";
                yy = "";
                GetANPart(ref xx, ref yy, strcell);
                // The insert lists no columns, so dataTable needs exactly three columns in this
                // order.
                sql = " insert into " + dataTable + " values('" + xx + "','" + yy + "','" + SqlLiteral(data) + "')";
                ExecuteSQL(sql);
            }
        }

        /// <summary>
        /// 清除分配依据中的作废项
        /// </summary>
        /// <param name="zt">年份</param>
        /// <param name="kjq">核算期</param>
        /// <param name="zcbh">支出编号</param>
        /// <param name="pro">进度窗口</param>
        public static void ClearFTZC_ZC(string zt, string kjq, string zcbh, FormProgressNew pro)
        {
            // Table names join "tb", the year and the period, so zt "A" and kjq "01" give names
            // such as tbA01_cyks.
            string tablename = "tb" + zt + kjq;
            string sql;
            zcbh = SqlLiteral(zcbh);
            pro.ShowTextNoRetrun("清理参与分配的科室....");
            // The first four deletes clear their tables for every expenditure; only the later ones
            // are limited to zcbh.
            sql = " delete from " + tablename + "_cyks where lx in ('间接成本','间接效益')";
            if (o2b(GetProfileValue("数据采集", "SQL", true))) pro.ShowTextNoRetrun(sql);  //如数据采集时写入了SQL则在窗口显示			
            ExecuteSQL(sql);
            // Each step shows its label without a line break and then "OK", so a step that throws
            // leaves its label without "OK".
            pro.ShowText("OK");
            pro.ShowTextNoRetrun("辅助成本参与人员及角色....");
            sql = " delete from " + tablename + "_CYRY_FZ"; //恢复原始数据
            if (o2b(GetProfileValue("数据采集", "SQL", true))) pro.ShowTextNoRetrun(sql);  //如数据采集时写入了SQL则在窗口显示			
            ExecuteSQL(sql);
            pro.ShowText("OK");
            pro.ShowTextNoRetrun("半效益中心参与人员及角色....");
            sql = " delete from " + tablename + "_CYRY_LLXTCB"; //恢复原始数据
            if (o2b(GetProfileValue("数据采集", "SQL", true))) pro.ShowTextNoRetrun(sql);  //如数据采集时写入了SQL则在窗口显示			
            ExecuteSQL(sql);
            pro.ShowText("OK");
            pro.ShowTextNoRetrun("支出分配参与人员及角色系数....");
            sql = " delete from " + tablename + "_CYRY_ZC"; //恢复原始数据
            if (o2b(GetProfileValue("数据采集", "SQL", true))) pro.ShowTextNoRetrun(sql);  //如数据采集时写入了SQL则在窗口显示			
            ExecuteSQL(sql);
            pro.ShowText("OK");
            pro.ShowTextNoRetrun("分配的固定比例....");
            sql = " delete from " + tablename + "_FPBL where zc_bh='" + zcbh + "'"; //恢复原始数据
            if (o2b(GetProfileValue("数据采集", "SQL", true))) pro.ShowTextNoRetrun(sql);  //如数据采集时写入了SQL则在窗口显示			
            ExecuteSQL(sql);
            pro.ShowText("OK");
            pro.ShowTextNoRetrun("按照分配依据进行的分配比例....");
            sql = " delete from " + tablename + "_FPYJBL where zc_bh='" + zcbh + "'"; //恢复原始数据
            if (o2b(GetProfileValue("数据采集", "SQL", true))) pro.ShowTextNoRetrun(sql);  //如数据采集时写入了SQL则在窗口显示			
            ExecuteSQL(sql);
            pro.ShowText("OK");
            pro.ShowTextNoRetrun("个人向科室分配的比例....");
            sql = " delete from " + tablename + "_FPYJBL_GR2KS where zc_bh='" + zcbh + "'"; //恢复原始数据
            if (o2b(GetProfileValue("数据采集", "SQL", true))) pro.ShowTextNoRetrun(sql);  //如数据采集时写入了SQL则在窗口显示			
            ExecuteSQL(sql);
            pro.ShowText("OK");
            pro.ShowTextNoRetrun("辅助成本参与分配人员....");
            sql = " delete from " + tablename + "_FPRY_FZ where fpzc_bh='" + zcbh + "'"; //恢复原始数据
            if (o2b(GetProfileValue("数据采集", "SQL", true))) pro.ShowTextNoRetrun(sql);  //如数据采集时写入了SQL则在窗口显示			
            ExecuteSQL(sql);
            pro.ShowText("OK");
            pro.ShowTextNoRetrun("协同成本参与分配人员....");
            sql = " delete from " + tablename + "_FPRY_LLXTCB  where fpzc_bh='" + zcbh + "'"; //恢复原始数据
            if (o2b(GetProfileValue("数据采集", "SQL", true))) pro.ShowTextNoRetrun(sql);  //如数据采集时写入了SQL则在窗口显示			
            ExecuteSQL(sql);
            pro.ShowText("OK");
            pro.ShowTextNoRetrun("直接成本参与分配人员....");
            sql = " delete from " + tablename + "_FPRY_ZC  where fpzc_bh='" + zcbh + "'"; //恢复原始数据
            if (o2b(GetProfileValue("数据采集", "SQL", true))) pro.ShowTextNoRetrun(sql);  //如数据采集时写入了SQL则在窗口显示			
            ExecuteSQL(sql);
            pro.ShowText("OK");
        }
        /// <summary>
        /// 清除分配依据中的不存在项
        /// </summary>
        /// <param name="zt">年份</param>
        /// <param name="kjq">核算期</param>
        /// <param name="zcbh">支出编号</param>
        /// <param name="pro">进度窗口</param>
        public static void CleanFTZC_ZC(string zt, string kjq, string zcbh, FormProgressNew pro)
        {
            // Unlike ClearFTZC_ZC, only rows that point at centers, items, bases or staff no
            // longer in the period's master tables are deleted.
            string tablename = "tb" + zt + kjq;
            string sql;
            zcbh = SqlLiteral(zcbh);
            // These subqueries are kept as text and inlined into several deletes; they run once
            // per statement.
            string rs = "( select bm from " + tablename + "_zrzx)";//机构非删除的结果集
            string fzjj = "( select bm from " + tablename + "_zrzx where jjcbzx='1')";//辅助机构非删除的结果集
            string bxy = "( select bm from " + tablename + "_zrzx where jjcbzx='2')";//半效益非删除的结果集
            string all_b = "( select bm from " + tablename + "_zrzx where jjcbzx='2' or jjcbzx='0')";//辅助机构+非删除的结果集
            string xm = "( select dm from " + tablename + "_zcxm)";//项目非删除的结果集
            string fpyj = "( select bm from " + tablename + "_ftyj)";//分配依据非删除的结果集
            // Department and staff code are joined with a space so pairs match as one value, e.g.
            // "01" and "005" give "01 005".
            string zczl = " ( select zrzx_code+' '+gh from " + tablename + "_rydy)";//职工编码在当前数据库档案中存在的结果集	
            pro.ShowTextNoRetrun("清理参与分配的科室....");
            // A participating-department row goes when either its center or its xm is no longer a
            // center.
            sql = " delete from " + tablename + "_cyks where lx in ('间接成本','间接效益') and (zrzx not in " + rs + " or xm not in " + rs + ")";
            if (o2b(GetProfileValue("数据采集", "SQL", true))) pro.ShowTextNoRetrun(sql);
            ExecuteSQL(sql);
            pro.ShowText("OK");
            pro.ShowTextNoRetrun("辅助成本参与人员及角色....");
            sql = " delete from " + tablename + "_CYRY_FZ where fzks_bm not in " + fzjj + " or zrzx_bm not in " + rs + " or zrzx_bm+' ' +ry_gh not in " + zczl; //恢复原始数据
            if (o2b(GetProfileValue("数据采集", "SQL", true))) pro.ShowTextNoRetrun(sql);  //如数据采集时写入了SQL则在窗口显示			
            ExecuteSQL(sql);
            pro.ShowText("OK");
            pro.ShowTextNoRetrun("半效益中心参与人员及角色....");
            sql = " delete from " + tablename + "_CYRY_LLXTCB where fzks_bm not in " + bxy + " or zrzx_bm not in " + rs + " or zrzx_bm+' ' +ry_gh not in " + zczl; //恢复原始数据
            if (o2b(GetProfileValue("数据采集", "SQL", true))) pro.ShowTextNoRetrun(sql);  //如数据采集时写入了SQL则在窗口显示			
            ExecuteSQL(sql);
            pro.ShowText("OK");
            pro.ShowTextNoRetrun("支出分配参与人员及角色系数....");
            sql = " delete from " + tablename + "_CYRY_ZC where xm_bm not in " + xm + " or zrzx_bm not in " + rs + " or zrzx_bm+' ' +ry_gh not in " + zczl; //恢复原始数据
            if (o2b(GetProfileValue("数据采集", "SQL", true))) pro.ShowTextNoRetrun(sql);  //如数据采集时写入了SQL则在窗口显示			
            ExecuteSQL(sql);
            pro.ShowText("OK");
            pro.ShowTextNoRetrun("分配的固定比例....");
            // Rows of type '支出' check xm_bm against the item table; the next statement checks
            // other types against the center table.
            sql = " delete from " + tablename + "_FPBL where zc_bh='" + zcbh + "' and zc_lx='支出' and (zrzx_bm not in " + rs + " or xm_bm not in " + xm + ")"; //恢复原始数据
            if (o2b(GetProfileValue("数据采集", "SQL", true))) pro.ShowTextNoRetrun(sql);  //如数据采集时写入了SQL则在窗口显示			
            ExecuteSQL(sql);
            pro.ShowText("OK");
            sql = " delete from " + tablename + "_FPBL where zc_bh='" + zcbh + "' and zc_lx<>'支出' and (zrzx_bm not in " + rs + " or xm_bm not in " + rs + ")"; //恢复原始数据
            if (o2b(GetProfileValue("数据采集", "SQL", true))) pro.ShowTextNoRetrun(sql);  //如数据采集时写入了SQL则在窗口显示			
            ExecuteSQL(sql);
            pro.ShowText("OK");
            pro.ShowTextNoRetrun("按照分配依据进行的分配比例....");
            // zrzx_bm '##' never counts as a missing center.
            sql = " delete from " + tablename + "_FPYJBL where zc_bh='" + zcbh + "' and zc_lx='支出' and ((zrzx_bm not in " + rs + " and zrzx_bm <>'##') or xm_bm not in " + xm + " or fpyj_bm not in " + fpyj + ")"; //恢复原始数据
            if (o2b(GetProfileValue("数据采集", "SQL", true))) pro.ShowTextNoRetrun(sql);  //如数据采集时写入了SQL则在窗口显示			
            ExecuteSQL(sql);
            pro.ShowText("OK");
            sql = " delete from " + tablename + "_FPYJBL where zc_bh='" + zcbh + "' and zc_lx<>'支出' and ((zrzx_bm not in " + rs + " and zrzx_bm <>'##') or xm_bm not in " + rs + " or fpyj_bm not in " + fpyj + ")"; //恢复原始数据
            if (o2b(GetProfileValue("数据采集", "SQL", true))) pro.ShowTextNoRetrun(sql);  //如数据采集时写入了SQL则在窗口显示			
            ExecuteSQL(sql);
            pro.ShowText("OK");
            pro.ShowTextNoRetrun("个人向科室分配的比例....");
            // Staff here are matched as the pair fpyj_bm plus rygh against the staff list.
            sql = " delete from " + tablename + "_FPYJBL_GR2KS where zc_bh='" + zcbh + "' and (fpyj_bm+' '+rygh not in " + zczl + " or xm_bm not in " + xm + " )"; //恢复原始数据
            if (o2b(GetProfileValue("数据采集", "SQL", true))) pro.ShowTextNoRetrun(sql);  //如数据采集时写入了SQL则在窗口显示			
            ExecuteSQL(sql);
            pro.ShowText("OK");
            pro.ShowTextNoRetrun("辅助成本参与分配人员....");
            sql = " delete from " + tablename + "_FPRY_FZ where fpzc_bh='" + zcbh + "' and fzks_bm not in " + fzjj; //恢复原始数据
            if (o2b(GetProfileValue("数据采集", "SQL", true))) pro.ShowTextNoRetrun(sql);  //如数据采集时写入了SQL则在窗口显示			
            ExecuteSQL(sql);
            pro.ShowText("OK");
            pro.ShowTextNoRetrun("协同成本参与分配人员....");
            sql = " delete from " + tablename + "_FPRY_LLXTCB  where fpzc_bh='" + zcbh + "' and fzks_bm not in " + bxy; //恢复原始数据
            if (o2b(GetProfileValue("数据采集", "SQL", true))) pro.ShowTextNoRetrun(sql);  //如数据采集时写入了SQL则在窗口显示			
            ExecuteSQL(sql);
            pro.ShowText("OK");
            pro.ShowTextNoRetrun("直接成本参与分配人员....");
            sql = " delete from " + tablename + "_FPRY_ZC  where fpzc_bh='" + zcbh + "' and xm_bm not in " + xm + " "; //恢复原始数据
            if (o2b(GetProfileValue("数据采集", "SQL", true))) pro.ShowTextNoRetrun(sql);  //如数据采集时写入了SQL则在窗口显示			
            ExecuteSQL(sql);
            pro.ShowText("OK");
        }




        #endregion


        /// <summary>
        /// 在列表中查找以指定字符串开头的第一项
        /// </summary>
        /// <param name="s">开头的字符串</param>
        /// <param name="sa">要查找的字符串列表</param>
        /// <returns>找到的项,没有则为空字符串</returns>
        public static string GetCompleteStr(string s, System.Collections.ArrayList sa)
        {
            // Returns the first item that starts with s, or the empty string when none does.
            string ss = "";
            foreach (string s1 in sa)
            {
                // IndexOf(string) compares by the current culture; an empty s matches the first
                // item, and a non-string item throws when the foreach casts it.
                if (s1.IndexOf(s) == 0)
                {
                    ss = s1;
                    break;
                }
            }
            return ss;
        }

        /// <summary>
        /// 记录SQL语句
        /// </summary>
        /// <param name="sql"></param>
        public static void WriteSQLlog(string sql)
        {
            // Uses the shared m_sw_log writer, which has to be open when this is called.
            m_sw_log.WriteLine(sql);
        }

        //创建自动建的数据库
        private static void createdb()
        {
            // Runs on the worker thread started by CreateDB; each key is a table name and its
            // value the column definition appended after it.
            IDictionaryEnumerator en;
            en = m_dateTable_baseinfo_db.GetEnumerator();
            while (en.MoveNext())
            {
                formProgress.ShowText("创建表：" + o2s(en.Key));
                Global.ExecuteSQL("Create Table " + o2s(en.Key) + " " + o2s(en.Value));
            }
            // The progress form is disposed when the loop ends, which is how the run finishes.
            formProgress.Dispose();
        }

        public static void CreateDB(bool show)
        {
            // formProgress is assigned before the thread starts because createdb reads it; a
            // second call replaces the shared field.
            formProgress = new FormProgressNew();
            formProgress.LoadData("正在创建数据库，请稍候……");
            formProgress.progressBar.Minimum = 0;
            if (show) formProgress.Show();
            // Returns right away while tables are created in the background; with show false the
            // form is still created and disposed, only not shown.
            Thread t = new Thread(new ThreadStart(createdb));
            formProgress.m_thread = t;
            t.Start();
        }
        //创建每个年月的数据表
        private static void createzt()
        {
            // Runs on the worker thread started by CreatZT; tables from the rw set are named
            // tb+ZT+key, those from the n set add the first four characters of m_strDate, and the
            // last two sets add the whole of m_strDate.
            IDictionaryEnumerator en;
            en = m_dateTable_baseinfo_rw.GetEnumerator();
            while (en.MoveNext())
            {
                formProgress.ShowText("创建表：" + o2s(en.Key));
                Global.ExecuteSQL("Create Table tb" + m_strZT + o2s(en.Key) + " " + o2s(en.Value));
            }

            // Year tables are named tb+ZT+year+key; a year's second month finds them and keeps them.
            en = m_dateTable_baseinfo_n.GetEnumerator();
            while (en.MoveNext())
            {
                formProgress.ShowText("创建表：" + o2s(en.Key));
                // m_strDate needs at least six characters here and in the %M substitution below.
                Global.ExecuteSQL("Create Table tb" + m_strZT + m_strDate.Substring(0, 4) + o2s(en.Key) + " " + o2s(en.Value));
            }

            en = m_dateTable_baseinfo.GetEnumerator();
            while (en.MoveNext())
            {
                formProgress.ShowText("创建表：" + o2s(en.Key));
                Global.ExecuteSQL("Create Table tb" + m_strZT + m_strDate + o2s(en.Key) + " " + o2s(en.Value));
            }

            en = m_dateTable_data.GetEnumerator();
            while (en.MoveNext())
            {
                formProgress.ShowText("创建表：" + o2s(en.Key));
                Global.ExecuteSQL("Create Table tb" + m_strZT + m_strDate + o2s(en.Key) + " " + o2s(en.Value));
            }
            //插入语句
            string strPath = AppDomain.CurrentDomain.BaseDirectory;
            // insert.cfg is read from the application's base directory; when it is missing the
            // tables stay created and the run ends.
            string insert = strPath + "\\insert.cfg";
            if (!File.Exists(insert))
            {
                formProgress.Dispose();
                return;
            }
            StreamReader sr = File.OpenText(insert);
            string input;
            while ((input = sr.ReadLine()) != null)
            {
                input = input.Trim();
                if (input == "")
                {
                    continue;
                }
                // Lines starting with '!' are skipped, except a line equal to "!CHANGEPWD" in any
                // letter case, which goes on to ExecuteSQL like any other line.
                if (input[0] == '!' && input.ToUpper() != "!CHANGEPWD")//此处!CHANGEPWD可以标记,但不应在任何情况下取消它,也曾以!开始
                {
                    continue;
                }
                // Uppercasing comes first, so %z, %y and %m match as well, and the whole
                // statement, quoted text included, is uppercased.
                input = input.ToUpper();
                input = input.Replace("%Z", m_strZT);
                input = input.Replace("%Y", m_strDate.Substring(0, 4));
                // %M takes characters 5 and 6 of m_strDate; %Z is replaced first, so a %Y or %M in
                // the account value would be replaced as well.
                input = input.Replace("%M", m_strDate.Substring(4, 2));

                ExecuteSQL(input);
            }
            sr.Close();
            formProgress.Dispose();
        }
        public static void CreatZT(bool show)
        {
            // Same pattern as CreateDB: the shared form is set, the thread is stored on it, and
            // the call returns while createzt runs.
            formProgress = new FormProgressNew();
            formProgress.LoadData("正在创建任务数据表，请稍候……");
            formProgress.progressBar.Minimum = 0;
            if (show) formProgress.Show();
            Thread t = new Thread(new ThreadStart(createzt));
            formProgress.m_thread = t;
            t.Start();
        }

    }
}
