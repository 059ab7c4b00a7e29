/*
 * Moves one report period's expense amounts onto responsibility centers and persons. It does this
 * by building SQL text and running it over OLE DB through the Global class's helpers. ProcessZC_R
 * spreads each person's summed expenses either to the person's own center or, by stored ratios,
 * over several centers, and writes the result into str_rt_R. ProcessZC_FZCB handles each report
 * period in turn: it refills four work tables, pairs centers flagged jjcbzx=1 with receiving
 * centers, checks those pairs against a participation table and calls the _K and _R splitting
 * steps. It then writes '辅助' rows back into str_rt_zc_R. ProcessZC_FZCB_FXFZ runs after all
 * periods and turns those rows into ratio-weighted rows of str_rt_zc_r_fxfz through a chain of
 * SELECT INTO tables.
 */
using System;
using System.Text;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;
namespace VELRETRO
{
    public partial class Global
    {
        /// <summary>
        /// Only bg.m_sDate and bg.m_sBH select the data. The per-person split rules come from the
        /// shared str_zc, and the record type comes from str_zc_lx. The method returns true whether
        /// or not rows were found or an OleDbException was shown.
        /// </summary>
        private static bool ProcessZC_R(CBGCL bg, FormProgressNew dPro)
        {
            string strMessage = "";
            string sql = "";
            OleDbConnection dc = ConnectDB();
            OleDbDataReader dr;
            // For any other report the method only opens and closes a connection and returns true.
            if (bg.m_sType == "R" || bg.m_sBH == "*2")
            {
                strMessage = @"正在处理【个人】支出" + "\n";
                strMessage += bg.m_sBH + "  " + bg.m_sBM + "  时间：" + bg.m_sDate;
                dPro.ShowText(strMessage);
                Hashtable htGR2KS = new Hashtable();
                sql = @" select distinct rygh+' '+xm_bm, fpfw from " + str_t_FPZC_GR2KS
                    + @" where  zc_lx='支出' and zc_bh='" + SqlEscape(str_zc) + "'";
                FillHashTable(htGR2KS, sql);

                // This maps center code bm to nbbm. It supplies zrzxnm when an amount is moved to
                // a center other than the one on the source row.
                Hashtable htZRZX = new Hashtable();
                sql = " select bm,nbbm from " + str_t_zrzx;
                FillHashTable(htZRZX, sql);
                //得到该工作量人员支出数据，分费用方式处理分费成本
                sql = " select xmbm,xmnm,zrzx,zrzxnm,rygh,rynm,sum(sj) from "
                    + str_t_hssj_R
                    + " where type = '" + SqlEscape(str_zc_lx) + @"' and sfcl=0 and bgly='" + SqlEscape(bg.m_sBH) + @"' "
                    + @" and substring(DateTime,1,6) ='" + SqlEscape(bg.m_sDate) + @"'"
                    + "  group by xmbm,xmnm,zrzx,zrzxnm,rygh,rynm";

                dr = null;

                // The query groups unprocessed (sfcl=0) rows whose first six DateTime characters
                // equal bg.m_sDate. It yields one summed sj per project, center and person
                // combination, so each combination is handled once per period.
                GetReaders(sql, ref dc, ref dr);
                try
                {
                    while (dr.Read())
                    {
                        string xmbm = dr.GetString(0);
                        string xmnm = dr.GetString(1);
                        string zrzx = dr.GetString(2);
                        string zrzxnm = dr.GetString(3);
                        string rygh = dr.GetString(4);
                        string rynm = dr.GetString(5);
                        // Column 6 is sum(sj) and is read as a double. A nonzero amount written
                        // here later lands in both numeric positions of the insert.
                        double dSJ = dr.GetDouble(6);
                        // The allocation mode for this person and project: empty means keep on the
                        // own center, '科室' means split by ratio, '依据' means skip. Any other value
                        // also falls through without writing anything.
                        string sType = o2s(htGR2KS[rygh + " " + xmbm]);
                        if (sType == "")
                        {
                            // The insert is positional, so the column order of str_rt_R must match
                            // this list: eight text values, the amount, 1, 1, then the amount
                            // again.
                            sql = @" insert into " + str_rt_R + @" values('" + SqlEscape(xmbm)
                                + "','" + SqlEscape(xmnm) + "','" + SqlEscape(zrzx) + "','" + SqlEscape(zrzxnm) + "','" + SqlEscape(rygh)
                                + "','" + SqlEscape(rynm) + "','" + SqlEscape(bg.m_sDate) + "','" + SqlEscape(bg.m_sBH) + "',"
                                + dSJ + ",1,1,"
                            + dSJ + ")";

                            //如果该条数据已经存在 则更新，否则 插入
                            if (ExecuteSQL(sql) == -1)
                            {
                                // The fallback adds the amount to yssj and sj of the row keyed by
                                // project, center, person, month and report. Repeated runs
                                // therefore accumulate rather than overwrite.
                                sql = @" update " + str_rt_R + @" set yssj = yssj+(" + dSJ + "),sj=sj+(" + dSJ
                                    + @") where xmbm='" + SqlEscape(xmbm) + @"' and zrzx='" + SqlEscape(zrzx) + @"' and rygh='" + SqlEscape(rygh)
                                    + @"' and substring(DateTime,1,6) ='" + SqlEscape(bg.m_sDate) + @"' and bgly='" + SqlEscape(bg.m_sBH) + @"'";
                                ExecuteSQL(sql);
                            }
                        }
                        else if (sType == "科室")
                        {
                            //按科室分配滴
                            Hashtable htKS = new Hashtable();
                            // This collects target center fpyj_bm → ratio bl for this person and
                            // project. The ratio is cast to text, and O2D converts it back before
                            // summing.
                            sql = @" select fpyj_bm, cast(bl as varchar(100)) from " + str_t_FPZC_GR2KS
                                + @" where rygh ='" + SqlEscape(rygh) + @"' and xm_bm='" + SqlEscape(xmbm)
                                + @"'  and zc_lx='支出' and zc_bh='" + SqlEscape(str_zc) + "'";
                            GetMultiValue(sql, htKS);
                            // A '科室' mode with no ratio rows writes nothing for this row, so its
                            // amount is not carried into str_rt_R.
                            if (htKS.Count > 0)
                            {
                                // The ratios are normalised by their sum, so they need not add up
                                // to 1 or 100.
                                double dTotalBL = 0;
                                IDictionaryEnumerator en = htKS.GetEnumerator();
                                while (en.MoveNext())
                                    dTotalBL = dTotalBL + O2D(en.Value);
                                // A zero or negative ratio total would divide by zero or flip
                                // signs, so the whole row is skipped instead.
                                if (dTotalBL > 0)
                                {
                                    en = htKS.GetEnumerator();
                                    while (en.MoveNext())
                                    {
                                        double dBL = O2D(en.Value);
                                        // Example: ratios 30 and 70 give dTotalBL = 100. With dSJ
                                        // = 200 the centers receive 60 and 140. The shares always
                                        // add back up to dSJ.
                                        double dKSSJ = dBL * dSJ / dTotalBL;
                                        // Shares smaller than 0.00001 in magnitude are dropped,
                                        // for example a tiny ratio against a small amount.
                                        if (Math.Abs(dKSSJ) < 0.00001) continue;
                                        //插入数据
                                        zrzx = en.Key.ToString();
                                        // zrzx and zrzxnm are overwritten here with the target
                                        // center. From this point the insert and the update key on
                                        // the target, not the source row's center.
                                        zrzxnm = o2s(htZRZX[zrzx]);
                                        sql = @" insert into " + str_rt_R + @" values('" + SqlEscape(xmbm)
                                            + "','" + SqlEscape(xmnm) + "','" + SqlEscape(zrzx) + "','" + SqlEscape(zrzxnm) + "','" + SqlEscape(rygh)
                                            + "','" + SqlEscape(rynm) + "','" + SqlEscape(bg.m_sDate) + "','" + SqlEscape(bg.m_sBH) + "',"
                                            + dKSSJ + ",1,1,"
                                        + dKSSJ + ")";

                                        //如果该条数据已经存在 则更新，否则 插入
                                        if (ExecuteSQL(sql) == -1)
                                        {
                                            sql = @" update " + str_rt_R + @" set yssj = yssj+(" + dKSSJ + "),sj=sj+(" + dKSSJ
                                                + @") where xmbm='" + SqlEscape(xmbm) + @"' and zrzx='" + SqlEscape(zrzx) + @"' and rygh='" + SqlEscape(rygh)
                                                + @"' and substring(DateTime,1,6) ='" + SqlEscape(bg.m_sDate) + @"' and bgly='" + SqlEscape(bg.m_sBH) + @"'";
                                            ExecuteSQL(sql);
                                        }
                                    }
                                }
                            }

                        }
                        else if (sType == "依据")
                        {
                            // '依据' rows are left for another step and nothing is written for them
                            // here.
                            continue;
                        }
                    }
                }
                catch (OleDbException ex)
                {
                    // Only OleDbException is caught. Rows handled before the error keep their
                    // inserts, because each statement runs on its own.
                    ShowSqlError(ex);
                }
                finally
                {
                    // The reader is closed even after an error. The connection is closed
                    // separately once the if block ends.
                    dr.Close();
                }
            }
            dc.Close();
            return true;
        }

        /// <summary>
        /// This refills the shared m_htFPYJ_lx with bm → sjly for every str_t_fpyj row whose lx
        /// equals the given type.
        /// </summary>
        public static void GetFPYJLX(string type)
        {
            string sql;
            sql = " select bm,sjly from " + str_t_fpyj + " where  lx ='"
                + SqlEscape(type) + "'";
            FillHashTable(m_htFPYJ_lx, sql);
        }
        /// <summary>
        /// Returns false as soon as a validation or a splitting sub-step fails, which also skips
        /// any later periods and the FXFZ step. Rows already written to str_rt_zc_R, fpxs_K or
        /// fpxs_R for earlier periods stay in place.
        /// </summary>
        private static bool ProcessZC_FZCB(ArrayList aBG, FormProgressNew dPro)
        {
            string strMessage = "";
            string sql = "";

            strMessage = @"正在处理【辅助成本】支出" + "\n";
            strMessage += "处理辅助成本......";
            dPro.ShowText(strMessage);

            // Each period is processed from scratch. The earlier period's results have already
            // been copied into str_rt_zc_R and the fpxs tables before the work tables are cleared.
            foreach (CBGCL bg in aBG)
            {
                // These deletes have no WHERE clause, so the four work tables hold only the
                // current period from here on.
                sql = " delete from " + str_rt_R_FZ;
                ExecuteSQL(sql);
                sql = " delete from " + str_rt_fpR_FZ;
                ExecuteSQL(sql);
                sql = " delete from " + str_rt_K_FZ;
                ExecuteSQL(sql);
                sql = " delete from " + str_rt_fpK_FZ;
                ExecuteSQL(sql);

                //1.处理科室级间接成本
                //1.1计算科室级间接成本(注意一级科室和二级科室之分)
                string sCLTJ, sZCTableV, sZCTableFP;
                // The shared filter for this period, a month prefix of DateTime plus bgly. It is
                // reused in every later step that touches str_rt_zc_R.
                sCLTJ = @" substring(DateTime,1,6) ='" + SqlEscape(bg.m_sDate) + @"' and bgly = '" + SqlEscape(bg.m_sBH) + @"'";
                //处理个人成本
                sql = " select a.*,b.jjcbzx from " + str_rt_zc_R + @" a left outer join "
                    + str_t_zrzx + @" b on a.zrzx = b.bm ";
                // Sums the '支出' amounts of centers flagged jjcbzx=1 per center, month and report.
                // The source center is exposed as xmbm, so it can act as the item being allocated.
                sql = @" select zrzx as xmbm ,datetime , bgly,sum(sj) as sumsj from ("
                    + sql + @") as c where c.jjcbzx =1 " + @" and " + sCLTJ + @" and xmlx='支出' group by zrzx,datetime , bgly";
                sZCTableV = sql;

                //1.2计算科室间接依据
                sql = " select bm as zrzx from " + str_t_zrzx + " where jjcbzx  in ('0','2') ";
                // Every receiving center (jjcbzx '0' or '2') is paired with every source total.
                // For example, 2 sources and 10 receivers give 20 candidate rows, each carrying
                // the source's full sum.
                sql = " select xmbm,zrzx,sumsj,datetime,bgly from (" + sql
                    + ") as d CROSS JOIN (" + sZCTableV + ") as e ";
                sql = " insert into " + str_rt_K_FZ + "( xmbm,zrzx,yssj,datetime,bgly) " + sql;
                ExecuteSQL(sql);
                //删除没有分配依据的数据
                //只要没有一条数据符合中心和科室匹配的数据，则不能分配
                ArrayList rows;
                rows = new ArrayList();
                // Any source center with no '间接成本' entry in the period-specific cyks table stops
                // the run. The table name is built from m_strZT and m_strDate.
                sql = " select distinct xmbm from " + str_rt_K_FZ
                    + " where xmbm not in ( select distinct xm from tb" + m_strZT + m_strDate + "_cyks where lx='间接成本')";
                FillArrayList1(rows, sql);
                if (rows.Count > 0)
                {
                    dPro.ShowText("下列成本中心没有定义参与分配的科室,数据不能分配:\n");
                    for (int k = 0; k < rows.Count; k++)
                        dPro.ShowText(rows[k].ToString());
                    // The method returns here before the pair filter. str_rt_K_FZ is left holding
                    // the unfiltered cross join for this period.
                    return false;

                }
                // Keeps only source/receiver pairs listed in cyks. It matches the concatenated
                // codes xmbm+zrzx against xm+zrzx.
                sql = " delete from " + str_rt_K_FZ
                    + " where xmbm+zrzx not in ( select xm+zrzx from tb" + m_strZT + m_strDate + "_cyks where lx='间接成本')";
                ExecuteSQL(sql);

                //1.3塞入相关科室中心
                sql = " select bm from " + str_t_zrzx + " where jjcbzx = 1 ";
                // Copies sj into fzcb_zc_sj for the source centers' expense rows of this period.
                // This marks the amount being passed on.
                sql = " update " + str_rt_zc_R + " set fzcb_zc_sj = sj where zrzx in ("
                    + sql + @") and xmlx='支出' and " + sCLTJ;
                ExecuteSQL(sql);

                //1.5科室间接成本的分摊
                if (!ProcessZC_FZCB_K(dPro)) return false;

                //1.6.向fpxs中插入科室成本分摊系数
                sql = " insert into " + str_rt_fpxs_K
                    + " ( xmbm,xmlx,zrzx,fpyj,fpyjbl,bgly,datetime) select xmbm,'辅助',zrzx,fpyj,fpyjbl ,'"
                    + SqlEscape(bg.m_sBH) + @"','" + SqlEscape(bg.m_sDate) + @"' from " + str_rt_fpK_FZ;
                // Copies whatever str_rt_fpK_FZ holds after the _K step into fpxs_K. Each row is
                // tagged '辅助' with this period's report and date.
                ExecuteSQL(sql);

                //2.个人级间接成本
                if (m_strHSType == "科室")
                {
                    //2.1科室的参与分配人员固定为科室长(尽量不用，因为数据错误较多)
                    //2.1.1建立科室长数据，即rygh为科室的组织内码
                    string tempTable = GetTempTableName();
                    // The primary key on zrzx allows at most one person row per center.
                    string createTable = " create table " + tempTable 
                        + " (rygh varchar(100),zrzx varchar(100),rynm varchar(100) primary key (zrzx)) ";
                    ExecuteSQL(createTable);
                    // rydy is joined to str_t_zrzx by name (a.zrzx = b.mc) to obtain the center
                    // code bm. Rows whose name has no match are dropped by the bm filter.
                    sql = " select gh as rygh,bm as zrzx, a.nbbm as rynm from "
                        + str_t_rydy + " a left outer join " + str_t_zrzx + " b "
                        + " on a.zrzx = b.mc where bm is not null ";

                    OleDbConnection dc = ConnectDB();
                    OleDbDataReader dr = null;
                    GetReaders(sql, ref dc, ref dr);
                    try
                    {
                        while (dr.Read())
                        {
                            string rygh = GetRecorderString(dr, 0);
                            string zrzx = GetRecorderString(dr, 1);
                            string rynm = GetRecorderString(dr, 2);
                            // Rows without a person number are not stored, so such centers end up
                            // without a person.
                            if (rygh == "") continue;
                            sql = " insert into " + tempTable + " values('" + SqlEscape(rygh)
                                + "','" + SqlEscape(zrzx) + "','" + SqlEscape(rynm) + "')";
                            ExecuteSQL_noerr(sql);
                        }
                    }
                    catch (OleDbException ex)
                    {
                        ShowSqlError(ex);
                    }
                    finally
                    {
                        dr.Close();
                    }
                    dc.Close();
                    //2.2.2 处理科室相关人员
                    sql = " delete from " + str_rt_zc_R + " where xmlx='辅助' and ";
                    sql += sCLTJ;
                    ExecuteSQL(sql);
                    // The left join keeps centers that have no row in the temp table, and those
                    // rows get a null rygh and rynm. Amounts of 0.001 or less in magnitude are
                    // dropped.
                    sql = " insert into " + str_rt_zc_R + " ( xmbm,xmnm,xmlx,zrzx,"
                        + @"zrzxnm,rygh,rynm,datetime,bgly,fzcb_fpyjbl,"
                        + " fzcb_zr_sj,CL_FZCB ) "
                        + " select xmbm,xmnm,'辅助',a.zrzx,"
                        + "zrzxnm,rygh,rynm,datetime,bgly,fpyjbl,"
                        + " sj,1 from " + str_rt_K_FZ + @" a left outer join "
                        + tempTable
                        + @" b on a.zrzx=b.zrzx where abs(sj)>1e-3 ";
                    ExecuteSQL(sql);
                    // The temp table is dropped only on this path. An exception thrown by an
                    // earlier helper call would leave it behind.
                    ExecuteSQL(" drop table " + tempTable);
                }
                //2.2使用科室间接成本依据表来处理
                else
                {
                    //2.2.1处理个人级间接依据
                    sql = " select xmbm, b.nbbm as bxmnm,zrzx,c.nbbm as czrzxnm,sj,datetime,bgly from "
                        + str_rt_K_FZ + @" a left outer join "
                        + str_t_zrzx + @" b on a.xmbm = b.bm left outer join "
                        + str_t_zrzx + @" c on a.zrzx = c.bm ";
                    // Adds nbbm names to str_rt_K_FZ for both the source (b) and the receiving (c)
                    // center.
                    sZCTableV = sql;
                    sql = " select * from " + str_t_cyry_fz + " where sfcy =1 ";
                    // Participants with sfcy=1 are matched on both source and receiving center. A
                    // participant with no matching amount gets a null sj, which fails the abs(sj)
                    // test and is not inserted.
                    sql = " select fzks_bm,bxmnm,zrzx_bm,czrzxnm,ry_gh,rynm,sj,datetime,bgly from ("
                        + sql + ") as d left outer join  (" + sZCTableV
                        + ") as e on d.fzks_bm = e.xmbm and e.zrzx = d.zrzx_bm where abs(sj)> 1e-10";
                    sql = " insert into " + str_rt_R_FZ
                        + "( xmbm,xmnm,zrzx,zrzxnm,rygh,rynm,yssj,datetime,bgly) " + sql;
                    ExecuteSQL(sql);
                    //2.2.3检查没有参与分配人员的情况
                    //2.2.3.1科室没有参与人
                    sql = " select zrzx from " + str_rt_K_FZ
                        + " where zrzx not in ( select distinct zrzx from " + str_rt_R_FZ
                        + ") and abs(sj)>0.0001";
                    // Stops when a receiving center with a nonzero amount got no participant row.
                    // Otherwise its share would vanish.
                    rows = new ArrayList();
                    FillArrayList1(rows, sql);
                    if (rows.Count > 0)
                    {
                        dPro.ShowText("下列责任中心没有间接成本分配依据或参与分配人员");
                        for (int k = 0; k < rows.Count; k++)
                            dPro.ShowText(rows[k].ToString());
                        return false;
                    }

                    //2.2.3.2辅助没有依据人
                    sql = " select xmbm from " + str_rt_K_FZ
                        + " where xmbm not in ( select distinct xmbm from " + str_rt_R_FZ
                        + ") and abs(sj)>0.0001";
                    // The same check for source centers: every nonzero source in str_rt_K_FZ must
                    // reach at least one person.
                    rows = new ArrayList();
                    FillArrayList1(rows, sql);
                    if (rows.Count > 0)
                    {
                        dPro.ShowText("下列辅助成本没有个人级间接成本分配依据或参与分配人员");
                        for (int k = 0; k < rows.Count; k++)
                            dPro.ShowText(rows[k].ToString());
                        return false;
                    }
                    //2.2.4个人级成本分摊
                    if (!ProcessZC_FZCB_R(dPro)) return false;
                    //2.2.5添加fpxs
                    sql = " insert into " + str_rt_fpxs_R
                        + " ( xmbm,xmlx,zrzx,rygh,fpyj,fpyjbl,bgly,datetime) select xmbm,'辅助',zrzx,rygh,fpyj,fpyjbl ,'"
                        + SqlEscape(bg.m_sBH) + @"','" + SqlEscape(bg.m_sDate) + @"' from " + str_rt_fpR_FZ;
                    // Copies the person-level ratios left in str_rt_fpR_FZ by the _R step into
                    // fpxs_R. They are tagged with this period's report and date.
                    ExecuteSQL(sql);
                    //2.2.6添加rt_zc_r
                    sql = " delete from " + str_rt_zc_R + " where xmlx='辅助' and " + sCLTJ;
                    // Replaces this period's '辅助' rows with person-level rows from str_rt_R_FZ.
                    // Amounts of 0.001 or less in magnitude are left out.
                    ExecuteSQL(sql);
                    sql = " insert into " + str_rt_zc_R + " ( xmbm,xmnm,xmlx,zrzx,"
                        + @"zrzxnm,rygh,rynm,datetime,bgly,fzcb_fpyjbl,"
                        + " fzcb_zr_sj,CL_FZCB ) "
                        + " select xmbm,xmnm,'辅助',zrzx,"
                        + "zrzxnm,rygh,rynm,datetime,bgly,fpyjbl,"
                        + " sj,1 from " + str_rt_R_FZ + " where abs(sj)>1e-3";
                    ExecuteSQL(sql);
                }

                //3.将传输过来的数据，并不是在本卡挂向本科室的数据的CL_FZCB字段设为1
                sql = " update " + str_rt_zc_R +
                    " set cl_fzcb = 1 where substring(DateTime,1,6) ='" + SqlEscape(bg.m_sDate) + @"' and  bgly = '" + SqlEscape(bg.m_sBH) + @"'";
                // Marks every str_rt_zc_R row of this period, including the newly written '辅助'
                // rows, with cl_fzcb = 1.
                ExecuteSQL(sql);
                sql = " update " + str_rt_zc_R + " set cl_fzcb =1 where " + sCLTJ;
                ExecuteSQL(sql);
            }
            // Runs once over all periods after the loop. Its boolean result is not checked here.
            ProcessZC_FZCB_FXFZ(aBG, dPro);
            return true;
        }
        /// <summary>
        /// 处理辅助成本分项辅助
        /// </summary>
        private static bool ProcessZC_FZCB_FXFZ(ArrayList aBG, FormProgressNew dPro)
        {
            // Each period gets a new temp-table base name. The derived tables add the suffixes
            // "1", "11" and "111" to it.
            foreach (CBGCL bg in aBG)
            {
                string tempTable;
                string sql;
                string date;
                string bgly;
                date = bg.m_sDate;
                bgly = SqlEscape(bg.m_sBH);
                //6.do the FZ_FZ
                //将分摊结果按照分配科室，分配个人统计,考虑像一般检查科那类只有辅助科室列表，但没有辅助科室列表下任人员的情况
                //用置没参与人员来解决
                tempTable = GetTempTableName();
                // SELECT INTO needs the target table not to exist, so any table left under this
                // name is dropped first.
                sql = " drop table " + tempTable;
                ExecuteSQL(sql);
                // Sums fzcb_zr_sj of this period's '辅助' rows per source center (zrzx_from),
                // receiving center and person.
                sql = "select  xmbm zrzx_from, zrzx,rygh,datetime,bgly,"
                    + "sum(fzcb_zr_sj) sj into " + tempTable + " from " + str_rt_zc_R
                    + " where xmlx='辅助' and bgly='" + bgly + "'"
                    + " and substring(DateTime,1,6) ='" + SqlEscape(date) + "'"
                    + " group by xmbm , zrzx,rygh,datetime,bgly";
                ExecuteSQL(sql);

                //计算分摊系数
                string fromTables;
                // Sums the '支出' amounts of each source center per project xmbm. These are the
                // amounts that get distributed.
                fromTables = tempTable + "1";//科室群体分摊情况
                sql = " select xmbm,zrzx,datetime,bgly,sum(sj) sj into "
                    + fromTables + " from " + str_rt_zc_R + " where bgly='" + bgly
                    + "' and zrzx in ( select zrzx_from from " + tempTable + ") "
                    + " and xmlx='支出' group by xmbm,zrzx,datetime,bgly";
                ExecuteSQL(sql);
                string totalTable;
                totalTable = fromTables + "1";//用来计算参与分配的部门的总分摊额
                // Totals the per-project amounts of each source center, which gives the
                // denominator for the ratios.
                sql = " select zrzx,datetime,bgly,sum(sj) totalsj into "
                    + totalTable + " from " + fromTables + "  group by zrzx,datetime,bgly";
                ExecuteSQL(sql);
                //计算相应的科室分配比例
                string blTable;
                blTable = totalTable + "1";
                // bl = amount received / (0.001 + source total). Example: a receiver got 50 from a
                // source whose total is 200, so bl ≈ 0.25. The 0.001 keeps the division defined
                // when the total is 0.
                sql = " select a.zrzx_from,a.zrzx,a.rygh,a.datetime,a.bgly, "
                    + " a.sj/(1e-3+b.totalsj) bl into " + blTable
                    + " from "
                    + tempTable + " a ," + totalTable
                    + " b where a.zrzx_from=b.zrzx and a.datetime=b.datetime and a.bgly=b.bgly ";
                ExecuteSQL(sql);
                //塞入结果
                sql = " insert into " + str_rt_zc_r_fxfz + " select "
                    + " yssj.xmbm,'辅助',"
                    + "yssj.zrzx,"
                    + "bl.zrzx,"
                    + "bl.rygh,"
                    + "yssj.datetime,yssj.bgly, "
                    + " yssj.sj*bl.bl from " + fromTables + " yssj,"
                    + blTable + " bl  where yssj.zrzx=bl.zrzx_from and yssj.bgly=bl.bgly and yssj.datetime=bl.datetime ";
                // Each project amount of a source is multiplied by each receiver's bl. Example:
                // project sj 80 × 0.25 gives 20 for that receiver and person, tagged '辅助'.
                ExecuteSQL(sql);


            }
            return true;

        }
        /// <summary>
        /// 不考虑任的定义
        /// </summary>
        private static bool ProcessZC_FZCB_FXFZ_notrdy(ArrayList aBG, FormProgressNew dPro)
        {
            //6.do the FZ_FZ
            //将分摊结果按照分配科室，分配个人统计,考虑像一般检查科那类只有辅助科室列表，但没有辅助科室列表下任人员的情况
            //用置没参与人员来解决
            foreach (CBGCL bg in aBG)
            {
                string tempTable;
                string sql;
                string date;
                string bgly;
                date = bg.m_sDate;
                bgly = SqlEscape(bg.m_sBH);
                tempTable = GetTempTableName();
                sql = " drop table " + tempTable;
                ExecuteSQL(sql);

                // Unlike ProcessZC_FZCB_FXFZ, there is no month filter here. Every period of this
                // report is grouped, with datetime kept as a grouping column.
                sql = "select  xmbm zrzx_from, zrzx,rygh,datetime,bgly,"
                    + "sum(fzcb_zr_sj) sj into " + tempTable + " from " + str_rt_zc_R
                    + " where xmlx='辅助' and bgly='" + bgly + "'"
                    + " group by xmbm , zrzx,rygh,datetime,bgly";
                ExecuteSQL(sql);

                string fromTables;
                fromTables = tempTable + "1";
                sql = " select xmbm,zrzx,datetime,bgly,sum(sj) sj into "
                    + fromTables + " from " + str_rt_zc_R + " where bgly='" + bgly
                    + "' and zrzx in ( select zrzx_from from " + tempTable + ") "
                    + " and xmlx='支出' group by xmbm,zrzx,datetime,bgly";
                ExecuteSQL(sql);
                string totalTable;
                totalTable = fromTables + "1";
                sql = " select zrzx,datetime,bgly,sum(sj) totalsj into "
                    + totalTable + " from " + fromTables + "  group by zrzx,datetime,bgly";
                ExecuteSQL(sql);
                string blTable;
                blTable = totalTable + "1";
                // Uses 1e-9 instead of 1e-3 as the guard added to the denominator.
                sql = " select a.zrzx_from,a.zrzx,a.rygh,a.datetime,a.bgly, "
                    + " a.sj/(1e-9+b.totalsj) bl into " + blTable
                    + " from "
                    + tempTable + " a ," + totalTable
                    + " b where a.zrzx_from=b.zrzx and a.datetime=b.datetime and a.bgly=b.bgly ";
                ExecuteSQL(sql);



                // Writes one more value than ProcessZC_FZCB_FXFZ, a trailing 0. The target table
                // must therefore have a matching extra column when this variant runs.
                sql = " insert into " + str_rt_zc_r_fxfz
                    + " select "
                    + " yssj.xmbm,'辅助',"
                    + "yssj.zrzx,"
                    + "bl.zrzx,"
                    + "bl.rygh,"
                    + "yssj.datetime,yssj.bgly, "
                    + " yssj.sj*bl.bl ,0 from " + fromTables + " yssj,"
                    + blTable + " bl  where yssj.zrzx=bl.zrzx_from and yssj.bgly=bl.bgly and yssj.datetime=bl.datetime ";
                ExecuteSQL(sql);


            }
            return true;

        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal. For example,
        /// a'b becomes a''b. A null value becomes an empty string.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

    }

}
