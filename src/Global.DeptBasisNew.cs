/*
 * Builds the allocation-basis quantities for departments and individuals in SQL work tables, then
 * turns them into per-person distribution ratios for indirect-benefit cost. Get_fpyj_special_NEW
 * clears one result table and, for each basis code in m_htFPYJ_lx that is not workload-typed,
 * routes it by basis type to an income or headcount routine. The income and headcount routines
 * read the basis definition from str_t_fpyj and insert one quantity row per responsibility center.
 * ProcessZC_JJXY_R runs the individual variant, combines those quantities with the configured
 * basis ratios, and writes normalized ratios and amounts into str_rt_R_FZ. All SQL is built as
 * text, so values are passed through EscapeSqlLiteral.
 */
using System;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;

using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Registrator;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Layout;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraBars;
using DevExpress.XtraTreeList;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.Utils.Win;
using System.Data;



namespace VELRETRO
{
    public partial class Global
    {
        /// <summary>
        /// Makes a value usable inside a single-quoted SQL literal by doubling each quote, so
        /// O'Brien becomes O''Brien; null gives an empty literal rather than an exception.
        /// </summary>
        private static string EscapeSqlLiteral(object value)
        {
            if (value == null)
                return "";
            return value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Each branch deletes every row of its result table before refilling it, so repeated runs
        /// do not accumulate rows; an lx other than the two handled values does nothing. In
        /// m_htFPYJ_lx the key is the basis code and the value is its type name.
        /// </summary>
        public static void  Get_fpyj_special_NEW(string lx, string tb_cyry)
        {
            string strsql;
            if (lx == "科室")
            {
                strsql = " delete from " + str_rt_fpK_gzl;
                ExecuteSQL(strsql);
                System.Collections.IDictionaryEnumerator ide = m_htFPYJ_lx.GetEnumerator();
                while (ide.MoveNext())
                {
                    // Workload-typed bases get no rows here; only the other types produce
                    // quantities in this pass.
                    if (ide.Value.ToString() == "按工作(受益)量分配")
                    {
                        
                    }
                    else
                        Get_fpyj_special_K_NEW(ide.Value.ToString(), ide.Key.ToString(), tb_cyry);
                }
              
            }
            else if (lx == "个人")
            {
                strsql = " delete from " + str_rt_fpR_gzl;
                ExecuteSQL(strsql);
                System.Collections.IDictionaryEnumerator ide = m_htFPYJ_lx.GetEnumerator();
                while (ide.MoveNext())
                {
                    if (ide.Value.ToString() == "按工作(受益)量分配")
                    {
                    }
                    else
                        Get_fpyj_special_R_NEW(ide.Value.ToString(), ide.Key.ToString(), tb_cyry);
                }
             
            }

        }

        /// <summary>
        /// Only the income and headcount types produce rows; any other type name falls through and
        /// still returns true with nothing inserted.
        /// </summary>
        private static bool Get_fpyj_special_K_NEW(string yjlx, string fpyj, string tb_cyry)
        {
            bool result = true;
            switch (yjlx)
            {
                case "按收入分配":
                    result = Get_fpyj_special_sr_K_NEW(fpyj, tb_cyry);
                    break;
                case "按人数分配":
                    result = Get_fpyj_special_rs_K_NEW(fpyj, tb_cyry);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Builds department income per responsibility center for one basis code and appends it to
        /// str_rt_fpK_gzl. The three reads from str_t_fpyj give the basis kind (lx), the
        /// comma-separated staff categories (ryfl) and the condition text (tj).
        /// </summary>
        private static bool Get_fpyj_special_sr_K_NEW(string fpyj, string tb_cyry)
        {
            bool result = true;
            string strsql = null;

            string yjlx = GetSingValue(" select lx from " + str_t_fpyj + " where bm='" + EscapeSqlLiteral(fpyj) + "'");
            string ryfl = GetSingValue(" select ryfl from " + str_t_fpyj + " where bm='" + EscapeSqlLiteral(fpyj) + "'");
            string tj = GetSingValue(" select tj from " + str_t_fpyj + " where bm='" + EscapeSqlLiteral(fpyj) + "'");

            // The filter starts from the always-false 1=2, so each category can simply be appended
            // with "or". An empty ryfl leaves "( 1=2 )", which matches no staff row and inserts
            // nothing.
            string str_where = " where ( 1=2 ";
            while (ryfl.Length > 0)
            {
                // GetCodeFromTextTruncat receives ryfl by reference, and the loop ends only when
                // ryfl becomes empty. Each category code is mapped to its name in str_t_sxdy,
                // because the CBFL column holds names.
                string dm = GetCodeFromTextTruncat(ref ryfl, ",");
                str_where = str_where + " or CBFL ='" + EscapeSqlLiteral(GetSingValue(" Select mc from " + str_t_sxdy +
                    " where dxlx='员工角色' and sxlx='成本分类' and dm='" + EscapeSqlLiteral(dm) + "'")) + "'";
            }
            str_where += ") ";

            OleDbConnection cnn = ConnectDB();
            // Only department-type bases are processed; for any other lx the connection is opened
            // and closed with no insert.
            if (yjlx == "科室分配依据")
            {
                // The tj text selects the income source: total income, net income weighted by
                // participation, or income from a listed set of items.
                if (tj.IndexOf("参与分配的总收入") != -1)
                {
                    // Staff rows are joined to str_t_zrzx by center name to obtain the center code
                    // (bm), which is matched against the zrzx code in the income table.
                    string str_ry = " select bm ,gh,a.cbfl from " + str_t_rydy + " a left outer join " + str_t_zrzx + " b on a.zrzx=b.mc ";
                    strsql = " select zrzx,rygh, sum(sj) as sumsj from " + str_t_sr_R + " group by zrzx,rygh ";
                    strsql = "select zrzx,rygh,sumsj,cbfl from (" + strsql + ") as c left outer join (" + str_ry +
                        ") as d  on d.bm =c.zrzx and d.gh = c.rygh ";
                    // Income is first summed per person, the person's category is attached, the
                    // category filter is applied, and then the remainder is summed per center.
                    // Rows whose person has no matching staff record get a null cbfl and are
                    // excluded.
                    strsql = "select zrzx,sum( sumsj) kssj,'' xm_bm from (" + strsql + ") as e  " + str_where + " group by zrzx ";
                }
                else if (tj.IndexOf("参与分配的净收入") != -1)
                {
                    string str_ry = " select bm ,gh,a.cbfl from " + str_t_rydy + " a left outer join " + str_t_zrzx + " b on a.zrzx=b.mc ";
                    strsql = " select zrzx,rygh, sum(sj) as sumsj from " + str_t_sr_R + " group by zrzx,rygh ";
                    string str_xm = "fzks_bm";
                    // The sub-item column taken from the participant table is fzks_bm, except when
                    // the participant table is str_t_cyry_zc, where it is xm_bm.
                    if (tb_cyry == str_t_cyry_zc)
                        str_xm = "xm_bm";
                    strsql = "select zrzx,rygh,sumsj,cbfl,sfcy,jsxs," + str_xm + " xm_bm from (" + strsql +
                        ") as c left outer join (" + str_ry + ") as d  on d.bm =c.zrzx and d.gh = c.rygh left join (select * from " +
                        tb_cyry + ") as cc on cc.zrzx_bm =c.zrzx and cc.ry_gh = c.rygh ";
                    // Each person's income is scaled by sfcy times jsxs. For example, 1000 with
                    // sfcy 1 and jsxs 0.8 contributes 800, and sfcy 0 contributes nothing.
                    // Grouping also by xm_bm gives one row per center and sub-item.
                    strsql = "select zrzx,sum( sumsj*sfcy*jsxs) kssj,xm_bm from (" + strsql + ") as e " + str_where + " group by zrzx,xm_bm ";
                }
                else
                {
                    // tj is expected to be a ';'-terminated list, so the last character is dropped
                    // before splitting. For example, "A;B;" gives the codes A and B; an empty tj
                    // gives no code.
                    string[] arr_xm = (tj.Length > 0 ? tj.Substring(0, tj.Length - 1) : tj).Split(new char[] { ';' });
                    string str_in = " (";
                    for (int i = 0; i < arr_xm.Length; i++)
                        str_in = str_in + "'" + EscapeSqlLiteral(arr_xm[i]) + "',";
                    // The closing empty literal keeps the IN list well formed, so "A;B;" yields
                    // ('A','B','').
                    str_in += "'')";

                    string str_ry = " select bm ,gh,a.cbfl from " + str_t_rydy + " a left outer join " + str_t_zrzx + " b on a.zrzx=b.mc ";
                    strsql = " select zrzx,rygh, sum(sj) as sumsj from " + str_t_hssj_R + " where xmbm in " + str_in +
                        " and type='收入' group by zrzx,rygh ";
                    strsql = "select zrzx,rygh,sumsj,cbfl from (" + strsql + ") as c left outer join (" + str_ry +
                        ") as d  on d.bm =c.zrzx and d.gh = c.rygh ";
                    strsql = "select zrzx,sum( sumsj) kssj,'' xm_bm from (" + strsql + ") as e  " + str_where + " group by zrzx ";
                }

                // Columns written are basis code, sub-item, center and quantity. An empty xm_bm
                // means the quantity applies to every item of that center.
                strsql = " insert into " + str_rt_fpK_gzl + " select '" + EscapeSqlLiteral(fpyj) + "',xm_bm fpyj,zrzx, kssj sl from (" + strsql + ") as a ";
                ExecuteSQL(strsql);
            }
            cnn.Close();
            return result;
        }

        /// <summary>
        /// Headcount counterpart of the income routine: it reads the same three basis fields, uses
        /// the same category filter, and inserts a per-center head count into str_rt_fpK_gzl.
        /// </summary>
        private static bool Get_fpyj_special_rs_K_NEW(string fpyj, string tb_cyry)
        {
            bool result = true;
            string strsql = null;

            string yjlx = GetSingValue(" select lx from " + str_t_fpyj + " where bm='" + EscapeSqlLiteral(fpyj) + "'");
            string ryfl = GetSingValue(" select ryfl from " + str_t_fpyj + " where bm='" + EscapeSqlLiteral(fpyj) + "'");
            string tj = GetSingValue(" select tj from " + str_t_fpyj + " where bm='" + EscapeSqlLiteral(fpyj) + "'");

            string str_where = " where ( 1=2 ";
            while (ryfl.Length > 0)
            {
                string dm = GetCodeFromTextTruncat(ref ryfl, ",");
                str_where = str_where + " or CBFL ='" + EscapeSqlLiteral(GetSingValue(" Select mc from " + str_t_sxdy +
                    " where dxlx='员工角色' and sxlx='成本分类' and dm='" + EscapeSqlLiteral(dm) + "'")) + "'";
            }
            str_where += ") ";

            OleDbConnection cnn = ConnectDB();
            if (yjlx == "科室分配依据")
            {
                // "总" is tested first, so a tj containing both "总" and "净" takes the
                // total-headcount branch.
                if (tj.IndexOf("总") != -1)
                {
                    // Counts staff rows per center name, cast to float so the quantity can later
                    // be used in ratio arithmetic.
                    strsql = " ( select zrzx , cast( count(*) as float) as rs from " + str_t_rydy + str_where + " group by zrzx ) as b ";
                    // The join here uses center names; rows with no center code are dropped by
                    // "a.bm is not null".
                    strsql = " select a.bm, b.rs as rs,'' xm_bm from " + strsql + " left outer join " + str_t_zrzx +
                        " a on b.zrzx=a.mc where a.bm is not null";
                }
                else if (tj.IndexOf("净") != -1)
                {
                    string str_ry = " select bm ,gh,a.cbfl from " + str_t_rydy + " a left outer join " + str_t_zrzx + " b on a.zrzx=b.mc ";
                    string str_xm = "fzks_bm";
                    if (tb_cyry == str_t_cyry_zc)
                        str_xm = "xm_bm";
                    // Net headcount sums sfcy times jsxs per center and sub-item. For example, two
                    // participants with (1, 1.0) and (1, 0.5) give 1.5.
                    strsql = " ( select zrzx_bm as zrzx, sum(cast(sfcy as float) *jsxs) as rs, " + str_xm + " xm_bm from " + tb_cyry +
                        " aa left outer join (" + str_ry + ") as bb on aa.zrzx_bm=bb.bm and aa.ry_gh=bb.gh " + str_where +
                        "     group by zrzx_bm," + str_xm + " ) as b ";
                    // This join uses the center code, because the participant table already stores
                    // codes.
                    strsql = " select a.bm, b.rs as rs,xm_bm from " + strsql + " left outer join " + str_t_zrzx +
                        " a on b.zrzx=a.bm where a.bm is not null";
                }

                strsql = " insert into " + str_rt_fpK_gzl + " select '" + EscapeSqlLiteral(fpyj) + "',xm_bm, bm,rs from (" + strsql + ")as a ";
                ExecuteSQL(strsql);
            }
            cnn.Close();
            return result;
        }

        /// <summary>
        /// Headcount-type bases run two individual routines in order, the second receiving the
        /// participant table; income-type bases need only the basis code.
        /// </summary>
        private static void Get_fpyj_special_R_NEW(string yjlx, string fpyj, string tb_cyry)
        {
            switch (yjlx)
            {
                case "按收入分配":
                    Get_fpyj_special_sr_R_NEW(fpyj);
                    break;
                case "按人数分配":
                    Get_fpyj_special_rs_R_NEW(fpyj);
                    Get_fpyj_special_rs_R_FZ_NEW(fpyj, tb_cyry);
                    break;
            }
        }
      
        /// <summary>
        /// Computes individual indirect-benefit ratios and amounts into str_rt_R_FZ. It returns
        /// false after listing item/center pairs that have cost but no usable basis data, and
        /// returns true otherwise. Progress messages go to dPro throughout.
        /// </summary>
        private static bool ProcessZC_JJXY_R(FormProgressNew dPro)
        {
            string str_info = "";
            string strsql = "";

            // The cost type is set and GetFPYJLX is called before Get_fpyj_special_NEW, which
            // enumerates m_htFPYJ_lx. The cost type also filters the basis-ratio query below.
            m_strFpyjZCLX = "理论协同成本";
            GetFPYJLX("个人分配依据");
            Get_fpyj_special_NEW("个人", str_t_cyry_jjxy);

            OleDbConnection cnn = ConnectDB();
            str_info = "正在处理【个人】辅助成本\n";
            str_info += "处理分配依据......";
            dPro.ShowText(str_info);

            string str_fpyj1 = GetTempTableName() + "_fpyj ";
            // Captures, for each item and center in str_rt_R_FZ, its configured bases for this
            // scheme and cost type with their percentage turned into a fraction (40 becomes 0.4).
            // Rows without a ratio are excluded.
            strsql = " SELECT distinct " + str_rt_R_FZ + ".XMBM, " + str_rt_R_FZ + ".ZRZX, " + str_t_fpyjbl +
                ".FPYJ_BM ,bl/100 fpyjbl into " + str_fpyj1 + " FROM " + str_rt_R_FZ + " LEFT OUTER JOIN " + str_t_fpyjbl +
                " ON " + str_rt_R_FZ + ".XMBM = " + str_t_fpyjbl + ".XM_BM AND " + str_rt_R_FZ + ".ZRZX = " +
                str_t_fpyjbl + ".ZRZX_BM  WHERE (" + str_t_fpyjbl + ".BL IS NOT NULL and zc_bh='" + EscapeSqlLiteral(str_zc) + "' and ZC_LX='" + m_strFpyjZCLX + "' and fpfw ='个人')";
            ExecuteSQL(strsql);

            string str_gzl_temp = GetTempTableName() + "_gzl ";

          
            // Sums the recorded per-person basis data (type '支出分配依据') by basis item, center,
            // person and bgly.
            strsql = " select xmbm fpyj,zrzx,rygh,bgly,sum(sj) yssj into " + str_gzl_temp + " from " + str_t_hssj_R +
                " where  type = '支出分配依据' group by xmbm,zrzx,bgly,rygh ";
            ExecuteSQL(strsql);

            // The left join leaves unmatched bases with null columns, and "bgly is not null"
            // removes them, so only bases with recorded data are inserted here.
            strsql = " insert into " + str_rt_fpR_FZ + " select  a.xmbm,b.zrzx,b.rygh,a.fpyj_bm fpyj, yssj,0.0 as zs, fpyjbl,bgly from " + str_fpyj1 +
                " a left outer join  " + str_gzl_temp + " b on a.fpyj_bm=b.fpyj and a.zrzx=b.zrzx where bgly is not null   ";
            ExecuteSQL(strsql);
            

            strsql = "select * from " + str_fpyj1;
            OleDbDataReader reader = null;
            GetReaders(strsql,ref cnn,ref reader);
            try
            {
                while (reader.Read())
                {
                    string xm_bm = reader.GetString(0);
                    string ks_bm = reader.GetString(1);
                    string fpyj_bm = reader.GetString(2);
                    double fpyjbl = GetRecorderDouble(reader, 3);

                    // Bases of every non-workload type take their per-person quantities from
                    // str_rt_fpR_gzl instead, marked with bgly '##'. A quantity whose xmbm is
                    // empty applies to any item.
                    string fpyj_lx = m_htFPYJ_lx[fpyj_bm].ToString();

                    if (fpyj_lx != "按工作(受益)量分配")
                    {
                        strsql = " insert into " + str_rt_fpR_FZ + " select '" + EscapeSqlLiteral(xm_bm) + "',zrzx,zrgr,'" + EscapeSqlLiteral(fpyj_bm) + "',sl yssj,0.0 zs," + fpyjbl.ToString() + ",'##' from " +
                            str_rt_fpR_gzl + " where fpyj='" + EscapeSqlLiteral(fpyj_bm) + "' and (xmbm='' or xmbm='" + EscapeSqlLiteral(xm_bm) +
                            "') and zrzx='" + EscapeSqlLiteral(ks_bm) + "'";

                        ExecuteSQL(strsql);
                    }
                }
            }
            catch (OleDbException e)
            {
                ShowSqlError(e);
            }
            finally
            {
                reader.Close();
            }

            // Keeps only item/center/person combinations present in str_rt_R_FZ. The three codes
            // are compared as one concatenated string.
            strsql = " delete from " + str_rt_fpR_FZ + " where xmbm+zrzx+rygh not in ( select xmbm+zrzx+rygh from " +
                    str_rt_R_FZ + " ) ";
            ExecuteSQL(strsql);

            str_info = "正在处理【个人】间接效益成本\n";
            str_info += "计算分配系数......";
            dPro.ShowText(str_info);

             // Negative quantities are set to zero before totals are taken, so they cannot shrink
             // a total or yield negative shares.
             strsql = " update " + str_rt_fpR_FZ + " set yssj=0 where yssj<0 ";
                ExecuteSQL(strsql);

                CalcuZS(str_rt_fpR_FZ,"R");
                // Each person's share is the quantity divided by the total zs filled by CalcuZS,
                // for example 30 / 120 = 0.25. Rows with a null or near-zero total keep their
                // earlier fpyjbl.
                strsql = " update " + str_rt_fpR_FZ + " set fpyjbl = yssj / zs where zs is not null and zs > 1e-10 ";
                ExecuteSQL(strsql);

                // Every ratio is reset to 0 first, so combinations skipped below end with 0.
                ArrayList al_sql = new ArrayList();
                strsql = " update " + str_rt_R_FZ + " set fpyjbl=0 ";
                ExecuteSQL(strsql);
                strsql = " select  distinct xmbm , zrzx,rygh from " + str_rt_R_FZ;
                reader = null;
                GetReaders(strsql,ref cnn,ref reader);
                try
                {
                    while (reader.Read())
                    {
                        string xm_bm = reader.GetString(0);
                        string ks_bm = reader.GetString(1);
                        string ry_gh =reader.GetString(2);

                        ArrayList bb = new ArrayList();
                        ArrayList xs = new ArrayList();
                        // bb receives the basis codes for this item and center, and xs receives
                        // their weights at the same positions.
                        Get_fpyj_bl_from_FPYJBL_JJXY(xm_bm,ks_bm, "个人", bb, xs);
                        if (bb.Count <= 0)
                        {
                            continue;
                        }
                        double dsum = 0;
                        // The combined ratio is the sum of the person's share under each basis
                        // times that basis weight. For example, shares 0.25 and 0.5 with weights
                        // 0.4 and 0.6 give 0.1 + 0.3 = 0.4.
                        for (int i = 0; i < bb.Count;i++ )
                        {
                            dsum += GetSingValueDouble(" Select fpyjbl from " + str_rt_fpR_FZ + " where zrzx='" + EscapeSqlLiteral(ks_bm) + "'  and rygh='" +
                                EscapeSqlLiteral(ry_gh) + "' and fpyj='" + EscapeSqlLiteral(bb[i]) + "' and xmbm='" + EscapeSqlLiteral(xm_bm) + "'") * System.Convert.ToDouble(xs[i]);
                        }
                        // A combined ratio this close to zero is not written, so the row keeps the
                        // 0 set above.
                        if (System.Math.Abs(dsum) < 0.000001)
                        {
                            continue;
                        }
                        strsql = " update " + str_rt_R_FZ + " set fpyjbl=(" + dsum + ") where xmbm ='" + EscapeSqlLiteral(xm_bm) +
                            "' and zrzx='" + EscapeSqlLiteral(ks_bm) + "' and rygh ='" + EscapeSqlLiteral(ry_gh) + "' ";
                         al_sql.Add(strsql);

                    }
                }
                catch (OleDbException e)
                {
                    ShowSqlError(e);
                }
                finally
                {
                    reader.Close();
                }

                // The updates are collected while the reader is open on cnn and run only after it
                // is closed.
                for (int i = 0; i < al_sql.Count; i++)
                    ExecuteSQL(al_sql[i].ToString());

                ArrayList arr_fpyj_xm_bm = new ArrayList();
                ArrayList arr_fpyj_ks_bm = new ArrayList();
                // Selects item/center groups that have cost (sum of yssj above 1e-5) but no ratio,
                // or whose ratio sum is null. Such cost cannot be distributed.
                strsql = " select xmbm,zrzx, sum(yssj) as sumyssj,sum( fpyjbl) as sumbl from " + str_rt_R_FZ + " group by xmbm,zrzx ";
                strsql = " select xmbm,zrzx from (" + strsql + ") as b where (sumyssj > 1e-5 and sumbl <1e-10) or sumbl is null ";
                reader = null;
                GetReaders(strsql,ref cnn,ref reader);
                try
                {
                    while (reader.Read())
                    {
                        string xm_bm = reader.GetString(0);
                        string ks_bm = reader.GetString(1);
                        arr_fpyj_xm_bm.Add(xm_bm);
                        arr_fpyj_ks_bm.Add(ks_bm);                       
                    }
                }
                catch (OleDbException e)
                {
                    ShowSqlError(e);
                }
                finally
                {
                    reader.Close();
                }

                cnn.Close();

                // Each unallocatable pair is reported with its center name, item name and
                // configured basis names, and the method stops before any amounts are written.
                if (arr_fpyj_xm_bm.Count > 0)
                {
                    dPro.ShowText("下列项目:没有【个人】间接效益成本分配依据,数据不能分配:");
                    for (int i = 0; i < arr_fpyj_xm_bm.Count; i++)
                    {
                        dPro.ShowText(GetSingValue("select mc from " + str_t_zrzx + " where bm='" + EscapeSqlLiteral(arr_fpyj_ks_bm[i]) + "'") +
                            "的_ " + GetSingValue("select mc from " + str_t_zrzx + " where bm='" + EscapeSqlLiteral(arr_fpyj_xm_bm[i]) + "'") +
                            "成本_ （科内分配依据）" +
                GetMultiValue(" select mc,fpyj_bm from " + str_t_fpyjbl + " a left outer join " + str_t_fpyj +
                " b on a.fpyj_bm = b.bm where zrzx_bm='" + EscapeSqlLiteral(arr_fpyj_ks_bm[i]) + "' and xm_bm='" + EscapeSqlLiteral(arr_fpyj_xm_bm[i]) + "'") + " 没有数据");

                    }
                    return false;
                }
                
                    str_info = "正在处理【个人】间接效益成本\n";
                    str_info += "计算分配数据......";
                    dPro.ShowText(str_info);
                    /*修改某些没有完全按分配系数分配的值*/
                    dPro.ShowText("检查是否有分配系数之和不为1的情况");
                    // Finds groups by item, center, datetime and bgly whose ratios sum to more
                    // than 0.001 but differ from 1 by more than 0.01. The sum is returned as text
                    // so it can be placed in the update below.
                    strsql = "select xmbm,zrzx,cast( fpyjbl as varchar(50)),datetime,bgly from ( select xmbm, zrzx, sum(fpyjbl) fpyjbl,datetime,bgly from " + str_rt_R_FZ + "  group by xmbm,zrzx,datetime,bgly ) as a where abs(fpyjbl-1)>0.01 and fpyjbl>0.001 order by xmbm ";
                    ArrayList mvs = new ArrayList();
                    GetMultiValue_Array(strsql, mvs);
                    ArrayList arshow = new ArrayList();
                    if (mvs.Count > 0)
                    {
                        dPro.ShowText("*****下列半效益中心成本的分配系数之和不为1，将被强制按比例处理");
                        foreach (ArrayList ar in mvs)
                        {
                            string xm_bm = o2s(ar[0]);
                            string ks_bm = o2s(ar[1]);
                            string fpyjbl = o2s(ar[2]);
                            string dtm = o2s(ar[3]);
                            string bgly = o2s(ar[4]);
                            str_info = xm_bm + "  :  责任中心：" + ks_bm + " : " + fpyjbl;
                            // A pair is printed once even when it occurs in several datetime/bgly
                            // groups.
                            if (!arshow.Contains(xm_bm + " " + ks_bm))
                            {
                                arshow.Add(xm_bm + " " + ks_bm);
                                dPro.ShowText("         " + str_info);
                            }
                            // Dividing each ratio by its group sum rescales the group to total 1.
                            // For example, 0.3 and 0.5 (sum 0.8) become 0.375 and 0.625.
                            strsql = "update " + str_rt_R_FZ + " set fpyjbl=fpyjbl / " + fpyjbl + " where xmbm='" + EscapeSqlLiteral(xm_bm) + "' and zrzx='" + EscapeSqlLiteral(ks_bm) + "' and datetime='" + EscapeSqlLiteral(dtm) + "' and bgly='" + EscapeSqlLiteral(bgly) + "'";
                            ExecuteSQL(strsql);

                        }

                    }
                    // The distributed amount is the recorded cost times the person's final ratio.
                    strsql = " update " + str_rt_R_FZ + " set sj = yssj *1*fpyjbl ";
                    ExecuteSQL(strsql);
               
                 
                    str_info = "正在处理【个人】支出\n";
                    str_info += "调整数据小数精度......";
                    dPro.ShowText(str_info);

                    return true;
        }

        
    }
}
