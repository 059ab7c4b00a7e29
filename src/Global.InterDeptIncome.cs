/*
 * Spreads inter-department transfer income first to responsibility centers and then to individual
 * staff, keeping intermediate results in the working tables str_rt_K, str_rt_R and str_rt_fpR and
 * final results in str_t_sr_R. ProcessSR_KJZY drives the whole sequence. It rebuilds the
 * department rows per report, merges stored personal rows, expands each department row to every
 * staff member of its center, fills fixed ratios and allocation-basis ratios, computes amounts and
 * writes them back. The Get_fpyj_bl_from_* readers fill parallel lists of basis codes and
 * fractional ratios for one item and center, each on its own connection. Get_fpyj_special_K routes
 * special basis types, and the income variant inserts per-center basis totals into str_rt_fpK. All
 * of them filter by Global.str_zc and read table names from Global.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Security.Cryptography;
using System.Collections;
using System.Runtime.InteropServices;

using Microsoft.Office.Interop.Owc11;
using System.Text;
using DevExpress.XtraGrid.Columns;
using System.Data.SqlClient;
using DevExpress;
using DevExpress.XtraGrid;
using System.Management;
using ICSharpCode.SharpZipLib.Zip;
using DevExpress.XtraEditors;
namespace VELRETRO
{
    /// <summary>
    /// 全局数据库信息
    /// </summary>
    public partial class Global
    {
        /// <summary>
        /// 收入分配处理
        /// </summary>
        private static bool ProcessSR_KJZY(ArrayList aBG, FormProgressNew dPro)
        {
            // Returns false once any transfer item lacks an individual income allocation basis,
            // after showing each such message once through dPro. Otherwise it runs the full
            // personal pipeline and returns true. alissue holds those messages without duplicates.
            ArrayList alissue = new ArrayList();
            string str_Bgly = null;
            //首先处理【科室收入】
            string sql = " delete from " + Global.str_rt_K;
            // str_rt_K is emptied before the loop, so the department rows come only from the
            // reports in aBG for this run.
            ExecuteSQL(sql);
            //科间转移收入
            ArrayList alstr_xmbm = new ArrayList();
            // Each entry is the item code and the center code joined by an underscore. The loop
            // below splits at the first underscore, so "A01_Z3" gives item "A01" and center "Z3".
            sql = " select xmbm+'_'+zrzx from " + Global.str_t_kjzy_sr;
            FillArray(alstr_xmbm, sql);
            //计算科间转移收入
            foreach (CBGCL cc in aBG)
            {
                // A report is processed when its type is "R" or its number is "*1" or "*11". A
                // type "X" report numbered "*11" is kept; a type "X" report numbered "*2" is
                // skipped.
                if ((cc.m_sType != "R") && (cc.m_sBH != "*1" && cc.m_sBH != "*11")) continue;   //不是要处理的表格
                str_Bgly = "正在处理<科间转移>收入\n" + cc.m_sBH + "  " + cc.m_sBM + "  时间：" + cc.m_sDate;
                dPro.ShowText(str_Bgly);
                for (int i = 0; i < alstr_xmbm.Count; i++)
                {
                    string str_temp = alstr_xmbm[i].ToString();

                    string str_xmbm = str_temp.Substring(0, str_temp.IndexOf("_"));
                    string str_xmnm = GetSingValue("select nbbm from " + Global.str_t_sr_xm + " where dm='" + str_xmbm + "'");


                    string str_zrzx = str_temp.Substring(str_temp.IndexOf("_") + 1);
                    string str_zrzxnm = GetSingValue("select nbbm from " + Global.str_t_zrzx + " where bm='" + str_zrzx + "'");
                    // The item's income for the month is summed from both str_t_hssj_R and
                    // str_t_hssj_K. The substring(DateTime,1,6) filter means m_sDate is compared
                    // with the first six characters of DateTime.
                    double db_xmsr = GetSingValueDouble(" select sum(sj) from " + Global.str_t_hssj_R + " where xmbm='" + str_xmbm + "' and  substring(DateTime,1,6)='" + cc.m_sDate + "' and bgly='" + cc.m_sBH + "'");
                    db_xmsr += GetSingValueDouble(" select sum(sj) from " + Global.str_t_hssj_K + " where xmbm='" + str_xmbm + "' and  substring(DateTime,1,6)='" + cc.m_sDate + "' and bgly='" + cc.m_sBH + "'");
                    // A center/item pair is written only if it has an individual income basis.
                    // Otherwise a message is queued and nothing is inserted for that pair.
                    string str_fpyjbm = GetSingValue("select fpyj_bm from " + Global.str_t_fpyjbl + " where zrzx_bm ='" + str_zrzx + "' and xm_bm='" + str_xmbm + "' and zc_lx='收入' and fpfw='个人'");
                    if (str_fpyjbm != "")
                    {
                        // The values follow the column order read back later (xmbm, xmnm, zrzx,
                        // zrzxnm, datetime, bgly, yssj, gdbl, fpyjbl, sj). Income goes into yssj,
                        // both ratios start at 1 and sj starts at 0.
                        sql = " insert into " + Global.str_rt_K + " values('" + str_xmbm + "','" + str_xmnm+ "','" + str_zrzx + "','" + str_zrzxnm+ "','" + cc.m_sDate + "','" + cc.m_sBH + "'," + db_xmsr + ",1,1,0)";
                        // A -1 result is treated as an existing row for the same key, and the
                        // income is added to it instead. For example, 100 already stored plus 50
                        // gives yssj 150.
                        if (ExecuteSQL(sql) == -1) //数据已经存在
                        {
                            sql = " update " + Global.str_rt_K + " set yssj = yssj+(" + db_xmsr + ") where xmbm='" + str_xmbm +
                                "' and zrzx='" + str_zrzx + "'  and substring(DateTime,1,6)='" + cc.m_sDate + "' and bgly='" + cc.m_sBH + "'";
                            ExecuteSQL(sql);
                        }
                    }
                    else
                    {
                        string str_temp_2 = "责任中心：" + str_zrzx + ",项目：" + str_xmbm + " 没有收入分配依据";
                        if (alissue.IndexOf(str_temp_2) == -1) alissue.Add(str_temp_2);
                    }

                    //清空行表
                    sql = " delete from " + Global.str_rt_R + " where  xmbm='" + str_xmbm + "' and  substring(DateTime,1,6)='" + cc.m_sDate + "' and bgly='" + cc.m_sBH + "'";
                    ExecuteSQL(sql);
                }
            }

            // Stops before any personal table is changed, so a missing basis leaves str_t_sr_R
            // untouched.
            if (alissue.Count > 0)
            {
                for (int i = 0; i < alissue.Count; i++) dPro.ShowText(alissue[i].ToString());
                return false;
            }

            //并桶科室数据
            OleDbConnection cn = ConnectDB();

            str_Bgly = "正在处理<个人>收入  ";

            //处理小数精度
            str_Bgly += "小数精度......";
            dPro.ShowText(str_Bgly);
            // Rounds whatever remains in str_rt_R before it is merged with the stored rows.
            Process_XSJD_R_sr(Global.str_rt_R);


            // Stored personal rows for every report still present in str_rt_R are pulled back into
            // str_rt_R and then deleted from str_t_sr_R. The grouping below can then fold old and
            // new rows together without duplicating them.
            sql = " insert into " + Global.str_rt_R + " (xmbm,xmnm,zrzx,zrzxnm,rygh,rynm,datetime,bgly,yssj,gdbl,fpyjbl,sj) select xmbm,xmnm,zrzx,zrzxnm,rygh,rynm,datetime,bgly,yssj,gdbl,fpyjbl,sj from " + Global.str_t_sr_R + " where bgly in (select distinct bgly from " + Global.str_rt_R + ")";
            ExecuteSQL(sql);
            sql = " delete  from " + Global.str_t_sr_R + " where bgly in (select distinct bgly from " + Global.str_rt_R + ")";
            ExecuteSQL(sql);

            // Merges rows per item, center, person, month and report: amounts are summed and
            // ratios averaged. For example, yssj 100 and 50 with gdbl 0.4 and 0.6 become yssj 150
            // and gdbl 0.5. The name columns are not carried over by this insert.
            sql = " insert into " + Global.str_t_sr_R + "(xmbm,zrzx,rygh,datetime,bgly,yssj,gdbl,fpyjbl,sj)  select xmbm,zrzx,rygh,datetime,bgly,sum(yssj),avg(gdbl),avg(fpyjbl),sum(sj)  from " + Global.str_rt_R + " group by xmbm,zrzx,rygh,datetime,bgly ";
            ExecuteSQL(sql);
            // str_rt_R is cleared here so it can be rebuilt per person from the department rows.
            sql = " delete from " + Global.str_rt_R;
            ExecuteSQL(sql);



            // Staff are matched to their center by name (a.zrzx = b.mc). Staff whose center name
            // has no match are dropped by the bm is not null condition.
            string str_temp_zrzx_ry = " select gh as rygh,bm as zrzx, a.nbbm as rynm from " + Global.str_t_rydy + " a left outer join " + Global.str_t_zrzx + " b on a.zrzx = b.mc where bm is not null ";

            string str_temp_zrzx_ry_sr_kk = " select * from " + Global.str_rt_K;

            //生成人员的收入表
            string str_temp_ry_sr = " select d.xmbm as xmbm, d.xmnm as xmnm, d.zrzx as zrzxbm,d.zrzxnm as zrzxnm,c.rygh as rygh,c.rynm as rynm,datetime,bgly,yssj,gdbl,fpyjbl,sj  from (" + str_temp_zrzx_ry + ") as c left outer join (" + str_temp_zrzx_ry_sr_kk + ") as d on c.zrzx=d.zrzx ";

            // Every staff member gets a copy of each department row of their center, carrying the
            // full department yssj and the ratios of 1 from str_rt_K. A center with 3 staff and 2
            // items therefore yields 6 rows. Staff of centers with no department row are excluded
            // by e.zrzxbm is not null.
            sql = " insert into " + Global.str_rt_R + " (xmbm,  xmnm,  zrzx, zrzxnm, rygh, rynm,datetime,bgly, yssj,gdbl,fpyjbl,sj ) select * from (" + str_temp_ry_sr + ") as e where e.zrzxbm is not null";
            ExecuteSQL(sql);


            //填充分配数据个人的固定比例
            str_Bgly = "正在处理<个人>收入\n";
            str_Bgly += "处理固定比例......";
            dPro.ShowText(str_Bgly);

            // Pairs without a fixed ratio row are not returned, so their gdbl keeps the value 1
            // copied from str_rt_K.
            sql = " SELECT DISTINCT " + Global.str_rt_R + ".XMBM + '  ' + " + Global.str_rt_R + ".ZRZX AS Expr1, " + Global.str_rt_R + ".XMBM, " + Global.str_rt_R + ".ZRZX, " + Global.str_t_fpbl + ".BL FROM " + Global.str_rt_R + " LEFT OUTER JOIN " + Global.str_t_fpbl + " ON " + Global.str_rt_R + ".XMBM = " + Global.str_t_fpbl + ".XM_BM AND " + Global.str_rt_R + ".ZRZX = " + Global.str_t_fpbl + ".ZRZX_BM WHERE (" + Global.str_t_fpbl + ".BL IS NOT NULL and zc_bh='" + Global.str_zc + "' and ZC_LX='收入' and fpfw ='个人')";
            OleDbDataReader bg = null;

            GetReaders(sql, ref cn, ref bg);
            try
            {
                while (bg.Read())
                {
                    string xmbm = bg.GetString(1);
                    string zrzx = bg.GetString(2);
                    // BL is stored as a percentage, so 40 becomes 0.4.
                    double dBL = bg.GetDouble(3) / 100;
                    sql = " update " + Global.str_rt_R + " set gdbl = " + dBL + " where xmbm='" + xmbm + "' and zrzx='" + zrzx + "' ";
                    ExecuteSQL(sql);
                }
            }
            catch (OleDbException e)
            {
                ShowSqlError(e);
            }
            finally
            {
                bg.Close();
            }

            //填充分配依据的比例
            //填充分配系数
            str_Bgly = "正在处理【个人】收入\n";
            str_Bgly += "处理分配依据......";
            dPro.ShowText(str_Bgly);
            // The first column is only a concatenated key that makes DISTINCT work per item,
            // center and basis. Columns 1 to 3 are the values actually used.
            sql = "SELECT distinct " + str_rt_R + ".XMBM+ " + str_rt_R + ".ZRZX+ " + Global.str_t_fpyjbl + ".FPYJ_BM, " + str_rt_R + ".XMBM, " + str_rt_R + ".ZRZX, " + Global.str_t_fpyjbl + ".FPYJ_BM  FROM "
             + str_rt_R + " LEFT OUTER JOIN " + Global.str_t_fpyjbl + " ON " + str_rt_R + ".XMBM = " + Global.str_t_fpyjbl + ".XM_BM AND " + str_rt_R + ".ZRZX" +
             " = " + Global.str_t_fpyjbl + ".ZRZX_BM  WHERE (" + Global.str_t_fpyjbl + ".BL IS NOT NULL and zc_bh='" + Global.str_zc + "' and ZC_LX='收入' and fpfw ='个人')";
            bg = null;
            GetReaders(sql, ref cn, ref bg);
            try
            {
                while (bg.Read())
                {
                    string xmbm = bg.GetString(1);
                    string zrzx = bg.GetString(2);
                    string fpyj_bm = bg.GetString(3);


                    //分配依据取数
                    string fpyjly = GetSingValue(" select sjly from " + str_t_fpyj + " where bm = '" + fpyj_bm + "' and lx ='个人分配依据'");

                    // For workload-based bases, Copy_fpyj_R receives a detail query for this
                    // center and a sum query. The sum query ends with "and ", leaving a condition
                    // to be appended. Every other type goes to Get_fpyj_special_R.
                    if (fpyjly == "按工作(受益)量分配")    //系数文件
                    {
                        string str_temp_1 = " select * from " + str_t_hssj_R + " where type = '收入分配依据' and zrzx='" + zrzx + "' and xmbm='" + fpyj_bm + "'";
                        string str_temp_2 = " select sum(sj) from " + str_t_hssj_R + " where type = '收入分配依据' and xmbm='" + fpyj_bm + "' and ";
                        Copy_fpyj_R(str_temp_1, str_temp_2, xmbm);
                    }
                    else
                    {
                        Get_fpyj_special_R(fpyjly, fpyj_bm, zrzx, xmbm);
                    }
                }

            }
            catch (OleDbException e)
            {
                ShowSqlError(e);
            }
            finally
            {
                bg.Close();
            }


            //填充分配系数

            str_Bgly = "正在处理【个人】收入\n";
            str_Bgly += "计算分配系数......";
            dPro.ShowText(str_Bgly);

            // CalcuZS fills the total zs in str_rt_fpR. A person's share is yssj / zs, for example
            // 30 / 120 = 0.25. Rows whose total is not above 1e-10 are left unchanged, which
            // avoids dividing by zero.
            CalcuZS(str_rt_fpR, "R");//计算分配依据的总系数
            sql = " update " + str_rt_fpR + " set fpyjbl = yssj / zs where zs is not null and zs > 1e-10 ";
            ExecuteSQL(sql);
            //开始计算rygh科室   xmbm

            sql = " select xmbm , zrzx, rygh from " + Global.str_rt_R;
            bg = null;
            GetReaders(sql, ref cn, ref bg);
            try
            {
                while (bg.Read())
                {
                    string xmbm = bg.GetString(0);
                    string zrzx = bg.GetString(1);
                    string rygh = bg.GetString(2);


                    ArrayList alfpyjbm = new ArrayList();
                    ArrayList alfpyjbl = new ArrayList();
                    // The cost type here comes from Global.m_strFpyjZCLX, not from a literal
                    // income type.
                    Get_fpyj_bl_from_FPYJBL(xmbm, zrzx, "个人", alfpyjbm, alfpyjbl);
                    // Rows whose item and center have no basis keep the fpyjbl of 1 copied from
                    // the department row.
                    if (alfpyjbm.Count <= 0) continue;
                    double db_fpyjbl = 0;
                    for (int i = 0; i < alfpyjbm.Count; i++)
                    {
                        // For bases A (weight 0.6) and B (weight 0.4), with the person's shares
                        // 0.25 and 0.5, the result is 0.6*0.25 + 0.4*0.5 = 0.35.
                        db_fpyjbl = db_fpyjbl + GetSingValueDouble(" Select fpyjbl from " + Global.str_rt_fpR + " where zrzx='" + zrzx + "' and rygh='" + rygh + "' and fpyj='" + alfpyjbm[i] + "' and xmbm='" +xmbm + "'")
                            * Convert.ToDouble(alfpyjbl[i]);
                    }
                    sql = " update " + Global.str_rt_R + " set fpyjbl=" + db_fpyjbl + " where xmbm ='" + xmbm + "' and zrzx='" + zrzx + "' and rygh ='" + rygh + "' ";
                    ExecuteSQL(sql);
                }
            }
            catch (OleDbException e)
            {
                ShowSqlError(e);
            }
            finally
            {
                bg.Close();
            }

            str_Bgly = "正在处理【个人】收入\n";
            str_Bgly += "计算分配数据......";
            dPro.ShowText(str_Bgly);

            //具体计算分配数据
            sql = " update " + Global.str_rt_R + " set sj = yssj *gdbl*fpyjbl ";
            ExecuteSQL(sql);
            //处理小数精度
            str_Bgly = "正在处理【个人】收入\n";
            str_Bgly += "小数精度......";
            dPro.ShowText(str_Bgly);
            // Rounding runs a second time because sj was just recomputed from products of
            // fractions.
            Process_XSJD_R_sr(Global.str_rt_R);


            // select * depends on str_rt_R's column order matching the listed target columns.
            sql = " insert into " + str_t_sr_R + "(xmbm,xmnm,zrzx,zrzxnm,rygh,rynm,datetime,bgly,yssj,gdbl,fpyjbl,sj)  select *  from " + str_rt_R;
            ExecuteSQL(sql);

            // Closes the connection shared by the readers; each reader was already closed in its
            // finally block.
            cn.Close();

            return true;
        }

        /// <summary>
        /// 处理辅助分配取数
        /// </summary>
        private static void Get_fpyj_bl_from_FPYJBL_FZ(string fpfw, Hashtable htfpyj, Hashtable htbl)
        {
            // The key is the item code, " z", then the center code, for example "A01 zZ3". htfpyj
            // and htbl use the same key for parallel lists of basis codes and fractional ratios.
            string sql = " select xm_bm+' z'+zrzx_bm,fpyj_bm, bl from " + Global.str_t_fpyjbl + " where zc_bh='" + Global.str_zc + "' and zc_lx='辅助'  and fpfw = '" + fpfw + "'";
            OleDbConnection bycn = null;
            OleDbDataReader bg = null;

            GetReaders(sql, ref bycn, ref bg);
            // Any exception ends the read quietly, leaving the hashtables with whatever rows were
            // read before it.
            try
            {
                while (bg.Read())
                {
                    string str_select = bg.GetString(0);
                    // The first row seen for a key creates both lists, so later rows with that key
                    // append to the same pair.
                    if (htfpyj[str_select] == null)
                    {
                        ArrayList alfpyjbm = new ArrayList();
                        ArrayList alfpyjbl = new ArrayList();
                        htfpyj[str_select] = alfpyjbm;
                        htbl[str_select] = alfpyjbl;
                    }
                    ((ArrayList)htfpyj[str_select]).Add(bg.GetString(1));
                    ((ArrayList)htbl[str_select]).Add(bg.GetDouble(2) / 100);
                }
            }
            catch
            {
            }

            // Reader and connection are closed after the try block rather than in a finally block.
            bg.Close();
            bycn.Close();
        }
        /// <summary>
        /// 处理辅助分配取数
        /// </summary>
        /// <param name="fpyj"></param>
        /// <param name="bl"></param>
        private static void Get_fpyj_bl_from_FPYJBL_FZ(string xm, string zrzx, string fpfw, ArrayList fpyj, ArrayList bl)
        {
            // Both lists are cleared first, so callers can reuse them. Index i of fpyj always
            // pairs with index i of bl.
            fpyj.Clear();
            bl.Clear();
            string sql = " select fpyj_bm, bl from " + Global.str_t_fpyjbl + " where zc_bh='" + Global.str_zc + "' and zc_lx='辅助' and zrzx_bm='" + zrzx + "' and xm_bm='" + xm + "'  and fpfw = '" + fpfw + "'";
            OleDbConnection bycn = null;
            OleDbDataReader bg = null;

            GetReaders(sql, ref bycn, ref bg);
            try
            {
                while (bg.Read())
                {
                    fpyj.Add(bg.GetString(0));
                    // Percent becomes a fraction: 25 is stored as 0.25.
                    bl.Add(bg.GetDouble(1) / 100);
                }
            }
            catch
            {
            }

            bg.Close();
            bycn.Close();
        }


        /// <summary>
        /// 处理AS资源核算
        /// </summary>
        /// <param name="fpyj"></param>
        /// <param name="bl"></param>
        private static void Get_fpyj_bl_from_FPYJBL_JJXY(string xm, string zrzx, string fpfw, ArrayList fpyj, ArrayList bl)
        {
            fpyj.Clear();
            bl.Clear();
            // Same as the auxiliary reader but for the theoretical collaborative cost type
            // ('理论协同成本').
            string sql = " select fpyj_bm, bl from " + Global.str_t_fpyjbl + " where zc_bh='" + Global.str_zc + "' and zc_lx='理论协同成本' and zrzx_bm='" + zrzx + "' and xm_bm='" + xm + "'  and fpfw = '" + fpfw + "'";
            OleDbConnection bycn = null;
            OleDbDataReader bg = null;
            GetReaders(sql, ref bycn, ref bg);
            try
            {
                while (bg.Read())
                {
                    fpyj.Add(bg.GetString(0));
                    bl.Add(bg.GetDouble(1) / 100);
                }
            }
            catch
            {
            }

            bg.Close();
            bycn.Close();
        }

        /// <summary>
        /// 科室核算
        /// </summary>
        /// <param name="fpyj"></param>
        /// <param name="bl"></param>
        private static void Get_fpyj_bl_from_KNZY(string xm, string zrzx, string xmlx, ArrayList fpyj, ArrayList bl)
        {
            fpyj.Clear();
            bl.Clear();
            // Reads str_t_knzy instead of str_t_fpyjbl. It matches on item type (xm_lx) rather
            // than item code and uses the expenditure type ('支出').
            string sql = " select fpyj_bm, bl from " + Global.str_t_knzy + " where zc_bh='" + Global.str_zc + "' and zc_lx='支出' and zrzx_bm='" + zrzx + "' and xm_lx='" + xmlx + "'";
            OleDbConnection bycn = null;
            OleDbDataReader bg = null;

            GetReaders(sql, ref bycn, ref bg);
            try
            {
                while (bg.Read())
                {
                    fpyj.Add(bg.GetString(0));
                    bl.Add(bg.GetDouble(1) / 100);
                }
            }
            catch
            {
            }

            bg.Close();
            bycn.Close();
        }

        /// <summary>
        /// 处理普通人员
        /// </summary>
        /// <param name="fpyj"></param>
        /// <param name="bl"></param>
        private static void Get_fpyj_bl_from_FPYJBL(string xm, string zrzx, string fpfw, ArrayList fpyj, ArrayList bl)
        {
            fpyj.Clear();
            bl.Clear();
            // Rows are matched on item code, center and scope, with the cost type taken from
            // Global.m_strFpyjZCLX.
            string sql = " select fpyj_bm, bl from " + Global.str_t_fpyjbl + " where zc_bh='" + Global.str_zc + "' and zc_lx='" + Global.m_strFpyjZCLX + "' and zrzx_bm='" + zrzx + "' and xm_bm='" + xm + "' and fpfw='" + fpfw + "'";
            OleDbConnection bycn = null;
            OleDbDataReader bg = null;

            GetReaders(sql, ref bycn, ref bg);
            try
            {
                while (bg.Read())
                {
                    fpyj.Add(bg.GetString(0));
                    bl.Add(bg.GetDouble(1) / 100);
                }
            }
            catch
            {
            }

            bg.Close();
            bycn.Close();
        }
        /// <summary>
        /// 没有取到数据
        /// </summary>
        /// <param name="yjlx"></param>
        /// <param name="fpyj"></param>
        /// <param name="xm"></param>
        /// <returns></returns>
        private static bool Get_fpyj_special_K(string yjlx, string fpyj, string xm)//科室
        {
            // Types other than the two listed do nothing and return true.
            bool issurebl = true;
            switch (yjlx)
            {
                case "按收入分配":
                    issurebl = Get_fpyj_special_sr_K(fpyj, xm);
                    break;
                case "按人数分配":
                    issurebl = Get_fpyj_special_rs_K(fpyj, xm);
                    break;
            }
            return issurebl;
        }

        /// <summary>
        /// 特殊分配收入
        /// </summary>
        /// <param name="fpyj"></param>
        /// <param name="xm"></param>
        /// <returns></returns>
        private static bool Get_fpyj_special_sr_K(string fpyj, string xm)
        {
            // issurebl is never changed below, so this method always returns true.
            bool issurebl = true;

            string sql = null;

            //取分配依据体系
            string lx = GetSingValue(" select lx from " + str_t_fpyj + " where bm='" + fpyj + "'");
            // The basis row gives its type (lx), its staff categories (ryfl) and its condition
            // text (tj).
            string ryfl = GetSingValue(" select ryfl from " + str_t_fpyj + " where bm='" + fpyj + "'");
            string tj = GetSingValue(" select tj from " + str_t_fpyj + " where bm='" + fpyj + "'");



            // Builds a clause like "where ( 1=2 or CBFL='a' or CBFL='b')". The 1=2 term is false,
            // so only the listed categories match, and an empty ryfl matches nothing. Each code is
            // mapped to its name through str_t_sxdy. The loop relies on GetCodeFromTextTruncat
            // shortening ryfl.
            string str_temp_selectcbfl = " where ( 1=2 ";
            while (ryfl.Length > 0)
            {
                string str_cbfl_dm = GetCodeFromTextTruncat(ref ryfl, ",");
                str_temp_selectcbfl += " or CBFL ='" + GetSingValue(" Select mc from " + Global.str_t_sxdy + " where dxlx='员工角色' and sxlx='成本分类' and dm='" + str_cbfl_dm + "'") + "'";
            }
            str_temp_selectcbfl += ") ";

            OleDbConnection cn = null;


            cn = ConnectDB();

            // Only department-level bases produce rows; for any other type the method just opens
            // and closes a connection.
            if (lx == "科室分配依据")
            {
                //与【原始数据.科室费用表】中的【科室】对照找到【责任中心】，然后按【责任中心分配依据】计算
                 if (tj.IndexOf("参与分配的总收入") != -1)
                {
                    string str_temp_1 = " select bm ,gh,a.cbfl from " + Global.str_t_rydy + " a left outer join " + Global.str_t_zrzx + " b on a.zrzx=b.mc ";
                    string str_temp_2 = " select zrzx,rygh, sum(sj) as sumsj from " + Global.str_t_sr_R + " group by zrzx,rygh ";
                    sql = "select zrzx,rygh,sumsj,cbfl from (" + str_temp_2 + ") as c left outer join (" + str_temp_1 + ") as d  on d.bm =c.zrzx and d.gh = c.rygh ";
                    sql = "select zrzx,sum( sumsj) kssj from (" + sql + ") as e  " + str_temp_selectcbfl + " group by zrzx "; //注意,科室为空
                }
                else if (tj.IndexOf("参与分配的净收入") != -1)
                {
                    string str_temp_1 = " select bm ,gh,a.cbfl from " + Global.str_t_rydy + " a left outer join " + Global.str_t_zrzx + " b on a.zrzx=b.mc ";
                    string str_temp_2 = " select zrzx,rygh, sum(sj) as sumsj from " + Global.str_t_sr_R + " group by zrzx,rygh ";
                    string str_temp_3 = " select * from " + Global.str_t_cyry_zc + " where xm_bm ='" + xm + "'";
                    sql = "select zrzx,rygh,sumsj,cbfl,sfcy,jsxs from (" + str_temp_2 + ") as c left outer join (" + str_temp_1 + ") as d  on d.bm =c.zrzx and d.gh = c.rygh left join (" + str_temp_3 + ") as cc on cc.zrzx_bm =c.zrzx and cc.ry_gh = c.rygh ";
                    sql = "select zrzx,sum( sumsj*sfcy*jsxs) kssj from (" + sql + ") as e " + str_temp_selectcbfl + " group by zrzx "; //注意,科室为空
                }
                else  //取分配依据第二列的科室
                {
                    string[] str_x;
                    // Otherwise tj is taken as item codes separated by ';' with its last character
                    // dropped. For example, "A01;A02;" becomes ('A01','A02',''), and the trailing
                    // '' closes the list.
                    string str_y = tj.Length > 0 ? tj.Substring(0, tj.Length - 1) : tj;
                    str_x = str_y.Split(';');
                    string str_xmbm_stand = " (";
                    for (int i = 0; i < str_x.Length; i++) str_xmbm_stand = str_xmbm_stand + "'" + str_x[i] + "',";
                    str_xmbm_stand = str_xmbm_stand + "'')";
                    string str_temp_1 = " select bm ,gh,a.cbfl from " + Global.str_t_rydy + " a left outer join " + Global.str_t_zrzx + " b on a.zrzx=b.mc ";
                    string str_temp_2 = " select zrzx,rygh, sum(sj) as sumsj from " + Global.str_t_sr_R + " where xmbm in " + str_xmbm_stand + " group by zrzx,rygh ";
                    sql = "select zrzx,rygh,sumsj,cbfl from (" + str_temp_2 + ") as c left outer join (" + str_temp_1 + ") as d  on d.bm =c.zrzx and d.gh = c.rygh ";
                    sql = "select zrzx,sum( sumsj) kssj from (" + sql + ") as e  " + str_temp_selectcbfl + " group by zrzx ";
                }
                // db is the total across all centers and becomes the denominator stored with every
                // center's row.
                double db = GetSingValueDouble(" select cast(sum(f.kssj) as float ) from (" + sql + ") as f");

                //插入科室的分配依据数据
                OleDbDataReader bg = null;
                GetReaders(sql, ref cn, ref bg);
                try
                {
                    while (bg.Read())
                    {
                        string zrzx = bg.GetString(0);
                        double kssj = bg.GetDouble(1);

                        // Each center gets one row: item, center, basis, center amount, grand
                        // total, 1 and '##'.
                        sql = " insert into " + str_rt_fpK + " values('" + xm + "','" + zrzx + "','" + fpyj + "'," + kssj + "," + db + ",1,'##')";
                        ExecuteSQL(sql);
                    }
                }
                catch (OleDbException e)
                {
                    ShowSqlError(e);
                }
                finally
                {
                    bg.Close();
                }
            }


            // The connection opened above is closed whether or not the type produced rows.
            cn.Close();



            return issurebl;
        }
    }
}
