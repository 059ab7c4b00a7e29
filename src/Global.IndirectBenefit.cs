/*
 * Moves the indirect-benefit cost (间接效益) of responsibility centres flagged jjcbzx = 2 onto
 * receiving centres flagged jjcbzx = 0, and then onto people or departments. The work is a chain
 * of SQL statements over working tables whose names come from shared static fields. ProcessZC_JJXY
 * is the entry point. It clears the working tables, builds the (source, receiver) pairs and checks
 * each source's participants, then calls ProcessZC_JJXY_K and, in personal mode, ProcessZC_JJXY_R,
 * and writes the results back as expense rows. It finishes with ProcessZC_JJXY_FXFZ, which spreads
 * each source's own expense items over the receivers in proportion to what they received.
 * ProcessZC_FZCB_R builds per-person ratios for auxiliary cost, and shared fields such as m_bYPFT,
 * m_strZT and m_strDate carry state between the steps.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using DevExpress.XtraEditors;

namespace VELRETRO
{
    public partial class Global
    {

        //处理间接效益科目
        static private bool ProcessZC_JJXY(ArrayList aBG, FormProgressNew dPro)
        {
            // An empty report list means there is nothing to process, and it is reported as
            // success so the caller carries on.
            if (aBG.Count <= 0) return true;
            string strInfo = "";
            string strSql = "";
            strInfo = "正在处理【间接效益成本】支出\n";


            strInfo = strInfo + "处理间接效益成本......";
            dPro.ShowText(strInfo);
            // Only the exact string "1" switches drug cost apportioning on; any other returned
            // value leaves m_bYPFT false. The flag is kept in a shared field because
            // ProcessZC_JJXY_FXFZ reads it again for the same exclusion.
            strSql = " select sj from tbyyjbxx_zt where zt = '" + m_strZT + "' and mc = '启用药品成本分摊'";
            if (GetSingValue(strSql) == "1") m_bYPFT = true;
            else m_bYPFT = false;
            string strBGs = "";
            // Builds a quoted list of report codes for IN clauses, with the trailing '$$$' entry
            // so the list never ends in a comma; codes A and B give 'A','B','$$$'.
            foreach (CBGCL bgcl in aBG)
            {
                strBGs = strBGs + "'" + bgcl.m_sBH + "',";
            }
            strBGs = strBGs + "'$$$'";
            // Clears all four working tables so rows from an earlier run are not mixed in, since
            // every later statement only appends.
            strSql = " delete from " + str_rt_R_FZ;
            ExecuteSQL(strSql);
            strSql = " delete from " + str_rt_fpR_FZ;
            ExecuteSQL(strSql);
            strSql = " delete from " + str_rt_K_FZ;
            ExecuteSQL(strSql);
            strSql = " delete from " + str_rt_fpK_FZ;
            ExecuteSQL(strSql);

            //将支出--间接效益作为被分科目


            string strrt_zc_r_temp;
            // Shared filter for later statements: rows of the month given by the first six
            // characters of m_strDate and of the chosen reports. m_strDate needs at least six
            // characters, or Substring throws.
            strrt_zc_r_temp = " substring(DateTime,1,6) ='" + m_strDate.Substring(0, 6) + "' and bgly in (" + strBGs + ")";
            //excludesql 是 多个药品的情况下，取消某些药品费用的整建制科室分摊
            string strExcludeSql = " 1=1 ";
            // With drug apportioning on, a row is kept if its item is not one of the configured
            // ypft_cbxm_ items or its centre is not a drug centre with jjcbzx 2. Only rows failing
            // both tests are dropped; otherwise 1=1 keeps every row.
            if (m_bYPFT == true)//启用了药品分摊成本
            {
                strExcludeSql = " xmbm not in ( select sj from tbyyjbxx_zt where zt = '" + m_strZT +
                    "' and mc like 'ypft_cbxm_%') or a.zrzx not in (select bm from " + str_t_zrzx +
                    " where mzsx='药品' and jjcbzx='2' ) ";
            }
            // The left join adds each row's jjcbzx flag; a centre missing from the centre table
            // gets null and then fails the c.jjcbzx = 2 test below.
            strSql = " select a.*,b.jjcbzx from " + str_rt_zc_R + " a left outer join " + str_t_zrzx +
                " b on a.zrzx = b.bm where " + strExcludeSql;
            string strSqlCostZX;
            // Per source centre, month and report, sums the net cost: sj minus auxiliary cost
            // moved out plus auxiliary cost moved in, with nulls counted as zero. For example, sj
            // 100 with 30 out and 10 in gives 80. The source centre becomes xmbm, the item to be
            // allocated.
            strSqlCostZX = " select zrzx as xmbm ,datetime , bgly,sum(sj-isnull(fzcb_zc_sj,0)+isnull(fzcb_zr_sj,0)) as sumsj from (" + strSql +
                ") as c where c.jjcbzx =2  and " + strrt_zc_r_temp + " and (xmlx='支出' or xmlx='辅助') group by zrzx,datetime , bgly";
            // Receivers are centres flagged jjcbzx 0. The cross join pairs every receiver with
            // every source total and puts the full total into yssj. The pairs are narrowed after
            // the check below.
            strSql = " select bm as zrzx from " + str_t_zrzx + " where jjcbzx  in ('0') ";
            strSql = " select xmbm,zrzx,sumsj,datetime,bgly from (" + strSql + ") as d CROSS JOIN (" +
                strSqlCostZX + ") as e ";
            strSql = " insert into " + str_rt_K_FZ + "( xmbm,zrzx,yssj,datetime,bgly) " + strSql;
            ExecuteSQL(strSql);

            //核查被分摊的科室，是否有分摊依据，
            ArrayList arrlGZLXM;
            arrlGZLXM = new ArrayList();
            // Any source with no participating-department rows of type 间接效益 in the per-period
            // table is listed, and the run stops with false before the expense table is changed.
            strSql = " select distinct xmbm from " + str_rt_K_FZ + " where xmbm not in ( select distinct xm from tb" + m_strZT + m_strDate + "_cyks where lx='间接效益')";
            FillArrayList1(arrlGZLXM, strSql);
            if (arrlGZLXM.Count > 0)
            {
                dPro.ShowText("下列半效益中心没有定义参与分配的科室,数据不能分配:\n");
                for (int i2 = 0; i2 < arrlGZLXM.Count; i2++)
                    dPro.ShowText(arrlGZLXM[i2].ToString());
                return false;
            }

            // Keeps only the listed (source, receiver) pairs. Matching is on concatenated codes,
            // so xm+zrzx must equal xmbm+zrzx as strings.
            strSql = " delete from " + str_rt_K_FZ + " where xmbm+zrzx not in ( select xm+zrzx from tb" + m_strZT + m_strDate +
                "_cyks where lx='间接效益')";
            ExecuteSQL(strSql);

            strSql = " select bm from " + str_t_zrzx + " where jjcbzx = 2 ";
            // Stores on each source centre's expense rows the net amount it gives away, using the
            // same net formula as the totals above.
            strSql = " update " + str_rt_zc_R + " set jjcb_zc_sj = sj-isnull(fzcb_zc_sj,0)+isnull(fzcb_zr_sj,0) where zrzx in (" + strSql + ") " +
                " and (xmlx='支出' or xmlx='辅助') and " + strrt_zc_r_temp;
            ExecuteSQL(strSql);

            //处理科室
            if (ProcessZC_JJXY_K(dPro) == false) return false;

            //保存分配系数


            strSql = " insert into " + str_rt_fpxs_K + " ( xmbm,xmlx,zrzx,fpyj,fpyjbl,bgly,datetime) " +
                " select a.xmbm,'间接效益',zrzx,fpyj,fpyjbl ,b.bgly,'" + m_strDate.Substring(0, 6) + "' from " + str_rt_fpK_FZ + " a, (select distinct xmbm, bgly from " + str_rt_K_FZ + ") b where a.xmbm=b.xmbm";
            // Saves each receiver's basis and ratio from the department step as coefficients of
            // type 间接效益. A source found under several reports gets one coefficient row per report,
            // because of the distinct xmbm, bgly subquery.
            ExecuteSQL(strSql);
            //处理人员
            if (m_strHSType == "科室")
            {
                // Department mode: results stay per department, tagged with one staff member of
                // that department where one is found.
                string sTmp, strsql;
                //分辅助科室
                //先生成一个科室的临时比例分配表
                sTmp = GetTempTableName();
                // zrzx is the primary key, so at most one staff row per department is kept; any
                // later insert for the same department breaks the key.
                strsql = " create table " + sTmp + " (rygh varchar(100),zrzx varchar(100),rynm varchar(100) primary key (zrzx)) ";
                ExecuteSQL(strsql);

                // Staff are linked to centres by centre name (mc) rather than code; staff whose
                // name matches no centre are dropped by bm is not null.
                strsql = " select gh as rygh,bm as zrzx, a.nbbm as rynm from " + str_t_rydy + " a left outer join " + str_t_zrzx + " b on a.zrzx = b.mc where bm is not null ";
                string sRygh, sZrzx, sRynm;
                OleDbConnection cn;
                OleDbDataReader dr;
                cn = ConnectDB();
                dr = null;
                GetReaders(strsql, ref cn, ref dr);
                try
                {
                    while (dr.Read())
                    {
                        sRygh = GetRecorderString(dr, 0);
                        sZrzx = GetRecorderString(dr, 1);
                        sRynm = GetRecorderString(dr, 2);
                        // Rows without a staff number are skipped.
                        if (sRygh == "")
                        {
                            continue;
                        }
                        strSql = " insert into " + sTmp +
                            " values('" + EscapeSqlLiteral(sRygh) + "','" + EscapeSqlLiteral(sZrzx) + "','" + EscapeSqlLiteral(sRynm) + "')";
                        ExecuteSQL_noerr(strSql);
                    }
                }
                catch (OleDbException odbe)
                {
                    ShowSqlError(odbe);
                }
                finally
                {
                    // The reader is closed in finally even after an SQL error; the connection is
                    // closed after it.
                    dr.Close();
                }
                cn.Close();
                // Removes this month's earlier 间接效益 rows for the chosen reports so a rerun does
                // not double them.
                strSql = " delete from " + str_rt_zc_R + " where xmlx='间接效益' and " + strrt_zc_r_temp;
                ExecuteSQL(strSql);
                // Each allocated pair becomes a 间接效益 expense row on the receiver, carrying the
                // ratio, the amount as received indirect cost and CL_jjCB 1. The left join leaves
                // rygh and rynm null for departments without a staff row.
                strSql = " insert into " + str_rt_zc_R + " " +
                    " ( xmbm,xmnm,xmlx,zrzx,zrzxnm,rygh,rynm,datetime,bgly,jjcb_fpyjbl, jjcb_zr_sj,CL_jjCB ) " +
                    " select xmbm,xmnm,'间接效益',a.zrzx,zrzxnm,rygh,rynm,datetime,bgly,fpyjbl, sj,1 from " + str_rt_K_FZ + " a " +
                    " left outer join " + sTmp + " b on a.zrzx=b.zrzx ";
                ExecuteSQL(strSql);
                ExecuteSQL(" drop table " + sTmp);
            }
            else
            {
                // Personal mode: adds the names of the source and receiving centres to the
                // department result.
                strSql = " select xmbm, b.nbbm as bxmnm,zrzx,c.nbbm as czrzxnm,sj,datetime,bgly from " + str_rt_K_FZ +
                    " a left outer join " + str_t_zrzx + " b on a.xmbm = b.bm left outer join " + str_t_zrzx +
                    " c on a.zrzx = c.bm ";
                strSqlCostZX = strSql;
                // Only participants with sfcy = 1 count. Each is matched to the department result
                // by source and receiver. People whose pair has a near-zero amount, or no match
                // (which leaves sj null), are dropped by the abs(sj) test.
                strSql = " select * from " + str_t_cyry_jjxy + " where sfcy =1 ";
                strSql = " select fzks_bm,bxmnm,zrzx_bm,czrzxnm,ry_gh,rynm,sj,datetime,bgly "  +
                    " from (" + strSql + ") as d left outer join " +
                    " (" + strSqlCostZX + ") as e on d.fzks_bm = e.xmbm and " +
                    " e.zrzx = d.zrzx_bm where abs(sj)> 1e-10";
                // Each person row gets the whole department amount of its pair in yssj, not a
                // share of it.
                strSql = " insert into " + str_rt_R_FZ +
                    "( xmbm,xmnm,zrzx,zrzxnm,rygh,rynm," +
                    " yssj,datetime,bgly) " + strSql;
                ExecuteSQL(strSql);
                // Receivers holding more than 0.0001 but without any person rows are listed, and
                // the run stops with false.
                strSql = " select zrzx from " + str_rt_K_FZ + " where zrzx not in ( select distinct zrzx from " + str_rt_R_FZ +
                    ") and abs(sj)>0.0001";
                ArrayList arrlZZ;
                arrlZZ = new ArrayList();
                FillArrayList1(arrlZZ, strSql);
                if (arrlZZ.Count > 0)
                {
                    dPro.ShowText("下列责任中心没有间接效益成本分配依据或参与分配人员");
                    for (int i2 = 0; i2 < arrlZZ.Count; i2++)
                        dPro.ShowText(arrlZZ[i2].ToString());
                    return false;
                }
                // A failed person allocation stops the run before any result is written back.
                if (ProcessZC_JJXY_R(dPro) == false) return false;
                // Saves the per-person coefficients as 间接效益, repeated for each report the source
                // appears under.
                strSql = " insert into " + str_rt_fpxs_R + " ( xmbm,xmlx,zrzx,rygh,fpyj,fpyjbl,bgly,datetime) " +
                " select a.xmbm,'间接效益',zrzx,rygh,fpyj,fpyjbl ,b.bgly,'" + m_strDate.Substring(0, 6) + "' from " + str_rt_fpR_FZ + " a, (select distinct xmbm, bgly from " + str_rt_R_FZ + ") b where a.xmbm=b.xmbm";
                 ExecuteSQL(strSql);
                 // As in department mode, this month's old 间接效益 rows are removed before the
                 // per-person results are inserted.
                 strSql = " delete from " + str_rt_zc_R + " where xmlx='间接效益' and " + strrt_zc_r_temp;
                 ExecuteSQL(strSql);
                 strSql = " insert into " + str_rt_zc_R + " " +
                " ( xmbm,xmnm,xmlx,zrzx,zrzxnm,rygh,rynm,datetime,bgly,jjcb_fpyjbl, jjcb_zr_sj,CL_JJCB ) " +
                 " select xmbm,xmnm,'间接效益',zrzx,zrzxnm,rygh,rynm,datetime,bgly,fpyjbl, sj,1 from " + str_rt_R_FZ;
                ExecuteSQL(strSql);
            }
            //处理完毕
            strSql = " update "+str_rt_zc_R +" set cl_jjcb = 1 where substring(DateTime,1,6) ='" + m_strDate.Substring(0, 6) + "' and " +
                " bgly in ( " + strBGs + ")";
            // Marks every expense row of the month and chosen reports as processed; the next
            // statement applies the same condition through strrt_zc_r_temp.
            ExecuteSQL(strSql);
            strSql = " update " + str_rt_zc_R + " set cl_jjcb =1 where " + strrt_zc_r_temp;
            ExecuteSQL(strSql);
            // Spreads the received amounts over the source centres' own expense items; its return
            // value is not checked.
            ProcessZC_JJXY_FXFZ(aBG, dPro);
            return true;
        } 
        //处理辅助科室放到受益，个人，项目成本的步骤
        static bool ProcessZC_JJXY_FXFZ(ArrayList aBG, FormProgressNew dPro)
        {
            string strSql;
            string strBgs;
            // Report codes in parentheses, closed by an empty literal so the list never ends in a
            // comma; an empty aBG gives ('').
            strBgs = "(";
            foreach (CBGCL bgcl in aBG)
            {
                strBgs = strBgs + "'" + bgcl.m_sBH + "',";
            }
            strBgs = strBgs + "'')";


            string str_temp;
            // Every working table here comes from one fresh name, with "1" appended step by step:
            // the name itself, then name1, name11, name111 and name1111.
            str_temp = GetTempTableName();
            strSql = " drop table " + str_temp;
            ExecuteSQL(strSql);
            string str_temp2, str_temp3;
            str_temp2 = str_temp;
            // Per source centre (zrzx_from), receiver and person, totals the indirect cost
            // received, with nulls counted as zero.
            strSql = "select  xmbm zrzx_from, zrzx,rygh,datetime,bgly,sum(isnull(JJCB_ZR_SJ,0)) sj into " + str_temp2 +
                " from " + str_rt_zc_R + " where xmlx='间接效益' and bgly in " + strBgs + " group by xmbm , zrzx,rygh,datetime,bgly";
            ExecuteSQL(strSql);

            str_temp3 = str_temp + "1";

            //excludesql 是 多个药品的情况下，取消某些药品费用的整建制科室分摊
            string strExcludeSql = " 1=1 ";
            if (m_bYPFT == true)//启用了药品分摊成本
            {
                strExcludeSql = " xmbm not in ( select sj from tbyyjbxx_zt where zt = '" + m_strZT +
                    "' and mc like 'ypft_cbxm_%') or zrzx not in (select bm from " + str_t_zrzx +
                    " where mzsx='药品' and jjcbzx='2' ) ";
            }

            // Collects each source centre's own expense items plus the auxiliary cost they
            // received. The shared m_bYPFT applies the same drug exclusion as in ProcessZC_JJXY.
            strSql = " select xmbm,zrzx,datetime,bgly,sum(sj+isnull(fzcb_zr_sj,0)) sj into " + str_temp3 + " from " + str_rt_zc_R +
                " where bgly in " + strBgs + " and zrzx in ( select zrzx_from from " + str_temp2 +
                ") and xmlx='支出' and (" + strExcludeSql + ") group by xmbm,zrzx,datetime,bgly";
            ExecuteSQL(strSql);
            // If the spread table already has rows for these reports, the source's 辅助 items come
            // from it; otherwise they come from str_t_zc_r_fxfz.
            strSql = " select count(*) from " + str_rt_zc_r_fxfz + " where bgly in " + strBgs + " ";
            if (GetSingValueInt(strSql) > 0)
            {
                strSql = " insert into " + str_temp3 + " select xmbm,zrzx,datetime,bgly,sum(sj) from " + str_rt_zc_r_fxfz +
                    " where bgly in " + strBgs + " and zrzx in ( select zrzx_from from " + str_temp2 +
                    ")  and xmlx='辅助' group by xmbm,zrzx,datetime,bgly";
                ExecuteSQL(strSql);
            }
            else
            {
                strSql = " insert into " + str_temp3 + " select xmbm,zrzx,datetime,bgly,sum(sj) from " + str_t_zc_r_fxfz +
                " where bgly in " + strBgs + " and zrzx in ( select zrzx_from from " + str_temp2 +
                ")  and xmlx='辅助' group by xmbm,zrzx,datetime,bgly ";
                ExecuteSQL(strSql);
            }
            // Sums again by item, because an item can now appear both from the expense rows and
            // from the auxiliary rows.
            strSql = " select xmbm,zrzx,datetime,bgly,sum(sj) sj into " + str_temp3 +
                "1 from " + str_temp3 + "  group by xmbm,zrzx,datetime,bgly";
            ExecuteSQL(strSql);
            str_temp3 = str_temp3 + "1";
            string str_temp4;
            str_temp4 = str_temp3 + "1";
            // Total per source centre, used as the denominator of the shares.
            strSql = " select zrzx,datetime,bgly,sum(sj) totalsj into " + str_temp4 + " from " + str_temp3 +
                "  group by zrzx,datetime,bgly";
            ExecuteSQL(strSql);
            string str_temp5;
            str_temp5 = str_temp4 + "1";
            // Each receiver-person's share of the source total. 1e-3 is added to the denominator
            // so a zero total does not divide by zero; for example, 50 received of a total of 200
            // gives 50/200.001, about 0.25.
            strSql = " select a.zrzx_from,a.zrzx,a.rygh,a.datetime,a.bgly, a.sj/(1e-3+b.totalsj) bl into " + str_temp5 +
                "\t\t from " + str_temp2 + " a ," + str_temp4 + " b where a.zrzx_from=b.zrzx and a.datetime=b.datetime and a.bgly=b.bgly ";
            ExecuteSQL(strSql);
            // Multiplies each source item by each receiver-person share and inserts the result as
            // 间接效益. An item of 80 with a share of 0.25 gives 20 for that person.
            strSql = " insert into " + str_rt_zc_r_fxfz + " select yssj.xmbm,'间接效益',yssj.zrzx,bl.zrzx,bl.rygh,yssj.datetime,yssj.bgly, " +
                " yssj.sj*bl.bl from " + str_temp3 + " yssj," + str_temp5 + " bl  where yssj.zrzx=bl.zrzx_from and yssj.bgly=bl.bgly and yssj.datetime=bl.datetime ";
            ExecuteSQL(strSql);
            return true;
        }

        //处理辅助科室放到受益，个人，项目成本的步骤
        static bool ProcessZC_JJXY_FXFZ_notready(ArrayList aBG, FormProgressNew dPro)
        {
            string strSql;
            string strBgs;
            strBgs = "(";
            foreach (CBGCL bgcl in aBG)
            {
                strBgs = strBgs + "'" + bgcl.m_sBH + "',";
            }
            strBgs = strBgs + "'')";

            string str_temp;
            str_temp = GetTempTableName();
            strSql = " drop table " + str_temp;
            ExecuteSQL(strSql);
            string str_temp2, str_temp3;
            str_temp2 = str_temp;
            // sum skips nulls, so rows with a null JJCB_ZR_SJ add nothing here, and a group with
            // only nulls yields null.
            strSql = "select  xmbm zrzx_from, zrzx,rygh,datetime,bgly,sum(JJCB_ZR_SJ) sj into " + str_temp2 +
                " from " + str_rt_zc_R + " where xmlx='间接效益' and bgly in " + strBgs + " group by xmbm , zrzx,rygh,datetime,bgly";
            ExecuteSQL(strSql);
            str_temp3 = str_temp + "1";
            // sj+fzcb_zr_sj is null whenever fzcb_zr_sj is null, so such rows drop out of the sum;
            // no drug exclusion is applied in this query.
            strSql = " select xmbm,zrzx,datetime,bgly,sum(sj+fzcb_zr_sj) sj into " + str_temp3 + " from " + str_rt_zc_R +
                " where bgly in " + strBgs + " and zrzx in ( select zrzx_from from " + str_temp2 +
                ") and xmlx='支出' group by xmbm,zrzx,datetime,bgly";
            ExecuteSQL(strSql);
            strSql = " select count(*) from " + str_rt_zc_r_fxfz + " where bgly in " + strBgs + " ";
            if (GetSingValueInt(strSql) > 0)
            {
                strSql = " insert into " + str_temp3 + " select xmbm,zrzx,datetime,bgly,sum(sj) from " + str_rt_zc_r_fxfz +
                    " where bgly in " + strBgs + " and zrzx in ( select zrzx_from from " + str_temp2 +
                    ")  and xmlx='辅助'  group by xmbm,zrzx,datetime,bgly";
                ExecuteSQL(strSql);
            }
            else
            {
                strSql = " insert into " + str_temp3 + " select xmbm,zrzx,datetime,bgly,sum(sj) from " + str_t_zc_r_fxfz +
                " where bgly in " + strBgs + " and zrzx in ( select zrzx_from from " + str_temp2 +
                ")  and xmlx='辅助'  group by xmbm,zrzx,datetime,bgly ";
                ExecuteSQL(strSql);
            }

            strSql = " select xmbm,zrzx,datetime,bgly,sum(sj) sj into " + str_temp3 + "1" + " from " + str_temp3 +
                "  group by xmbm,zrzx,datetime,bgly";
            ExecuteSQL(strSql);
            str_temp3 = str_temp3 + "1";
            string str_temp4;
            str_temp4 = str_temp3 + "1";
            strSql = " select zrzx,datetime,bgly,sum(sj) totalsj into " + str_temp4 + " from " + str_temp3 +
                "  group by zrzx,datetime,bgly";
            ExecuteSQL(strSql);
            string str_temp5;
            str_temp5 = str_temp4 + "1";
            // Same share formula as in ProcessZC_JJXY_FXFZ, but with 1e-9 added to the denominator
            // instead of 1e-3.
            strSql = " select a.zrzx_from,a.zrzx,a.rygh,a.datetime,a.bgly, a.sj/(1e-9+b.totalsj) bl into " + str_temp5 +
                "\t\t from " + str_temp2 + " a ," + str_temp4 + " b where a.zrzx_from=b.zrzx and a.datetime=b.datetime and a.bgly=b.bgly ";
            ExecuteSQL(strSql);
            return true;

        }

        //处理分配部门
        static bool ProcessZC_FZCB_R(FormProgressNew dPro)
        {
            string strInfo = "";
            string strSql;
            // m_strFpyjZCLX is shared state, set to 辅助 before the two helper calls that take 个人
            // arguments.
            m_strFpyjZCLX = "辅助";
            GetFPYJLX("个人分配依据");
            Get_fpyj_special_NEW("个人", str_t_cyry_fz);
            OleDbConnection cn;
            // One connection serves all three readers below; it is closed on both return paths.
            cn = ConnectDB();
            //先生成分配系数
            strInfo = "正在处理【个人】辅助成本\n";

            strInfo = strInfo +
                    "处理分配依据......";
            dPro.ShowText(strInfo);
            string strfpyj_temp;
            // This method's working tables are given the suffixes _fpyj, _gzl and _ls.
            strfpyj_temp = GetTempTableName() + "_fpyj ";
            // For each (item, centre) in the person result, lists the bases defined for auxiliary
            // cost of the current expense set with scope 个人. bl is a percentage, so 40 becomes a
            // ratio of 0.4. Pairs without a basis row drop out through BL IS NOT NULL.
            strSql = "SELECT distinct  " + str_rt_R_FZ + ".XMBM, " + str_rt_R_FZ + ".ZRZX, " +
                str_t_fpyjbl + ".FPYJ_BM ,bl/100 fpyjbl into " + strfpyj_temp + " FROM " + str_rt_R_FZ +
                " LEFT OUTER JOIN " + str_t_fpyjbl + " ON " + str_rt_R_FZ + ".XMBM = " + str_t_fpyjbl +
                ".XM_BM AND " + str_rt_R_FZ + ".ZRZX = " + str_t_fpyjbl + ".ZRZX_BM " +
                " WHERE (" + str_t_fpyjbl + ".BL IS NOT NULL and zc_bh='" + str_zc +
                "' and ZC_LX='辅助' and fpfw ='个人')";
            ExecuteSQL(strSql);
            //先将需要计算的都先计算出来，放到临时表fpjg中
            //按工作，职位，科内岗位占比分配的所有的都计算出来，先形成一个临时表，部门都肯定有
            string strGZLR;
            strGZLR = GetTempTableName() + "_gzl ";
            // Sums workload data of type 支出分配依据 per basis, centre, person and report.
            strSql = " select xmbm fpyj,zrzx,rygh,bgly,sum(sj) yssj into " + strGZLR + " from " + str_t_hssj_R +
                " where  type = '支出分配依据' group by xmbm,zrzx,bgly,rygh ";
            ExecuteSQL(strSql);
            // Joins each basis of a pair to that basis's workload in the same centre. zs is
            // written as 0.0 here and CalcuZS is called on this table afterwards. Rows with no
            // workload have a null zrzx and are discarded.
            strSql = " insert into " + str_rt_fpR_FZ + " select * from " +
                " ( select  a." + "xmbm" + ",b.zrzx,b.rygh,a.fpyj_bm fpyj, yssj,0.0 as zs, fpyjbl,bgly from " + strfpyj_temp +
                " a left outer join " + strGZLR + " b on a.fpyj_bm=b.fpyj and " +
                " a.zrzx=b.zrzx and bgly is not null " +
                " ) as cc where zrzx is not null ";
            ExecuteSQL(strSql);
            //处理参与分配的
            string sxmbm, szrzx, ssql;
            string strFPYJ;
            double dbl;
            ssql = "select * from " + strfpyj_temp;
            OleDbDataReader dr;
            dr = null;
            GetReaders(ssql, ref cn, ref dr);
            try
            {
                while (dr.Read())
                {
                    sxmbm = dr.GetString(0);
                    szrzx = dr.GetString(1);
                    strFPYJ = dr.GetString(2);
                    dbl = GetRecorderDouble(dr, 3);
                    strFPYJ = strFPYJ.ToUpper();
                    // The basis code is upper-cased before lookup. Bases with no type in
                    // m_htFPYJ_lx are skipped, and so are workload bases (按工作(受益)量分配), which came
                    // from the insert above. The rest take their amounts from str_rt_fpR_gzl.
                    if (m_htFPYJ_lx[strFPYJ] == null) continue;
                    string sLX = m_htFPYJ_lx[strFPYJ].ToString();
                    if (sLX =="按工作(受益)量分配" ) continue ;
                    // Rows with an empty xmbm apply to every item, and the report column is filled
                    // with the literal '##'.
                    strSql = " insert into " + str_rt_fpR_FZ +
                        " select '" + EscapeSqlLiteral(sxmbm) + "',zrzx,zrgr,'" + EscapeSqlLiteral(strFPYJ) + "',sl yssj,0.0 zs," + dbl.ToString() +
                        ",'##' from " + str_rt_fpR_gzl + " where fpyj='" + EscapeSqlLiteral(strFPYJ) + "' and " +
                        "(xmbm='' or xmbm='" + EscapeSqlLiteral(sxmbm) + "') and zrzx='" + EscapeSqlLiteral(szrzx) + "'";
                    ExecuteSQL(strSql);
                }
            }
            catch (OleDbException odbe)
            {
                ShowSqlError(odbe);
            }
            finally
            {
                dr.Close();
            }
            // Drops allocation rows whose item, centre and person do not appear in the person
            // result; the match is on concatenated strings.
            strSql = " delete from " + str_rt_fpR_FZ + " where xmbm+zrzx+rygh not in ( select xmbm+zrzx+rygh from " + str_rt_R_FZ +
                " ) ";
            ExecuteSQL(strSql);

            //先要计算出系数：：
            strInfo = "正在处理【个人】辅助成本\n";

            strInfo = strInfo +
                    "计算分配系数......";
            dPro.ShowText(strInfo);
            CalcuZS(str_rt_fpR_FZ, "R");


            //读取每个核算项目，责任中心的分配依据及比例
            Hashtable hsfpyj, hsfpyjbl;
            hsfpyj = new Hashtable();
            hsfpyjbl = new Hashtable();

            // Fills two tables keyed by item, " z", centre; the i-th basis in one list pairs with
            // the i-th weight in the other.
            Get_fpyj_bl_from_FPYJBL_FZ("个人", hsfpyj, hsfpyjbl);
            string strLSTable;

            strLSTable = GetTempTableName() + "_ls";
            // Holds one partial ratio per person and basis; these are summed per person below.
            strSql = " create table " + strLSTable + " (zrzx varchar(50), rygh varchar(50), xmbm varchar(50) , fpyjbl float default 0 ) ";
            ExecuteSQL(strSql);

            strSql = " select distinct xmbm , zrzx from " + str_rt_R_FZ;
            OleDbDataReader dr2;
            dr2 = null;
            GetReaders(strSql, ref cn, ref dr2);
            try
            {
                while (dr2.Read())
                {
                    sxmbm = dr2.GetString(0);
                    szrzx = dr2.GetString(1);
                    ArrayList aryfpyj, aryfpyjbl;
                    aryfpyj = (ArrayList)hsfpyj[sxmbm + " z" + szrzx];
                    aryfpyjbl = (ArrayList)hsfpyjbl[sxmbm + " z" + szrzx];
                    // A pair without bases is only reported and gets no partial ratios, so the
                    // check further down catches it.
                    if (aryfpyj == null || aryfpyjbl == null)
                    {
                        dPro.ShowText("责任中心：" + szrzx + " 的项目:" + sxmbm + " 没有分配依据");
                        continue;
                    }
                    if (aryfpyj.Count > 0)
                    {
                        for (int i = 0; i < aryfpyj.Count; i++)
                        {
                            // A person's ratio for one basis is the workload share yssj/zs times
                            // the basis weight; 30 of 120 at weight 0.5 gives 0.125.
                            strSql = " insert into  " + strLSTable + " select zrzx,rygh,xmbm, yssj / zs*" + O2D(aryfpyjbl[i]) +
                                " from " + str_rt_fpR_FZ + " where zrzx='" + EscapeSqlLiteral(szrzx) + "'  and fpyj='" + EscapeSqlLiteral(aryfpyj[i]) + "' and xmbm='" + EscapeSqlLiteral(sxmbm) + "'";
                            ExecuteSQL(strSql);
                        }
                        continue;
                    }

                }
            }
            catch (OleDbException odbe)
            {
                ShowSqlError(odbe);
            }
            finally
            {
                dr2.Close();
            }
            //形成表
            strSql = " select zrzx,rygh , xmbm,sum(fpyjbl) fpyjbl from " + strLSTable + " group by zrzx,xmbm,rygh ";
            // Writes the summed ratio onto each person row by item, centre and person; people
            // without temporary rows keep their previous fpyjbl.
            strSql = " update " + str_rt_R_FZ + " set fpyjbl=b.fpyjbl from " + str_rt_R_FZ + " a, (" + strSql +
                ") as b  where a.xmbm =b.xmbm and a.zrzx=b.zrzx and a.rygh =b.rygh  ";
            ExecuteSQL(strSql);
            ArrayList aryXM, aryZRZX;
            aryXM = new ArrayList();
            aryZRZX = new ArrayList();
            strSql = " select xmbm,zrzx, sum(yssj) as sumyssj,sum( fpyjbl) as sumbl from " + str_rt_R_FZ + " group by xmbm,zrzx ";
            // A pair fails if its amount exceeds 1e-5 while its ratios sum below 1e-10, or if it
            // has no ratio at all.
            strSql = " select xmbm,zrzx from (" + strSql + ") as b where (sumyssj > 1e-5 and sumbl <1e-10) or sumbl is null ";
            dr = null;
            GetReaders(strSql, ref cn, ref dr);
            try
            {
                while (dr.Read())
                {
                    sxmbm = dr.GetString(0);
                    szrzx = dr.GetString(1);
                    aryXM.Add(sxmbm);
                    aryZRZX.Add(szrzx);
                }
            }
            catch (OleDbException odbe)
            {
                ShowSqlError(odbe);
            }
            finally
            {
                dr.Close();
            }
            // Each failing pair is shown with its centre name, item name and configured bases; the
            // method then closes the connection and returns false.
            if (aryXM.Count > 0)
            {
                dPro.ShowText("下列项目:没有【个人】辅助成本分配依据,数据不能分配:\n");
                for (int i = 0; i < aryXM.Count; i++)
                    dPro.ShowText(GetSingValue("select mc from " + str_t_zrzx + " where bm='" + EscapeSqlLiteral(aryZRZX[i]) + "'") +
                        "的_ " + GetSingValue("select mc from " + str_t_zrzx + " where bm='" + EscapeSqlLiteral(aryXM[i]) + "'") +
                        "成本_ （科内分配依据）" +
                        GetMultiValue(" select mc,fpyj_bm from " + str_t_fpyjbl + " a left outer join " +
                          str_t_fpyj + " b on a.fpyj_bm = b.bm where zrzx_bm='" + EscapeSqlLiteral(aryZRZX[i]) + "' and xm_bm='" + EscapeSqlLiteral(aryXM[i]) + "'") +
                        " 没有数据");
                cn.Close();
                return false;
            }
            //计算出：
            strInfo = "正在处理【个人】辅助成本\n";

            strInfo = strInfo +
                    "计算分配数据......";
            dPro.ShowText(strInfo);
            // The final amount is the original amount times the ratio, and the *1 changes nothing;
            // yssj 1000 with ratio 0.125 gives 125.
            strSql = " update " + str_rt_R_FZ + " set sj = yssj *1*fpyjbl ";
            ExecuteSQL(strSql);

            //调整小数计算精度，应该在保存完数据后：
            strInfo = "正在处理【个人】支出\n";
            strInfo += "调整数据小数精度......";
            dPro.ShowText(strInfo); 
            // Precision is adjusted only after the amounts have been written, as the preceding
            // comment requires.
            Process_XSJD_R(str_rt_R_FZ);
            cn.Close();
            return true;
        }    

    }
}
