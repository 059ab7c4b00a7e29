/*
 * Turns unprocessed income rows (type 收入, sfcl=0) for a set of report entries into allocation
 * results at hospital, department and person level. Each CBGCL entry carries a type, a number, a
 * name and a month string; each method skips entries not meant for its level and reports progress
 * through FormProgressNew. ProcessSR_K empties and rebuilds the department table str_rt_K.
 * ProcessSR_R adds its own rows to str_rt_K and str_rt_R, copies department rows out to staff,
 * applies fixed ratios and allocation-basis ratios, and finally sets each amount sj to yssj × gdbl
 * × fpyjbl. Because ProcessSR_K starts by emptying str_rt_K and ProcessSR_R reads that table,
 * ProcessSR_K has to run first.
 */
using System;
using System.Collections;
using System.Data.OleDb;
using System.Drawing.Drawing2D;
using System.Management;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Web;
using System.Windows.Forms;

using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraPrinting;
using DevExpress.XtraSplashScreen;
using DevExpress.XtraTab;

using ICSharpCode.SharpZipLib.Zip;




using Microsoft.Office.Interop.Owc11;

using System.Data.SqlClient;
using System.IO.Compression;




namespace VELRETRO
{
    public partial class Global
    {
        /// <summary>
        /// Walks the entries meant for the hospital level and shows each one's number, name and
        /// month on the progress form; it reads and writes no tables.
        /// </summary>
        static void ProcessSR_Y(ArrayList aBG, FormProgressNew dPro)
        {
            dPro.ShowText("正在处理<院级>收入");
            string str;

            foreach (CBGCL bg in aBG)
            {
                // An entry passes when its type is Y or its number is *1. The number *1 is also
                // let through by the department and person methods, so such an entry is handled at
                // every level.
                if (bg.m_sType != "Y" && bg.m_sBH != "*1")
                    continue;
                str = "-----正在处理<院级>收入";
                str += bg.m_sBH + "  " + bg.m_sBM + "  时间：" + bg.m_sDate;
                dPro.ShowText(str);
            }


        }

        /// <summary>
        /// Rebuilds str_rt_K from the department source rows of the entries of type K, or number
        /// *1, and returns false when some rows could not be placed. In 科室 mode every row is
        /// written. Otherwise a row is kept only if a personal income basis exists for its center
        /// and item. Pairs with no basis are collected, shown, and make the method return false.
        /// </summary>
        static bool ProcessSR_K(ArrayList aBG, FormProgressNew dPro)
        {
            dPro.ShowText("正在处理<科级>收入");
            // Holds one message per center/item pair that lacks a basis. The IndexOf check keeps
            // duplicates out, so each pair is reported once however many rows it has.
            ArrayList aError = new ArrayList();

            string strSQL = "";
            // The whole table is emptied, not only the months being processed. This way the
            // insert-or-add steps below start from nothing on every run.
            strSQL = " delete from " + Global.str_rt_K;
            Global.ExecuteSQL(strSQL);


            // One connection serves the reader of every entry and is closed once, after the loop.
            OleDbConnection conn = Global.ConnectDB();
            foreach (CBGCL bg in aBG)
            {
                if (bg.m_sType != "K" && bg.m_sBH != "*1")
                    continue;
                string str = "正在处理<科级>收入";
                str += bg.m_sBH + "  " + bg.m_sBM + "  时间：" + bg.m_sDate;
                dPro.ShowText(str);


                // Selects this entry's unprocessed income rows. bgly must equal the entry number,
                // and the first six characters of DateTime must equal m_sDate.
                strSQL = " select * from " + Global.str_t_hssj_K
                         + " where type = '收入' and sfcl=0 and bgly='" + EscapeSqlText(bg.m_sBH) + "' and substring(DateTime,1,6) ='" + EscapeSqlText(bg.m_sDate) + "'";
                OleDbDataReader reader = null;

                Global.GetReaders(strSQL, ref conn, ref reader);
                try
                {
                    while (reader.Read())
                    {
                        // Columns are read by position (0, 1, 3, 4 and 8), so the source table's
                        // column order must not change. A NULL in any of them makes the Get call
                        // throw.
                        string xmbm = reader.GetString(0);
                        string xmnm = reader.GetString(1);
                        string zrzx = reader.GetString(3);
                        string zrzxnm = reader.GetString(4);
                        double yssj = (double)reader.GetDouble(8);

                       
                        
                        // In 科室 mode no allocation basis is needed, so every row is written.
                        if(Global.m_strHSType == "科室")
                        {
                             // The ten values follow the column order xmbm, xmnm, zrzx, zrzxnm,
                             // datetime, bgly, yssj, gdbl, fpyjbl, sj that ProcessSR_R uses when
                             // it reads this table. So gdbl and fpyjbl start at 1 and sj starts at
                             // 0.
                             strSQL = " insert into " + Global.str_rt_K + " values('"
                                 + EscapeSqlText(xmbm) + "','" + EscapeSqlText(xmnm) + "','" + EscapeSqlText(zrzx) + "','" + EscapeSqlText(zrzxnm) + "','" + EscapeSqlText(bg.m_sDate) + "','" + EscapeSqlText(bg.m_sBH) + "'," + yssj + ",1,1,0)";
                            // When the insert returns -1, the amount is added to the row with the
                            // same item, center, month and source. Two source rows of 100 and 50
                            // therefore end as one row of 150.
                            if (Global.ExecuteSQL(strSQL) == -1)
                            {
                                strSQL = " update " + Global.str_rt_K + " set yssj = yssj+(" + yssj + ") where xmbm='" + EscapeSqlText(xmbm)
                                    + "' and zrzx='" + EscapeSqlText(zrzx) + "'  and substring(DateTime,1,6)='" + EscapeSqlText(bg.m_sDate) + "' and bgly='" + EscapeSqlText(bg.m_sBH) + "'";
                                Global.ExecuteSQL(strSQL);
                            }
                        }
                        else 
                        {
                            // Outside 科室 mode, a row is kept only if a personal-scope income basis
                            // is set for this center and item. An empty result from GetSingValue
                            // counts as no basis.
                            strSQL = "select fpyj_bm from " + str_t_fpyjbl + " where zrzx_bm ='" + EscapeSqlText(zrzx)
                                    + "' and xm_bm='" + EscapeSqlText(xmbm) + "' and zc_lx='收入' and fpfw='个人'";


                            string  sFpyj = ("");
                           
                            sFpyj = Global.GetSingValue(strSQL);
                            if (sFpyj != "")
                            {
                                strSQL = " insert into " + Global.str_rt_K + " values('"
                                    + EscapeSqlText(xmbm) + "','" + EscapeSqlText(xmnm) + "','" + EscapeSqlText(zrzx) + "','" + EscapeSqlText(zrzxnm) + "','" + EscapeSqlText(bg.m_sDate) + "','" + EscapeSqlText(bg.m_sBH) + "'," + yssj + ",1,1,0)";
                                if (Global.ExecuteSQL(strSQL) == -1)
                                {
                                    strSQL = " update " + Global.str_rt_K + " set yssj = yssj+(" + yssj + ") where xmbm='" + EscapeSqlText(xmbm)
                                        + "' and zrzx='" + EscapeSqlText(zrzx) + "'  and substring(DateTime,1,6)='" + EscapeSqlText(bg.m_sDate) + "' and bgly='" + EscapeSqlText(bg.m_sBH) + "'";
                                    Global.ExecuteSQL(strSQL);
                                }
                            }
                            else
                            {
                                // Rows without a basis are not written; their pair is recorded for
                                // the report after the loop.
                                String sTmp = "责任中心：" + zrzx + ",项目：" + xmbm + " 没有收入分配依据";
                                if (aError.IndexOf(sTmp) == -1) aError.Add(sTmp);
                            }

                        }

                    }



                }
                catch (OleDbException ex)
                {
                    ShowSqlError(ex);
                }
                finally
                {
                    // Closes the reader whether or not reading failed, so the shared connection
                    // can open the next entry's reader.
                    reader.Close();
                }
            }

            conn.Close();

            // Every collected message is shown before returning false; the caller receives only
            // the flag.
            if (aError.Count > 0)
            {
                for (int i = 0; i < aError.Count; i++)
                    dPro.ShowText(aError[i].ToString());
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Builds person-level income results in str_rt_R for entries of type R, or number *1 or
        /// *11. It then copies department rows to staff, applies fixed ratios and basis ratios, and
        /// computes sj. The steps depend on their order. gdbl is reset before the str_rt_R100 rows
        /// are merged, so those rows keep their own ratio. fpyjbl is settled before sj is
        /// calculated.
        /// </summary>
        static void ProcessSR_R(ArrayList aBG, FormProgressNew dPro)
        {
            string str = "";
            string sSQL = "";


            // The class-level field is set to 收入 before any of the allocation helpers below are
            // called.
            m_strFpyjZCLX = "收入";
            Hashtable htFPYJ = new Hashtable();
            // Maps zrzx_bm+xm_bm to fpyj_bm. A lookup with zrzx + xmbm then finds a pair's
            // personal income basis without running a query per row.
            FillHashTable(htFPYJ, "select zrzx_bm+xm_bm, fpyj_bm from " + str_t_fpyjbl + " where zc_lx='收入' and fpfw='个人'");

            Hashtable htFPBL = new Hashtable();
            // Maps the same key to the fixed ratio of the current scheme str_zc, divided by 100
            // and kept as text; for example, 35 is stored as 0.35.
            FillHashTable(htFPBL, " select zrzx_bm+xm_bm, cast(bl/100.0 as varchar(10)) from " + str_t_fpbl + " where zc_bh='" + str_zc + "' and ZC_LX='收入' and fpfw ='个人'");

            OleDbConnection conn = Global.ConnectDB();
            // bZB marks a main table. strNOs holds either its sub-table numbers as a quoted list
            // for an IN clause or, for a sub-table, the bare number of its main table.
            bool bZB = false;
            string strNOs = null;
            OleDbDataReader reader = null;
            foreach (CBGCL bg in aBG)
            {
                // Entries of type R pass, along with the numbers *1 and *11.
                if (bg.m_sType != "R" && bg.m_sBH != "*1" && bg.m_sBH != "*11")
                    continue;
                strNOs = "";
                ArrayList aNOs = new ArrayList();
                // An entry whose zcfl is 主表 is a main table. The numbers whose zb equals this
                // entry's number are its sub-tables and are joined into a list like 'S1','S2'.
                if ("主表" == Global.GetSingValue(" select zcfl from " + str_t_bggl + " where no='" + EscapeSqlText(bg.m_sBH) + "' and type='收入'"))
                {
                    bZB = true;
                    FillArrayList1(aNOs, " select No from " + str_t_bggl + " where zb='" + EscapeSqlText(bg.m_sBH) + "'");
                    for (int i = 0; i < aNOs.Count; i++)
                    {
                        if (strNOs == "")
                            strNOs = "'" + EscapeSqlText(aNOs[i].ToString()) + "'";
                        else
                            strNOs = strNOs + ",'" + EscapeSqlText(aNOs[i].ToString()) + "'";
                    }

                }
                else
                {
                    bZB = false;
                    // For any other entry, strNOs becomes its zb, the main table it belongs to.
                    // Later code compares this with an empty string to tell whether there is one.
                    strNOs = Global.GetSingValue(" select zb from " + str_t_bggl + " where no='" + EscapeSqlText(bg.m_sBH) + "' and type='收入'");

                }
                str = "正在处理<个人>收入\n";
                str += bg.m_sBH + "  " + bg.m_sBM + "  时间：" + bg.m_sDate;
                dPro.ShowText(str);

                // The rows are counted only to size the progress bar. A count that cannot be
                // converted to an integer sets the maximum to 0.
                sSQL = " select cast(count(*) as varchar(100)) from " + str_t_hssj_R
                       + " where type = '收入' and sfcl=0 and bgly='" + EscapeSqlText(bg.m_sBH) + "' and substring(DateTime,1,6) ='" + EscapeSqlText(bg.m_sDate) + "'";
                string sCount = Global.GetSingValue(sSQL);
                try
                {
                    dPro.progressBar.Maximum = Convert.ToInt32(sCount);
                }
                catch
                {
                    dPro.progressBar.Maximum = 0;
                }
                dPro.progressBar.Value = 0;

                sSQL = " select * from " + str_t_hssj_R
                       + " where type = '收入' and sfcl=0 and bgly='" + EscapeSqlText(bg.m_sBH) + "' and substring(DateTime,1,6) ='" + EscapeSqlText(bg.m_sDate) + "'";
                reader = null;
                Global.GetReaders(sSQL, ref conn, ref reader);
                try
                {
                    while (reader.Read())
                    {
                        // Values are read by position: the person's number and name are in columns
                        // 5 and 6, and the amount is in column 10.
                        string xmbm = GetRecorderString(reader, 0);
                        string xmnm = GetRecorderString(reader, 1);
                        string zrzx = GetRecorderString(reader, 3);
                        string zrzxnm = GetRecorderString(reader, 4);
                        string rygh = GetRecorderString(reader, 5);
                        string rynm = GetRecorderString(reader, 6);
                        double yssj = GetRecorderDouble(reader, 10);

                        // A center/item with a personal basis has its row added to the department
                        // table str_rt_K, summed as in ProcessSR_K, and not to str_rt_R. It
                        // reaches people later through the join with the staff list.
                        string sFpyj = o2s(htFPYJ[zrzx + xmbm]);
                        if (sFpyj != "")
                        {
                            sSQL = " insert into " + Global.str_rt_K + " values('"
                                + EscapeSqlText(xmbm) + "','" + EscapeSqlText(xmnm) + "','" + EscapeSqlText(zrzx) + "','" + EscapeSqlText(zrzxnm) + "','" + EscapeSqlText(bg.m_sDate) + "','" + EscapeSqlText(bg.m_sBH) + "'," + yssj + ",1,1,0)";
                            if (Global.ExecuteSQL(sSQL) == -1)
                            {
                                sSQL = " update " + Global.str_rt_K + " set yssj = yssj+(" + yssj + ") where xmbm='" + EscapeSqlText(xmbm)
                                    + "' and zrzx='" + EscapeSqlText(zrzx) + "'  and substring(DateTime,1,6)='" + EscapeSqlText(bg.m_sDate) + "' and bgly='" + EscapeSqlText(bg.m_sBH) + "'";
                                Global.ExecuteSQL(sSQL);
                            }
                        }
                        else
                        {
                            // Without a basis, the row's center is looked up in the care
                            // departments that htZRZX_ZL lists for the item. When the item has no
                            // entry, the list stored under $$ is used instead.
                            bool bFound = false;
                            string sZrzx = null;
                            ArrayList aZrzx;
                            if (htZRZX_ZL[xmbm] != null)
                            {
                                aZrzx = (ArrayList)htZRZX_ZL[xmbm];
                                if (aZrzx.Contains(zrzx))
                                {
                                    bFound = true;
                                    sZrzx = zrzx;
                                }
                                else
                                {
                                    // When the row's center is not in the list, sZrzx takes the
                                    // first non-empty entry; for example, a list ("", K02, K03)
                                    // gives K02. If every entry is empty, sZrzx ends as the last
                                    // one and bFound stays false.
                                    for (int i = 0; i < aZrzx.Count; i++)
                                    {
                                        sZrzx = aZrzx[i].ToString();
                                        if (sZrzx != "")
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                aZrzx = (ArrayList)htZRZX_ZL["$$"];
                                // An empty $$ list stops the whole method: the message is shown,
                                // m_bError is set, and the return skips every later step. The
                                // finally block still closes the reader.
                                if (aZrzx.Count == 0)
                                {
                                    dPro.ShowText("项目:" + xmbm + " 的诊疗科室没有定义,请在协同成本分配比例中定义 ");
                                    m_bError = true;
                                    return;
                                }
                                if (aZrzx.Contains(zrzx))
                                {
                                    bFound = true;
                                    sZrzx = zrzx;
                                }
                                else
                                {
                                    for (int i = 0; i < aZrzx.Count; i++)
                                    {
                                        sZrzx = aZrzx[i].ToString();
                                        if (sZrzx != "")
                                            break;
                                    }
                                }
                            }

                            // Four cases follow, decided by bZB and bFound. The final else covers
                            // both a main table whose center is found and a sub-table whose center
                            // is not.
                            if (bZB && !bFound)
                            {
                                // For a main table, a sub-table row of the same month with this
                                // center and item marks the row as shared. In that case minus yssj
                                // goes to str_rt_R under the sub-table's number, and plus yssj
                                // goes to str_rt_R100 under the main table; an amount of 200 gives
                                // -200 and 200.
                                sSQL = " select bgly from " + str_t_hssj_R + " where bgly in (" + strNOs + ") and zrzx='" + EscapeSqlText(zrzx) + "' and xmbm='" + EscapeSqlText(xmbm) + "' and substring(DateTime,1,6) ='" + EscapeSqlText(bg.m_sDate) + "'";
                                string sBgly = Global.GetSingValue(sSQL);
                                if (sBgly != "")
                                {
                                    sSQL = " insert into " + Global.str_rt_R + " values('"
                                        + EscapeSqlText(xmbm) + "','" + EscapeSqlText(xmnm) + "','" + EscapeSqlText(zrzx) + "','" + EscapeSqlText(zrzxnm) + "','" + EscapeSqlText(rygh) + "','" + EscapeSqlText(rynm) + "','" + EscapeSqlText(bg.m_sDate) + "','" + EscapeSqlText(sBgly) + "'," + (-yssj) + ",1,1,0)";
                                    Global.ExecuteSQL(sSQL);

                                    sSQL = " insert into " + Global.str_rt_R100 + " values('"
                                        + EscapeSqlText(xmbm) + "','" + EscapeSqlText(xmnm) + "','" + EscapeSqlText(zrzx) + "','" + EscapeSqlText(zrzxnm) + "','" + EscapeSqlText(rygh) + "','" + EscapeSqlText(rynm) + "','" + EscapeSqlText(bg.m_sDate) + "','" + EscapeSqlText(bg.m_sBH) + "'," + yssj + ",1,1,0)";
                                    Global.ExecuteSQL(sSQL);
                                }
                                else
                                {
                                    // With no such sub-table row, the row goes to str_rt_R100 with
                                    // gdbl taken from htFPBL for the chosen department sZrzx and
                                    // this item, instead of 1.
                                    double dGdbl = O2D(htFPBL[sZrzx + xmbm]);
                                    sSQL = " insert into " + Global.str_rt_R100 + " values('"
                                        + EscapeSqlText(xmbm) + "','" + EscapeSqlText(xmnm) + "','" + EscapeSqlText(zrzx) + "','" + EscapeSqlText(zrzxnm) + "','" + EscapeSqlText(rygh) + "','" + EscapeSqlText(rynm) + "','" + EscapeSqlText(bg.m_sDate) + "','" + EscapeSqlText(bg.m_sBH) + "'," + yssj + "," + dGdbl + ",1,0)";
                                    Global.ExecuteSQL(sSQL);
                                }
                            }
                            else if (!bZB && bFound)
                            {
                                // A sub-table whose center is listed writes plus yssj to
                                // str_rt_R100. When it has a main table, it also writes minus yssj
                                // to str_rt_R under the main table's number.
                                sSQL = " insert into " + Global.str_rt_R100 + " values('"
                                    + EscapeSqlText(xmbm) + "','" + EscapeSqlText(xmnm) + "','" + EscapeSqlText(zrzx) + "','" + EscapeSqlText(zrzxnm) + "','" + EscapeSqlText(rygh) + "','" + EscapeSqlText(rynm) + "','" + EscapeSqlText(bg.m_sDate) + "','" + EscapeSqlText(bg.m_sBH) + "'," + yssj + ",1,1,0)";
                                Global.ExecuteSQL(sSQL);
                                if (strNOs != "")
                                {
                                    sSQL = " insert into " + Global.str_rt_R + " values('"
                                        + EscapeSqlText(xmbm) + "','" + EscapeSqlText(xmnm) + "','" + EscapeSqlText(zrzx) + "','" + EscapeSqlText(zrzxnm) + "','" + EscapeSqlText(rygh) + "','" + EscapeSqlText(rynm) + "','" + EscapeSqlText(bg.m_sDate) + "','" + EscapeSqlText(strNOs) + "'," + (-yssj) + ",1,1,0)";
                                    Global.ExecuteSQL(sSQL);
                                }
                            }
                            else
                            {
                                // Remaining rows go straight to str_rt_R. When the insert returns
                                // -1, the amount is added to the row with the same item, center,
                                // person, month and source.
                                sSQL = " insert into " + Global.str_rt_R + " values('"
                                    + EscapeSqlText(xmbm) + "','" + EscapeSqlText(xmnm) + "','" + EscapeSqlText(zrzx) + "','" + EscapeSqlText(zrzxnm) + "','" + EscapeSqlText(rygh) + "','" + EscapeSqlText(rynm) + "','" + EscapeSqlText(bg.m_sDate) + "','" + EscapeSqlText(bg.m_sBH) + "'," + yssj + ",1,1,0)";
                                if (Global.ExecuteSQL(sSQL) == -1)
                                {
                                    sSQL = " update " + Global.str_rt_R + " set yssj = yssj+(" + yssj + ") where xmbm='" + EscapeSqlText(xmbm)
                                        + "' and zrzx='" + EscapeSqlText(zrzx) + "' and rygh='" + EscapeSqlText(rygh) + "' and substring(DateTime,1,6)='" + EscapeSqlText(bg.m_sDate) + "' and bgly='" + EscapeSqlText(bg.m_sBH) + "'";
                                    Global.ExecuteSQL(sSQL);
                                }
                            }
                        }
                    }
                }
                catch (OleDbException ex)
                {
                    Global.ShowSqlError(ex);
                }
                finally
                {
                    reader.Close();
                }
            }

            // In 科室 mode, staff are staged in a temporary table whose primary key is zrzx, so it
            // holds at most one person per center. People with an empty number are skipped, and
            // the inserts go through ExecuteSQL_noerr.
            if (Global.m_strHSType == "科室")
            {
                string sTmpTable = GetTempTableName();
                string sCreate = " create table " + sTmpTable + " (rygh varchar(100),zrzx varchar(100),rynm varchar(100) primary key (zrzx)) ";
                Global.ExecuteSQL(sCreate);

                string sRYSQL = " select gh as rygh,bm as zrzx, a.nbbm as rynm from " + str_t_rydy
                    + " a left outer join " + str_t_zrzx + " b on a.zrzx = b.mc where bm is not null ";
                reader = null;
                Global.GetReaders(sRYSQL, ref conn, ref reader);
                try
                {
                    while (reader.Read())
                    {
                        string rygh = GetRecorderString(reader, 0);
                        string zrzx = GetRecorderString(reader, 1);
                        string rynm = GetRecorderString(reader, 2);
                        if (rygh == "")
                            continue;
                        sSQL = " insert into " + sTmpTable + " values('" + EscapeSqlText(rygh) + "','" + EscapeSqlText(zrzx) + "','" + EscapeSqlText(rynm) + "')";
                        Global.ExecuteSQL_noerr(sSQL);
                    }
                }
                catch (OleDbException ex)
                {
                    Global.ShowSqlError(ex);
                }
                finally
                {
                    reader.Close();
                }

                sRYSQL = " select * from " + sTmpTable;
                string sKSQL = " select * from " + str_rt_K;
                // Joins people to department rows on the center code; the outer filter on zrzxbm
                // drops people whose center has no row in str_rt_K. Each new person row starts
                // with the department row's full yssj and its ratios.
                sSQL = " select d.xmbm as xmbm, d.xmnm as xmnm, d.zrzx as zrzxbm,d.zrzxnm as zrzxnm,c.rygh as rygh,c.rynm as rynm,datetime,bgly,yssj,gdbl,fpyjbl,sj  from ("
                    + sRYSQL + ") as c left outer join (" + sKSQL + ") as d on c.zrzx=d.zrzx ";
                sSQL = " insert into " + str_rt_R + " (xmbm,  xmnm,  zrzx, zrzxnm, rygh, rynm,datetime,bgly, yssj,gdbl,fpyjbl,sj ) select * from ("
                    + sSQL + ") as e where e.zrzxbm is not null";
                Global.ExecuteSQL(sSQL);
                // The temporary table is dropped once its rows are in str_rt_R.
                Global.ExecuteSQL(" drop table " + sTmpTable);
            }
            else
            {
                // Outside 科室 mode there is no staging, so every person of a center gets a copy of
                // each department row of that center.
                string sRYSQL = " select gh as rygh,bm as zrzx, a.nbbm as rynm from " + str_t_rydy
                    + " a left outer join " + str_t_zrzx + " b on a.zrzx = b.mc where bm is not null ";
                string sKSQL = " select * from " + str_rt_K;
                sSQL = " select d.xmbm as xmbm, d.xmnm as xmnm, d.zrzx as zrzxbm,d.zrzxnm as zrzxnm,c.rygh as rygh,c.rynm as rynm,datetime,bgly,yssj,gdbl,fpyjbl,sj  from ("
                    + sRYSQL + ") as c left outer join (" + sKSQL + ") as d on c.zrzx=d.zrzx ";
                sSQL = " insert into " + str_rt_R + " (xmbm,  xmnm,  zrzx, zrzxnm, rygh, rynm,datetime,bgly, yssj,gdbl,fpyjbl,sj ) select * from ("
                    + sSQL + ") as e where e.zrzxbm is not null";
                Global.ExecuteSQL(sSQL);
            }

            // Every row now in str_rt_R starts at gdbl 0, and only pairs with a fixed ratio are
            // raised below, so any other row ends with sj 0. The str_rt_R100 rows are merged after
            // this reset, which keeps their own gdbl.
            sSQL = " update " + str_rt_R + " set gdbl = 0 ";
            Global.ExecuteSQL(sSQL);

            //更新固定比
            str = "正在处理<个人>收入\n";
            str += "处理固定比例......";
            dPro.ShowText(str);
            // Lists each item/center pair in str_rt_R that has a fixed ratio in the current
            // scheme. Column 0 is a combined key and is not read.
            sSQL = " SELECT DISTINCT " + str_rt_R + ".XMBM + '  ' + " + str_rt_R + ".ZRZX AS Expr1, " + str_rt_R + ".XMBM, " + str_rt_R + ".ZRZX, " + str_t_fpbl + ".BL FROM "
                + str_rt_R + " LEFT OUTER JOIN " + str_t_fpbl + " ON " + str_rt_R + ".XMBM = " + str_t_fpbl + ".XM_BM AND "
                + str_rt_R + ".ZRZX = " + str_t_fpbl + ".ZRZX_BM WHERE (" + str_t_fpbl + ".BL IS NOT NULL and zc_bh='" + str_zc + "' and ZC_LX='收入' and fpfw ='个人')";
            reader = null;
            Global.GetReaders(sSQL, ref conn, ref reader);
            try
            {
                while (reader.Read())
                {
                    //取出各个条目的固定比 bl 
                    string xmbm = reader.GetString(1);
                    string zrzx = reader.GetString(2);
                    // The stored ratio is a percentage, so 35 becomes 0.35. The update applies it
                    // to every row of the pair, whatever its person, month or source.
                    double bl = reader.GetDouble(3) / 100.0;
                    sSQL = " update " + Global.str_rt_R + " set gdbl = " + bl
                        + " where xmbm='" + EscapeSqlText(xmbm)
                        + "' and zrzx='" + EscapeSqlText(zrzx) + "' ";
                    Global.ExecuteSQL(sSQL);

                }
            }
            catch (OleDbException ex)
            {
                Global.ShowSqlError(ex);
            }
            finally
            {
                reader.Close();
            }


            //把 #100 list 写到 R 中去 
            sSQL = " insert into " + Global.str_rt_R + " select * from " + Global.str_rt_R100;
            // Merges the staged rows into str_rt_R by position, so both tables must share the same
            // column order. From here on these rows go through the same basis weighting and sj
            // calculation as every other row.
            Global.ExecuteSQL(sSQL);


            //处理分配依据
            if (Global.m_strHSType != "科室")
            {
                str = "正在处理<个人>收入";
                str += "处理分配依据......";
                dPro.ShowText(str);
                // For each item, center and basis in str_rt_R that has a ratio in the basis table,
                // the basis's data source decides how its figures are gathered.
                sSQL = "SELECT distinct " + str_rt_R + ".XMBM+ " + str_rt_R + ".ZRZX+ " + str_t_fpyjbl + ".FPYJ_BM, " + str_rt_R + ".XMBM, " + str_rt_R + ".ZRZX, " + str_t_fpyjbl + ".FPYJ_BM  FROM "
                                + str_rt_R + " LEFT OUTER JOIN " + str_t_fpyjbl + " ON " + str_rt_R + ".XMBM = "
                                + str_t_fpyjbl + ".XM_BM AND " + str_rt_R + ".ZRZX = " + str_t_fpyjbl + ".ZRZX_BM  WHERE ("
                                + str_t_fpyjbl + ".BL IS NOT NULL and zc_bh='" + str_zc + "' and ZC_LX='收入' and fpfw ='个人')";

                reader = null;
                Global.GetReaders(sSQL, ref conn, ref reader);
                try
                {
                    while (reader.Read())
                    {
                        string xmbm = reader.GetString(1);
                        string zrzx = reader.GetString(2);
                        string sFpyj = reader.GetString(3);

                        string tmpFpyjbl = Global.GetSingValue(" select sjly from " + str_t_fpyj + " where bm = '" + EscapeSqlText(sFpyj) + "' and lx ='个人分配依据'");
                        // A workload-based basis passes the center's 收入分配依据 rows to Copy_fpyj_R.
                        // The sum query ends with a trailing and, which Copy_fpyj_R extends. Any
                        // other source goes to Get_fpyj_special_R.
                        if ("按工作(受益)量分配" == tmpFpyjbl)
                        {
                            string aSQL = " select * from " + str_t_hssj_R + " where type = '收入分配依据' and zrzx='" + EscapeSqlText(zrzx) + "' and xmbm='" + EscapeSqlText(sFpyj) + "'";
                            string alSQL = " select sum(sj) from " + str_t_hssj_R + " where type = '收入分配依据' and xmbm='" + EscapeSqlText(sFpyj) + "' and ";
                            Copy_fpyj_R(aSQL, alSQL, xmbm);
                        }
                        else
                        {
                            Get_fpyj_special_R(tmpFpyjbl, sFpyj, zrzx, xmbm);
                        }
                    }
                }
                catch (OleDbException ex)
                {
                    Global.ShowSqlError(ex);
                }
                finally
                {
                    reader.Close();
                }
            }


            str = "正在处理<个人>收入\n";
            str += "计算分配系数......";
            dPro.ShowText(str);
            // CalcuZS runs on str_rt_fpR before the update below, which divides by its zs column.
            CalcuZS(str_rt_fpR, "R");

            // Each basis row's share is its amount over zs; for example, 30 over 120 gives 0.25.
            // Rows whose zs is missing or not above 1e-10 keep their earlier fpyjbl, which avoids
            // dividing by zero.
            sSQL = " update " + str_rt_fpR + " set fpyjbl = yssj / zs where zs is not null and zs > 1e-10 ";
            Global.ExecuteSQL(sSQL);

            // Walks every person row of str_rt_R, merged str_rt_R100 rows included, to set its
            // combined basis ratio.
            sSQL = " select xmbm , zrzx, rygh from " + Global.str_rt_R;
            reader = null;
            Global.GetReaders(sSQL, ref conn, ref reader);
            try
            {
                while (reader.Read())
                {
                    string xmbm = reader.GetString(0);
                    string zrzx = reader.GetString(1);
                    string rygh = reader.GetString(2);

                    ArrayList aTMP_FPYJBL = new ArrayList();
                    ArrayList aTMP_BL = new ArrayList();
                    // Fetches the person-scope bases set for this item and center, with a weight
                    // for each in the same order.
                    Get_fpyj_bl_from_FPYJBL(xmbm, zrzx, "个人", aTMP_FPYJBL, aTMP_BL);
                    if (aTMP_FPYJBL.Count > 0)
                    {
                        // The combined ratio is the weighted sum of the person's per-basis shares.
                        // Shares 0.25 and 0.1 with weights 0.6 and 0.4 give 0.15 + 0.04 = 0.19.
                        // With no bases, the row keeps its current fpyjbl, which is 1 for rows
                        // inserted above.
                        double dTmp = 0.0;
                        for (int i = 0; i < aTMP_FPYJBL.Count; i++)
                            dTmp += Global.GetSingValueDouble(" Select fpyjbl from " + Global.str_rt_fpR + " where zrzx='" + EscapeSqlText(zrzx) + "' and rygh='" + EscapeSqlText(rygh) + "' and fpyj='" + EscapeSqlText(Convert.ToString(aTMP_FPYJBL[i])) + "' and xmbm='" + EscapeSqlText(xmbm) + "'")
                                * Convert.ToDouble(aTMP_BL[i]);

                        // The update covers every row of this item, center and person. A
                        // combination read more than once is simply written again with the same
                        // value.
                        Global.ExecuteSQL(" update " + str_rt_R + " set fpyjbl=(" + dTmp + ") where xmbm ='" + EscapeSqlText(xmbm) + "' and zrzx='" + EscapeSqlText(zrzx) + "' and rygh ='" + EscapeSqlText(rygh) + "' ");
                    }
                }
            }
            catch (OleDbException ex)
            {
                Global.ShowSqlError(ex);
            }
            finally
            {
                reader.Close();
            }

            //更新明细数据
            str = "正在处理<个人>收入\n";
            str += "计算分配数据......";
            dPro.ShowText(str);
            // Final amount: yssj 1000 with gdbl 0.35 and fpyjbl 0.19 gives sj 66.5, while a row
            // left at gdbl 0 gets 0.
            sSQL = " update " + str_rt_R + " set sj = yssj *gdbl*fpyjbl ";
            Global.ExecuteSQL(sSQL);

            // The connection opened at the start has served every reader in this method and is
            // closed here.
            conn.Close();
        }

    }
	
}
