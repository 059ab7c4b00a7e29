/*
 * Allocates material and drug cost with the same formula scheme as project cost. PrcessWLCB loads
 * the type '2' formulas that start with "/WL" and clears the period's material tables and its srlx
 * '2' rows in _xmcb_sr and _ypwc_cb. It then hands the formulas to PrcessWLCB_. That method stores
 * material income (MedItemFlag '2') in _xmcb_sr and, for each formula, either writes unit cost
 * prices to _ypwc_cb (a "/CB" formula) or spreads selected cost over income into _wlcb_ks.
 * PrcessYPCB follows the same shape for type '0' formulas starting with "/YP" or "/KD", through
 * PrcessYPCB_. Both end by rolling the department table up into the _yj and _fyys tables.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using ICSharpCode.SharpZipLib.Zip;
using DevExpress.Utils;
namespace VELRETRO
{
    public partial class Global
    {
        /// <summary>
        /// Income collection and allocation run in a single call here, unlike PrcessXMCB_. Income
        /// is stored first, and every formula then allocates against the income table built in this
        /// call. The source is always the InsIncomeInterFace_doc view under the HIS prefix.
        /// mzzytype "2" leaves InnerOuterFlag unfiltered.
        /// </summary>
        public static void PrcessWLCB_(FormProgressNew progress,string bgly,string mzzytype,ArrayList saKD,string m_constr_his)
        {
            string gs, sql;
            string ksorxm = "";
            string not;
            string temp;
            string m_fromdep;
            // The zrzx and zcxm scratch tables are truncated again for each formula.
            string zrzxTable=GetTempTableName()+"_zrzx";
            sql = " create table " + zrzxTable + " ( zrzx varchar(250))";
            ExecuteSQL(sql);
            string zcxmTable = GetTempTableName() + "_zcxm";
            sql = " create table " + zcxmTable + " ( zcxm varchar(250))";
            ExecuteSQL(sql);           
            string i_str_constr_his = "";

            i_str_constr_his = m_constr_his + "InsIncomeInterFace_doc";
            string condition;
            
            // The date range is the whole month, built from the first six characters of m_strDate
            // plus "01" and "31". Only MedItemFlag '2' rows count, and the ztxx filter applies
            // only when m_hiszt is set.
            condition = " CountDate between '" + m_strDate.Substring(0, 6) + "01' and  '" + m_strDate.Substring(0, 6) + "31' ";
            if(mzzytype!="2")
            condition=condition+" and InnerOuterFlag='" + mzzytype + "' ";
            condition += " and MedItemFlag='2' ";
            if(m_hiszt!="")condition=condition+" and ztxx='"+m_hiszt+"' ";
            condition+=" and  abs(OutQuan)>0.001 and amount/outquan>0 ";

            progress.ShowText("正在处理收入归集[此过程需要几分钟]:  ......\n");
            string m_hisitem_out=GetTempTableName()+"_total";
            // Income is keyed by ItemCode, aliased as ProviceItemCode so the later queries use the
            // same column names as the project-cost code.
            sql=" select ItemCode ProviceItemCode,checkdepCode,sum(Amount) Amount,sum(OutQuan) OutQuan into "+ m_hisitem_out + " from "+i_str_constr_his+"  where "+condition+" group by ItemCode,checkdepCode";
            ExecuteSQL(sql);
            // Department codes are always translated through _zrzxbmdz. Codes with no match keep
            // their HIS value.
            sql = " update " + m_hisitem_out + " set checkdepCode=b.zrzx_cbhs from " + m_hisitem_out + " a, tb" + m_strZT + m_strDate.Substring(0, 6) + "_zrzxbmdz b where a.checkdepCode=b.zrzx_his";
            ExecuteSQL(sql);
            // After summing, rows whose net quantity is practically zero or whose unit price is
            // negative are removed. Rows with a zero unit price stay.
            sql="delete from "+m_hisitem_out+" where abs(OutQuan)<=0.001 or amount/outquan<0 ";
            ExecuteSQL(sql);
            // Grouping again merges departments that were translated to the same code. The result
            // goes into a table with suffix "1", which all later steps use.
            sql=" select ProviceItemCode,checkdepCode,sum(Amount) Amount,sum(OutQuan) OutQuan into "+m_hisitem_out+"1 from "+m_hisitem_out+" group by ProviceItemCode,checkdepCode ";
            ExecuteSQL(sql);
            m_hisitem_out=m_hisitem_out+"1";
            // Material income is stored with srlx '2'. PrcessWLCB deletes those rows before this
            // runs.
            sql="insert into tb"+m_strZT+m_strDate.Substring(0,6)+"_xmcb_sr select ProviceItemCode,'2','"+mzzytype+"',checkdepCode,sum(OutQuan),sum(Amount) from "+m_hisitem_out+" group by ProviceItemCode,checkdepCode";
            ExecuteSQL(sql);

            string m_yjzctable = "tb" + m_strZT + m_strDate.Substring(0, 6) + "_wlcb_yj";
            string m_depzctable = "tb" + m_strZT + m_strDate.Substring(0, 6) + "_wlcb_ks";
            m_fromdep="";
            int i = 0;
            // The index only advances at the end of the loop body, so any path that leaves the
            // body early must be a return.
            while (i < saKD.Count)
            {
                gs = saKD[i].ToString();
                CXMCBFormula Formula=new CXMCBFormula();

                CheckGS_XMCB(gs, ref ksorxm, Formula);
                sql = " truncate table  " + zrzxTable;
                ExecuteSQL(sql);
                sql = " truncate table " + zcxmTable;
                ExecuteSQL(sql);
                progress.ShowText("正在处理公式: "+gs+" ......\n");
                progress.ShowText("1.分解责任中心  ......\n");
                // A null zrzx is treated like an empty one, which selects every bm from
                // str_t_zrzx.
                if (Formula.zrzx == null)
                    gs = "";
                else
                    gs = Formula.zrzx.Trim();
                if (gs == "")
                {
                    sql = " insert into " + zrzxTable + " select bm from " + str_t_zrzx;
                    ExecuteSQL(sql);
                }
                else
                {
                    // Same term rules as in project cost: '&' separates terms, "/E" negates a
                    // term, and "/L" left "/V" right goes to GetSubSql. Terms without "/L" are
                    // ignored.
                    string[] s = gs.Split('&');
                    temp = " 1=1 ";
                    for (int k = 0; k < s.GetLength(0); k++)
                    {
                        gs = s[k].Trim();
                        if (gs == "")
                            continue;
                        if (gs.IndexOf("/E") != -1) { not = "not"; gs = gs.Substring(gs.IndexOf("/E") + 2); }                        
                        else not = "";
                        if (gs.IndexOf("/L") != -1)
                        {
                            ksorxm = gs.Substring(gs.IndexOf("/L") + 2);
                            if (gs.IndexOf("/V") == -1)
                            {
                                progress.ShowText("公式定义错误 : " + s[k] + " 中没有定义 /V ");
                                return ;
                            }
                            m_fromdep = ksorxm.Substring(ksorxm.IndexOf("/V") + 2);
                            ksorxm = ksorxm.Substring(0, ksorxm.IndexOf("/V"));
                            temp = temp + " and " + GetSubSql("责任中心", ksorxm, m_fromdep, not);
                        }
                    }
                    sql = " insert into "+zrzxTable+" select bm from "+str_t_zrzx+" where " + temp;
                    ExecuteSQL(sql);
                }
                progress.ShowText("2.分解支出项目  ......\n");
                gs = Formula.formula.Trim();
                // A "/CB" formula allocates nothing. It only writes srlx '2' unit cost prices into
                // _ypwc_cb. The setting '卫材成本价计算' in tbyyjbxx_zt chooses how the price is found.
                if (gs == "/CB")
                {
                    progress.ShowText("3.计算采购成本  ......\n");
                    string tbypwc = "tb" + m_strZT + m_strDate.Substring(0, 6) + "_ypwc_cb";
                    string pricemode =GetSingValue(" select sj from tbyyjbxx_zt where zt='"+m_strZT+"' and mc = '卫材成本价计算'");
                    if (pricemode == "0" || pricemode == "")
                    {
                        // Price is the summed Amount over the summed OutQuan per item; adding 1e-9
                        // keeps the divisor from being zero. Prices above 2100 lose 100 and the
                        // rest are divided by 1.05. Example: 2600 gives 2500, and 210 gives 200.
                        sql = " select ItemCode ProviceItemCode,sum(Amount) /(1e-9+sum(OutQuan)) price from " + i_str_constr_his + " where " + condition + " group by ItemCode";
                        sql = "insert into " + tbypwc + " select  ProviceItemCode,'2',(case when price>2100 then price-100 else price/1.05 end)  from (" + sql + ") as a ";
                        ExecuteSQL(sql);
                    }
                    else
                        if (pricemode == "2")
                        {
                            // Mode "2" takes an SQL expression over the column price from the
                            // setting '卫材成本价计算sql'. If that setting is empty, the same fixed
                            // expression as the default mode is used.
                            string pricesql =GetSingValue(" select sj from tbyyjbxx_zt where zt='"+m_strZT+"' and mc='卫材成本价计算sql'");
                            if(pricesql=="")
                                pricesql="case when price>2100 then price-100 else price/1.05 end";
                            sql = " select ItemCode ProviceItemCode,sum(Amount) /(1e-9+sum(OutQuan)) price from " + i_str_constr_his + " where " + condition + " group by ItemCode";
                            sql = "insert into " + tbypwc + " select  ProviceItemCode,'2',(" + pricesql + ")  from (" + sql + ") as a ";
                            ExecuteSQL(sql);
                        }
                        else
                        {
                            string tempsql1 = GetTempTableName() + "a";
                            string tempsql2 = GetTempTableName() + "b";
                            // This mode uses the cost recorded in InsMatCountInterFace. Quantity
                            // per item comes from the income view, and ActualAmount per item is
                            // then divided by that quantity. Items with no matching quantity keep
                            // their summed ActualAmount as je.
                            sql = " select ItemCode ProviceItemCode,sum(OutQuan) sl into "+tempsql1 +" from " + i_str_constr_his + " where " + condition + " group by ItemCode";
                            ExecuteSQL(sql);
                            // This filter keeps only the month and, when set, InnerOuterFlag. The
                            // ztxx and MedItemFlag conditions of the income query do not apply to
                            // InsMatCountInterFace.
                            string tempsqldatacondition=" CountDate between '" + m_strDate.Substring(0, 6) + "01' and  '" + m_strDate.Substring(0, 6) + "31' ";;
                            if(mzzytype!="2")
                            tempsqldatacondition=tempsqldatacondition+" and InnerOuterFlag='" + mzzytype + "' ";
                            sql = " select ProviceItemCode,sum(ActualAmount) je into "+tempsql2+" from "+m_constr_his+"InsMatCountInterFace where "+tempsqldatacondition+" group by ProviceItemCode";
                            ExecuteSQL(sql);
                            sql=" update " + tempsql2 + " set je = je /(1e-9+sl) from " + tempsql2 + " a , " + tempsql1 + " b where a.ProviceItemCode=b.ProviceItemCode ";
                            ExecuteSQL(sql);
                            sql = "insert into " + tbypwc + " select  ProviceItemCode,'2',je  from " + tempsql2;
                            ExecuteSQL(sql);
                            // Both scratch tables are dropped here, because tempsql1 is created
                            // again under the same name by the next SELECT INTO.
                            ExecuteSQL(" drop table "+tempsql2);
                            ExecuteSQL(" drop table " + tempsql1);

                            // Income items that still have no srlx '2' price and are marked flag
                            // '2' in his_srxm receive the fixed price formula as a fallback.
                            sql = " select * into " + tempsql1 + " from " + i_str_constr_his + " where " + condition + " and ItemCode not in ( select srxm from " + tbypwc + " where srlx='2') ";
                            ExecuteSQL(sql);
                            sql = " select  ItemCode ProviceItemCode,sum(Amount) /(1e-9+sum(OutQuan))  price from " + tempsql1 + " where  ItemCode in ( select ProviceItemCode from " + m_constr_his + "his_srxm where  flag='2') group by ItemCode";
                            sql = "insert into " + tbypwc + " select ProviceItemCode,'2',(case when price>2100 then price-100 else price/1.05 end)   from (" + sql + ") as a ";
                            ExecuteSQL(sql);
                            ExecuteSQL(" drop table " + tempsql1);
                        }
                }
                else
                {
                    string sub;
                    string extrsql = "*1";
                    string[] s1 = gs.Split('}');
                    // The text after the first '}' becomes extrsql, appended to every SJ sum; it
                    // defaults to "*1".
                    if (s1.GetLength(0) > 1) extrsql = s1[1]; extrsql = extrsql.Trim();
                    bool excepztable=false;
                    string zrzxk = GetTempTableName() + "_kszc"; ;
                    sql = " create table " + zrzxk + " (zrzx varchar(50))";
                    ExecuteSQL(sql);
                    // "/K" names departments explicitly. The text between "/K" and the next '}' is
                    // split on ',', and entries without "/L" are inserted into zrzxk. If "/Z" also
                    // appears, the formula is rewritten to start with "{/Z" for the parse below.
                    if (gs.IndexOf("/K") != -1)
                    {
                        excepztable = true;
                        if (gs.IndexOf("/Z") != -1)
                        {
                            ksorxm = gs.Substring(0, gs.IndexOf("/Z"));
                            gs = "{" + gs.Substring(gs.IndexOf("/Z")).Trim();
                        }
                        else
                        {
                            ksorxm=gs;
                            gs="";
                        }
                        ksorxm = ksorxm.Substring(1);
                        ksorxm = ksorxm.Substring(ksorxm.IndexOf("/K") + 2);
                        ksorxm=ksorxm.Split('}')[0];
                        string[] ZZ=ksorxm.Split(',');
                        for (int z=0;z<ZZ.GetLength(0);z++)
                        {
                            ksorxm =ZZ[z].Trim();
                            if (ksorxm.IndexOf("/L") == -1)
                            {
                                sql = " insert into " + zrzxk + " values('" + ksorxm + "')";
                                ExecuteSQL(sql);
                            }
                        }
                    }
                    // Without "/Z" every zcxm code is taken and mode "ZH" is used. With it, a bare
                    // "/Z" or "/ZH" still takes every code, while other text is filtered with
                    // GetSubSql("支出项目", ...).
                    if (gs.IndexOf("/Z") == -1 && gs.IndexOf("/ZH") == -1)
                    {
                        sql = " insert into " + zcxmTable + " select dm from " + str_t_zc_xm;
                        ExecuteSQL(sql);
                        sub = "ZH";
                    }
                    else
                    {
                        s1 = gs.Split('}');
                        if (s1.GetLength(0) > 1) extrsql = s1[1]; gs = s1[0].Substring(1).Trim();
                        if (gs.IndexOf("/ZH") != -1) sub = "ZH"; else sub = "Z";
                        if (gs == "/Z" || gs == "/ZH")
                        {
                            sql = " insert into " + zcxmTable + " select dm from " + str_t_zc_xm;
                            ExecuteSQL(sql);
                        }
                        else
                        {
                            string[] s = gs.Split('&');
                            temp = " 1=1 ";
                            for (int k = 0; k < s.GetLength(0); k++)
                            {
                                gs = s[k].Trim();
                                if (gs == "")
                                    continue;
                                if (gs.IndexOf("/E") != -1) { not = "not"; gs = gs.Substring(gs.IndexOf("/E") + 2); }
                                else not = "";
                                if (gs.IndexOf("/L") != -1)
                                {
                                    ksorxm = gs.Substring(gs.IndexOf("/L") + 2);
                                    if (gs.IndexOf("/V") == -1)
                                    {
                                        progress.ShowText("公式定义错误 : " + s[k] + " 中没有定义 /V ");
                                        return;
                                    }
                                    m_fromdep = ksorxm.Substring(ksorxm.IndexOf("/V") + 2);
                                    ksorxm = ksorxm.Substring(0, ksorxm.IndexOf("/V"));
                                    temp = temp + " and " + GetSubSql("支出项目", ksorxm, m_fromdep, not);
                                }
                            }
                            sql = " insert into " + zcxmTable + " select dm from " + str_t_zc_xm + " where " + temp;
                            ExecuteSQL(sql);
                        }
                    }
                    
                    progress.ShowText("3.开始处理支出: " + m_strDate + "  .....\n");
                    string m_zc_table = GetTempTableName() + "_zc";
                    // m_zc_table collects this formula's cost rows by zcxm code, origin zrzx_from
                    // and target zrzx. Direct rows keep the default empty zrzx_from.
                    sql = " create table " + m_zc_table + " (xmbm varchar(50),zrzx_from varchar(50) default '' ,zrzx varchar(50),sj float default 0 )";
                    ExecuteSQL(sql);
                    // Mode "ZH" adds the '辅助' rows from str_t_zc_r_fxfz and the '支出' rows reduced
                    // by fzcb_zc_sj. Mode "Z" takes only the '支出' rows at full SJ. Departments
                    // come from zrzxTable, or from zrzxk when /K was given.
                    if (sub == "ZH")
                    {
                        //计算第二次分摊的内容
                        progress.ShowText("处理分配后支出: " + m_strDate + "  .....\n");

                        progress.ShowText("正在处理间接成本[需要几分钟] .....\n");

                        if (!excepztable)
                            sql = "insert  into " + m_zc_table + "  select [XMBM],  [ZRZX_FROM], [ZRZX], sum([SJ]" + extrsql + ")  from " + str_t_zc_r_fxfz + " where xmlx ='辅助' and xmbm in (select zcxm from " + zcxmTable + ") and zrzx in ( select zrzx from " + zrzxTable + ") group by [XMBM],  [ZRZX_FROM], [ZRZX]";
                        else
                            sql = "insert  into " + m_zc_table + "  select [XMBM],  [ZRZX_FROM], [ZRZX], sum([SJ]" + extrsql + ")  from " + str_t_zc_r_fxfz + " where xmlx ='辅助' and xmbm in (select zcxm from " + zcxmTable + ") and zrzx in ( select zrzx from " + zrzxk + ") group by [XMBM],  [ZRZX_FROM], [ZRZX]";
                        
                        ExecuteSQL(sql);
                        
                        progress.ShowText("正在处理直接成本 .....\n");
                        if (!excepztable)
                            sql = "insert  into " + m_zc_table + " ([XMBM],  [ZRZX],sj)  select [XMBM], [ZRZX], sum((SJ-fzcb_zc_sj)" + extrsql + ")  from " + str_t_zc_R + " where xmlx ='支出' and xmbm in (select zcxm from " + zcxmTable + ") and zrzx in ( select zrzx from " + zrzxTable + ") group by [XMBM],   [ZRZX]";
                        else
                            sql = "insert  into " + m_zc_table + " ([XMBM],  [ZRZX],sj)  select [XMBM], [ZRZX], sum((SJ-fzcb_zc_sj)" + extrsql + ")  from " + str_t_zc_R + " where xmlx ='支出' and xmbm in (select zcxm from " + zcxmTable + ") and zrzx in ( select zrzx from " + zrzxk + ") group by [XMBM],   [ZRZX]";

                        ExecuteSQL(sql);
                    }
                    else
                        if (sub == "Z")
                        {
                            progress.ShowText("处理分配前直接支出: " + m_strDate + "  .....\n");
                            if (!excepztable)
                                sql = "insert  into " + m_zc_table + " ([XMBM],  [ZRZX],sj)  select [XMBM], [ZRZX], sum(SJ" + extrsql + ")  from " + str_t_zc_R + " where xmlx ='支出' and xmbm in (select zcxm from " + zcxmTable + ") and zrzx in ( select zrzx from " + zrzxTable + ") group by [XMBM],   [ZRZX]";
                            else
                                sql = "insert  into " + m_zc_table + " ([XMBM],  [ZRZX],sj)  select [XMBM], [ZRZX], sum(SJ" + extrsql + ")  from " + str_t_zc_R + " where xmlx ='支出' and xmbm in (select zcxm from " + zcxmTable + ") and zrzx in ( select zrzx from " + zrzxk + ") group by [XMBM],   [ZRZX]";
                            
                            ExecuteSQL(sql);
                        }
                    // Without /K, each selected department's costs are spread over its own income
                    // items in proportion to their income. Example: items 300 and 100 with a cost
                    // of 80 receive 60 and 20. If the selected departments have no positive
                    // income, nothing is allocated, but the loop still moves on to the next
                    // formula.
                    if (!excepztable)
                    {
                        progress.ShowText("正在处理全院级分摊....");
                        string srtable = GetTempTableName() + "_yjsr";
                        sql = " select ProviceItemCode,sum(Amount) Amount,sum(OutQuan) OutQuan into " + srtable + " from " + m_hisitem_out + " where checkdepcode in (select zrzx from "+zrzxTable+") group by ProviceItemCode";
                        ExecuteSQL(sql);
                        sql = " select sum(Amount) from " + srtable;
                        double sumAmount = GetSingValueDouble(sql);
                        if (sumAmount > 0)
                        {
                            string zctotaltable = GetTempTableName() + "_zc_yj";
                            sql = " select xmbm,zrzx_from,sum(sj) sj into " + zctotaltable + " from " + m_zc_table + " group by xmbm,zrzx_from";
                            ExecuteSQL(sql);

                            progress.ShowText("正在处理科室级分摊....");
                            string depzrzxtable = GetTempTableName() + "_srzrzxtotal";
                            sql = " select checkdepCode,sum(Amount) amounttotal into " + depzrzxtable + " from " + m_hisitem_out + " group by checkdepCode";
                            ExecuteSQL(sql);
                            ArrayList sa_temp = new ArrayList();
                            sql = " select zrzx from "+zrzxTable+" order by zrzx";
                            FillArrayList1(sa_temp, sql);
                            for (int j = 0; j < sa_temp.Count; j++)
                            {
                                ksorxm = sa_temp[j].ToString();
                                progress.ShowText("正在处理科室:" + ksorxm + "....");
                                sql = "select amounttotal from " + depzrzxtable + " where checkdepCode='" + ksorxm + "'";
                                sumAmount = GetSingValueDouble(sql);
                                // A department with no positive income is skipped, so its costs
                                // stay unallocated. This also keeps the divisor positive.
                                if (sumAmount <= 0)
                                    continue;
                                sql = " insert into " + m_depzctable + " select ProviceItemCode,zrzx_from,'" + ksorxm + "' ,xmbm,Amount*sj/" + sumAmount.ToString() + " sj  from (select * from " + m_hisitem_out + " where checkdepCode='" + ksorxm + "') as  a,(select * from  " + m_zc_table + " where zrzx='" + ksorxm + "') as  b ";
                                ExecuteSQL(sql);
                            }
                        }
                    }
                    else//除分摊科室以外的
                    {
                        progress.ShowText("正在处理全院级分摊....");
                        string srtable = GetTempTableName() + "_yjsr";
                       
                        sql = " select ProviceItemCode,sum(Amount) Amount,sum(OutQuan) OutQuan into " + srtable + " from " + m_hisitem_out + " where checkdepcode in (select zrzx from " + zrzxTable + ") group by ProviceItemCode";
                        ExecuteSQL(sql);
                        sql = " select sum(Amount) from " + srtable;
                        double sumAmount = GetSingValueDouble(sql);
                        if (sumAmount > 0)
                        {
                            string zctotaltable = GetTempTableName() + "_zc_yj";
                            sql = " select xmbm,zrzx_from,sum(sj) sj into " + zctotaltable + " from " + m_zc_table + "  where zrzx in (select zrzx from " + zrzxk + ") group by xmbm,zrzx_from";
                            ExecuteSQL(sql);

                            progress.ShowText("正在处理科室级分摊....");
                            ArrayList sa_temp = new ArrayList();
                            sql = " select zrzx from " + zrzxk + " order by zrzx";
                            FillArrayList1(sa_temp, sql);
                            for (int j = 0; j < sa_temp.Count; j++)
                            {
                                ksorxm = sa_temp[j].ToString();
                                progress.ShowText("正在处理科室:" + ksorxm + "....");
                                sql = " insert into " + m_depzctable + " select ProviceItemCode,zrzx_from,'" + ksorxm + "' ,xmbm,Amount*sj/" + sumAmount.ToString() + " sj  from  " + srtable + "   a,(select * from  " + m_zc_table + " where zrzx='" + ksorxm + "') as  b ";
                                ExecuteSQL(sql);
                            }
                        }
                    }
                }
                i++;
            }
            progress.ShowText("正在复制数据....");
        }
        /// <summary>
        /// Drug cost run. It loads type '0' formulas, clears the period's _ypcb tables and the srlx
        /// '0' rows of _xmcb_sr and _ypwc_cb, and passes "/YP" and "/KD" formulas to PrcessYPCB_
        /// with mzzytype "2". It then rebuilds _ypcb_yj and _ypcb_fyys from _ypcb_ks.
        /// </summary>
        public static void PrcessYPCB(FormProgressNew progress)
        {
            GetHISZTdef(m_strZT);
            //加载必要参数
            progress.LoadData("正在处理药品成本分配，请稍候...");


            //连接his数据库
            progress.ShowText("连接his中间库: \n");
            string m_constr_his = GetHISConnstr();
            // An empty HIS connection string stops the run before anything is cleared.
            if (m_constr_his == "")
            {
                progress.ShowText("错误:不能连接到HIS中间库");
                return;
            }


            ArrayList sa_sr = new ArrayList();
            //取公式

            string sql = " select gs from " + str_t_xmcb_gs + " where type='0' order by line";
            FillArrayList1(sa_sr, sql);


            progress.ShowText("正在清除数据，请稍候...\n");
            sql = " truncate table  tb" + m_strZT + m_strDate.Substring(0, 6) + "_ypcb_yj ";
            ExecuteSQL(sql);
            sql = "truncate table tb" + m_strZT + m_strDate.Substring(0, 6) + "_ypcb_ks   ";
            ExecuteSQL(sql);
            sql = "delete from tb" + m_strZT + m_strDate.Substring(0, 6) + "_xmcb_sr where srlx='0'  ";
            ExecuteSQL(sql);
            sql = "delete from tb" + m_strZT + m_strDate.Substring(0, 6) + "_ypwc_cb where srlx='0'  ";
            ExecuteSQL(sql);
            ArrayList sa_yy = new ArrayList();
            ArrayList sa_kd = new ArrayList();

            string gs;

            string ksorxm = "";
            CXMCBFormula Formula = new CXMCBFormula();
            for (int i = 0; i < sa_sr.Count; i++)
            {
                gs = sa_sr[i].ToString().Trim();
                if (gs.Length < 1)
                    continue;
                // Every non-empty formula must pass CheckGS_XMCB. The first failure ends the run
                // after the clearing above.
                if (!CheckGS_XMCB(gs, ref ksorxm, Formula))
                {
                    progress.ShowText("公式定义错误 : " + ksorxm + " ");
                    return;
                }
                if (gs[0] == '!' || gs[1] == '！')
                    continue;
                gs = gs.ToUpper();
                // Upper-cased formulas starting with "/YP" and "/KD" form two groups. The "/YP"
                // group is processed first.
                if (gs.Substring(0, 3) == "/YP")   //药品药剂
                    sa_yy.Add(gs);
                else if (gs.Substring(0, 3) == "/KD") //卫材
                    sa_kd.Add(gs);
            }


            progress.ShowText("正在处理药品收入....");
            if (sa_yy.Count > 0)
                PrcessYPCB_(progress, "YP", "2", sa_yy, m_constr_his);

            if (sa_kd.Count > 0)
                PrcessYPCB_(progress, "KD", "2", sa_kd, m_constr_his);

            string m_yjzctable = "tb" + m_strZT + m_strDate.Substring(0, 6) + "_ypcb_yj";
            string m_depzctable = "tb" + m_strZT + m_strDate.Substring(0, 6) + "_ypcb_ks";
            string m_caiwucostable = "tb" + m_strZT + m_strDate.Substring(0, 6) + "_ypcb_fyys";
            
            // b_val is always false, so _ypcb_yj is always rebuilt from _ypcb_ks, summed per item,
            // zrzx_from and zcxm.
            bool b_val=false;
            if(!b_val)
            {
                sql = " TRUNCATE TABLE   "+m_yjzctable;
                ExecuteSQL(sql);
                sql = " insert into " + m_yjzctable + " select srxm,zrzx_from,zcxm,sum(cb ) from " + m_depzctable + " group by srxm,zrzx_from,zcxm";
                ExecuteSQL(sql);
            }
            progress.ShowTextNoRetrun("正在转入管理分类数据表....");
            sql = " TRUNCATE TABLE   " + m_caiwucostable;
            ExecuteSQL(sql);
            // The zcxm mapping from GetZCXM_fyys and the department columns mzsx and jjcbzx are
            // joined with left joins. Unmatched rows are kept with null groups.
            string costype = GetZCXM_fyys(m_strZT, m_strDate.Substring(0, 6));
            sql = "insert into " + m_caiwucostable + " select srxm,zrzx_from,mzsx,jjcbzx,b.glfl ,sum(cb) from " + m_depzctable + " a left outer join " + costype + " b on a.zcxm=b.zcxm left outer join " + str_t_zrzx + " c on a.zrzx=c.bm group by srxm,zrzx_from,mzsx,jjcbzx,b.glfl";
            ExecuteSQL(sql);
            progress.ShowText("OK");
            progress.ShowText("完成药品成本分配!");
        }

        /// <summary>
        /// Material cost run. It loads type '2' formulas, clears the period's _wlcb tables and the
        /// srlx '2' rows of _xmcb_sr and _ypwc_cb, and runs PrcessWLCB_ on the "/WL" formulas. It
        /// then rebuilds _wlcb_yj and _wlcb_fyys from _wlcb_ks.
        /// </summary>
        public static void PrcessWLCB(FormProgressNew progress)
        {
            GetHISZTdef(m_strZT);
            
            //加载必要参数
            progress.LoadData("正在处理物料成本分配，请稍候...");

            //连接his数据库
            progress.ShowText("连接his中间库: \n");
            string m_constr_his = GetHISConnstr();
            if (m_constr_his == "")
            {
                progress.ShowText("错误:不能连接到HIS中间库");
                return;
            }

            ArrayList yj_sa_sr = new ArrayList();
            string sql = " select gs from " + str_t_xmcb_gs + " where type='2' order by line";
            FillArrayList1(yj_sa_sr, sql);


            progress.ShowText("正在清除数据，请稍候...\n");
            sql = " truncate table  tb" + m_strZT + m_strDate.Substring(0, 6) + "_wlcb_yj ";
            ExecuteSQL(sql);
            sql = "truncate table tb" + m_strZT + m_strDate.Substring(0, 6) + "_wlcb_ks   ";
            ExecuteSQL(sql);
            // Only srlx '2' rows are removed, so income and prices written by the project and drug
            // runs stay in the shared tables.
            sql = "delete from tb" + m_strZT + m_strDate.Substring(0, 6) + "_xmcb_sr where srlx='2'  ";
            ExecuteSQL(sql);
            sql = "delete from tb" + m_strZT + m_strDate.Substring(0, 6) + "_ypwc_cb where srlx='2'  ";
            ExecuteSQL(sql);



            ArrayList sa_yy = new ArrayList();

            string gs;

            string ksorxm = "";
            CXMCBFormula Formula = new CXMCBFormula();
            for (int i = 0; i < yj_sa_sr.Count; i++)
            {
                gs = yj_sa_sr[i].ToString().Trim();
                if (gs.Length < 1)
                    continue;
                // A formula that fails CheckGS_XMCB stops the whole run, even though the tables
                // above are already cleared.
                if (!CheckGS_XMCB(gs, ref ksorxm, Formula))
                {
                    progress.ShowText("公式定义错误 : " + ksorxm + " ");
                    return;
                }
                if (gs[0] == '!' || gs[1] == '！')
                    continue;
                gs = gs.ToUpper();
                // Only upper-cased formulas starting with "/WL" are kept. Other type '2' lines are
                // ignored.
                if (gs.Substring(0, 3) == "/WL")
                    sa_yy.Add(gs);
            }


            if (sa_yy.Count > 0)
            {

                progress.ShowText("正在处理物料收入....");
                // mzzytype "2" means income from both InnerOuterFlag values is collected.
                PrcessWLCB_(progress, "KD","2",sa_yy,m_constr_his);
            }

            string m_yjzctable = "tb" + m_strZT + m_strDate.Substring(0, 6) + "_wlcb_yj";
            string m_depzctable = "tb" + m_strZT + m_strDate.Substring(0, 6) + "_wlcb_ks";
            string m_caiwucostable = "tb" + m_strZT + m_strDate.Substring(0, 6) + "_wlcb_fyys";
            bool b_val=false;
            {
                if(!b_val)
                {
                sql = " TRUNCATE TABLE   " + m_yjzctable;
                ExecuteSQL(sql);
                // _wlcb_yj is always rebuilt from _wlcb_ks, summed per item, zrzx_from and zcxm,
                // because b_val is always false.
                sql = " insert into " + m_yjzctable + " select srxm,zrzx_from,zcxm,sum(cb ) from " + m_depzctable + " group by srxm,zrzx_from,zcxm";
                ExecuteSQL(sql);
                }
            }
            progress.ShowTextNoRetrun("正在转入管理分类数据表....");
            sql = " TRUNCATE TABLE   " + m_caiwucostable;
            ExecuteSQL(sql);
            string costype = GetZCXM_fyys(m_strZT, m_strDate.Substring(0, 6));
            // Costs are grouped by item, origin, the department columns mzsx and jjcbzx from
            // str_t_zrzx, and the code from GetZCXM_fyys. Left joins keep rows that have no match.
            sql = "insert into " + m_caiwucostable + " select srxm,zrzx_from,mzsx,jjcbzx,b.glfl ,sum(cb) from " + m_depzctable + " a left outer join " + costype + " b on a.zcxm=b.zcxm left outer join " + str_t_zrzx + " c on a.zrzx=c.bm group by srxm,zrzx_from,mzsx,jjcbzx,b.glfl";
            ExecuteSQL(sql);
            progress.ShowText("OK");
            progress.ShowText("完成药品成本分配!");
            progress.ShowText("完成物料成本分配!");
        }
    }
}
