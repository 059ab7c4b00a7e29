/*
 * Allocates a period's project cost from HIS income and from department cost records. PrcessXMCB
 * loads the type '1' formulas and clears the period's output tables. It sorts the formulas into
 * /KD0, /KD1 and /YJ groups and runs PrcessXMCB_ on each group twice: first with bSR true to store
 * income in _xmcb_sr, then with bSR false to spread cost into _xmcb_ks. Every cost pass reads back
 * all srlx '1' income, so all income passes must finish first. The results are then rolled up into
 * _xmcb_yj and, through the mapping table from GetZCXM_fyys, into _xmcb_fyys. The static fields
 * m_strZT, m_strDate and m_hiszt (set by GetHISZTdef) are shared by every method.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;
using DevExpress.XtraEditors;
using System.Collections;
using Microsoft.Win32;

namespace VELRETRO
{
    /// <summary>
    /// 全局变量
    /// </summary>
    public partial class Global
    {
        /// <summary>
        /// 处理项目成本
        /// </summary>
        /// <param name="progress"></param>
        public static  void PrcessXMCB_(FormProgressNew progress,string bgly,string mzzytype,System.Collections.ArrayList saKD,string m_constr_his,bool bSR)
        {
            //保存SQL语句
            string sql;

            // bgly picks the HIS source ("KD" or "YJ"). mzzytype "0" or "1" filters
            // InnerOuterFlag, and "2" means no filter. saKD holds the upper-cased formulas for
            // this group. bSR chooses between the income pass and the cost pass. Every period
            // table is named "tb" + m_strZT + the first six characters of m_strDate + a suffix.
            string  str_zrzx_where="";//责任中心
            string str_zrzx2 = "";
            string  str_zcxm_where = "";//支出项目
            string not = "";
            // These two scratch tables are created once per call and truncated again for each
            // formula. Each formula fills them with the zrzx codes and zcxm codes it selects.
            string str_t_zrzx = Global.GetTempTableName() + "_zrzx";
            sql = " create table " + str_t_zrzx + " ( zrzx varchar(250))";
            ExecuteSQL(sql);
            string str_t_zcxm = Global.GetTempTableName() + "_zcxm";
            sql = " create table " + str_t_zcxm + " ( zcxm varchar(250))";
            ExecuteSQL(sql);
            string str_hisyljg = "";
            // Only "KD" and "YJ" choose a source view under the HIS prefix, and both callers pass
            // one of them.
            if (bgly == "KD") str_hisyljg = m_constr_his + "InsIncomeInterFace_Doc";
            else if (bgly == "YJ") str_hisyljg = m_constr_his + "InsIncomeInterFace_Tech";
            // The range is built as text: the first six characters of m_strDate followed by "01"
            // and "31". For a period "YYYYMM" the filter is CountDate between 'YYYYMM01' and
            // 'YYYYMM31', which covers every day of that month.
            string sql_where = " CountDate between '" + m_strDate.Substring(0, 6) + "01" + "' and  '"
                            + m_strDate.Substring(0, 6) + "31" + "' ";
            // The "YJ" call passes "2", so income from both InnerOuterFlag values is kept.
            if (mzzytype != "2") sql_where += " and InnerOuterFlag='" + mzzytype + "' ";
            if (bgly == "KD" || bgly == "YJ") sql_where = sql_where + " and MedItemFlag='1' ";
            // m_hiszt comes from GetHISZTdef. When it is empty, rows from every ztxx are read.
            if (m_hiszt != "") sql_where += " and ztxx='" + m_hiszt + "' ";
            // Drops rows whose quantity is practically zero, whose unit price is not positive, or
            // that have no ProviceItemCode.
            sql_where += " and  abs(OutQuan)>0.001 and amount/outquan>0 and ProviceItemCode is not null";
            string sql_ys;
            // The staff list is read from m_strTT_mz, or from m_strTT_zy when mzzytype is "1". It
            // is used only by the operator-to-department update in the income pass.
            sql_ys = " select gh,xm,zrzx_name,zrzx_code from " + m_strTT_mz;
            if (mzzytype == "1") sql_ys = " select gh,xm,zrzx_name,zrzx_code from " + m_strTT_zy;

            progress.ShowText("正在处理收入归集[此过程需要几分钟]:  ......\n");

            string str_t_total;
            str_t_total = Global.GetTempTableName() + "_total";
            
            //用执行人收入
            if (bSR)
            {
                // SELECT INTO creates str_t_total from the HIS rows, summed per item, flag,
                // department and operator.
                sql = " select ProviceItemCode,InnerOuterFlag,checkdepCode,docoprcode,sum(Amount) Amount,sum(OutQuan) OutQuan into " + str_t_total
                    + " from " + str_hisyljg
                    + "  where " + sql_where
                    + " group by ProviceItemCode,InnerOuterFlag,checkdepCode,docoprcode";
                //{开单使用开单执行人}
                if (bgly == "YJ")
                {
                    // For "YJ" the checking operator is grouped on instead, but it is aliased as
                    // docoprcode so that the later updates always work on one column.
                    sql = " select ProviceItemCode,InnerOuterFlag,checkdepCode,checkoprcode docoprcode,sum(Amount) Amount,sum(OutQuan) OutQuan into " + str_t_total
                        + " from " + str_hisyljg
                        + "  where " + sql_where
                        + " group by ProviceItemCode,InnerOuterFlag,checkdepCode,checkoprcode";
                }
                ExecuteSQL(sql);
                string tb_xm_doc_tech = "tb" + m_strZT + m_strDate.Substring(0, 6) + "_XM_DOC_TECH";
                sql = "select count(*) from  " + tb_xm_doc_tech;
                // When the _XM_DOC_TECH table has rows, each InnerOuterFlag keeps only the items
                // listed there with the matching flag ("0" for KD, "1" for YJ). When the table is
                // empty, every item stays and only a warning is shown.
                if (GetSingValueInt(sql) > 0)
                {
                    string xmflag;
                    if (bgly == "KD") xmflag = "0"; else xmflag = "1";
                    sql = " delete from " + str_t_total + " where  InnerOuterFlag='0'  "
                            + " and ProviceItemCode not in (select itemcode from " + tb_xm_doc_tech + " where flag='" + xmflag + "' and INNEROUTERFLAG='0') ";
                    ExecuteSQL(sql);
                    sql = " delete from " + str_t_total + " where  InnerOuterFlag='1'  "
                            + " and ProviceItemCode not in (select itemcode from " + tb_xm_doc_tech + " where flag='" + xmflag + "' and INNEROUTERFLAG='1') ";
                    ExecuteSQL(sql);
                }
                else
                {
                    progress.ShowText("*********警告：项目归属表_XM_DOC_TECH为空，不做归属调整************\n");
                }
                // GetMZZYRY is called here, before the staff-based updates read m_strTT_zy and
                // m_strTT_mz through sql_ys.
                GetMZZYRY("cbhs",m_strTT_zy,m_strTT_mz);
                // Here each department code is translated through _zrzxbmdz from zrzx_his to
                // zrzx_cbhs. Rows with no match keep their HIS code.
                if(m_bsr_zrzx || bgly == "YJ")
                {
                    //{用责任中心转成本号}
                    sql = " update " + str_t_total + " set checkdepCode=b.zrzx_cbhs from " + str_t_total + " a, tb"+m_strZT + m_strDate.Substring(0,6)+"_zrzxbmdz b where a.checkdepCode=b.zrzx_his";
                    ExecuteSQL(sql);
                }
                else//按用户收入
                {
                    //{用人员转成本号}
                    sql = "update " + str_t_total + " set docoprcode=b.ryjs_cbhs from " + str_t_total + " a,tb" + m_strZT + m_strDate.Substring(0, 6) + "_ryjsbmdz b where a.docoprcode=b.ryjs_his";
                    // The operator code is translated first, because the next update matches the
                    // translated docoprcode against gh in the staff list. Swapping the two updates
                    // would join on the untranslated codes.
                    ExecuteSQL(sql);
                    //{用医护转科室}
                    sql = " update " + str_t_total + " set checkdepCode=b.zrzx_code from " + str_t_total + " a,(" + sql_ys + ") as b where  a.docoprcode=b.gh ";
                    ExecuteSQL(sql);
                }
                
                // This item-level override runs after the department and operator mappings, so a
                // non-empty ksgs in the _XM_DOC_TECH table always wins for items of the matching
                // flag and InnerOuterFlag.
                if(bgly=="KD")
                {
                    //{用项目注销科室}
                    sql = " update " + str_t_total + " set checkdepCode=b.ksgs from " + str_t_total 
                        + " a, "+tb_xm_doc_tech+" b where a.ProviceItemCode=b.itemcode and (b.ksgs is not null and  b.ksgs<>'' and flag='0') and a.InnerOuterFlag=b.INNEROUTERFLAG";
                    ExecuteSQL(sql);
                }
                else
                {
                    sql = " update " + str_t_total + " set checkdepCode=b.ksgs from " + str_t_total + " a, "+tb_xm_doc_tech+" b where a.ProviceItemCode=b.itemcode and (b.ksgs is not null and  b.ksgs<>'' and flag='1') and a.InnerOuterFlag=b.INNEROUTERFLAG";
                    ExecuteSQL(sql);
                }

                // Sums again per item and final department, which merges the InnerOuterFlag and
                // operator splits. The result goes into a new table with suffix "1", and
                // str_t_total is pointed at it for the rest of the pass.
                sql = " select ProviceItemCode,checkdepCode,sum(Amount) Amount,sum(OutQuan) OutQuan into " + str_t_total
                    + "1 from " + str_t_total + " group by ProviceItemCode,checkdepCode ";
                ExecuteSQL(sql);
                str_t_total += "1";
                // Columns are stored in the order item, srlx '1', mzzytype, department, quantity,
                // amount. PrcessXMCB deletes the srlx '1' rows beforehand, so repeated runs do not
                // pile up.
                sql = " insert into tb" + m_strZT + m_strDate.Substring(0,6)+"_xmcb_sr"
                        + " select ProviceItemCode,'1','"+mzzytype+"',checkdepCode,OutQuan,Amount from " + str_t_total;
                ExecuteSQL(sql);
            }
            else //item cost
            {
                //取责任中心收入
                sql = " select srxm ProviceItemCode,zrzx checkdepCode ,sum(je) Amount, sum(sl) OutQuan into " + str_t_total
                    + " from tb" + m_strZT + m_strDate.Substring(0,6) +"_xmcb_sr where srlx='1' group by  srxm,zrzx ";
                ExecuteSQL(sql);

                string str_t_xmcb_KS;
                str_t_xmcb_KS = " tb" + m_strZT + m_strDate.Substring(0, 6) + "_xmcb_ks";
                string zrzx;
                string[] arr_zrzx;
                int i_zrzx;
                string left, right;
                string zcxm;
                string[] arr_zcxm;
                string z;
                string isbfz = "";
                int i_ks;
                int j;
                // Each formula is handled on its own: it picks departments and zcxm codes, builds
                // a cost table from them and spreads that cost over income into _xmcb_ks.
                for (j = 0; j < saKD.Count; j++)
                {
                    zrzx = saKD[j].ToString();
                    CXMCBFormula XMCBFormula = new CXMCBFormula();
                    //处理责任中心
                    CheckGS_XMCB(zrzx, ref str_zrzx2, XMCBFormula);
                    sql = " truncate table  " + str_t_zrzx;
                    ExecuteSQL(sql);
                    sql = " truncate table " + str_t_zcxm;
                    ExecuteSQL(sql);
                    progress.ShowText("正在处理公式: " + zrzx + " ......\n");
                    //1.----解析责任中心
                    progress.ShowText("1.分解责任中心  ......\n");
                    zrzx = ("" + XMCBFormula.zrzx).Trim();
                    // An empty zrzx part selects every bm from Global.str_t_zrzx.
                    if (zrzx == "")
                    {
                        sql = " insert into " + str_t_zrzx + " select bm from " + Global.str_t_zrzx;
                        ExecuteSQL(sql);
                    }
                    else
                    {
                        // Terms are split on '&' and ANDed onto "1=1". "/E" marks a negated term,
                        // and "/L" left "/V" right goes to GetSubSql. Terms without "/L" add
                        // nothing. Example: "/LA/VB&/E/LC/VD" gives 1=1 and
                        // GetSubSql(...,"A","B","") and GetSubSql(...,"C","D","not").
                        arr_zrzx = zrzx.Split('&');
                        str_zrzx_where = " 1=1 ";
                        for (i_zrzx = 0; i_zrzx < arr_zrzx.GetLength(0); i_zrzx++)
                        {
                            zrzx = arr_zrzx[i_zrzx].Trim();
                            if (zrzx == "") continue;
                            if (zrzx.IndexOf("/E") != -1)
                            {
                                not = "not";
                                zrzx = zrzx.Substring(zrzx.IndexOf("/E") + 2);
                            }
                            else not = "";
                            if (zrzx.IndexOf("/L") != -1)
                            {
                                left = zrzx.Substring(zrzx.IndexOf("/L") + 2);
                                if (zrzx.IndexOf("/V") == -1)
                                {
                                    progress.ShowText("公式定义错误 : " + arr_zrzx[i_zrzx] + " 中没有定义 /V ");
                                    // Returning here ends the whole pass. Formulas that come later
                                    // in saKD are not processed, and output already written stays.
                                    return;
                                }
                                right = left.Substring(left.IndexOf("/V") + 2);
                                left = left.Substring(0, left.IndexOf("/V"));
                                str_zrzx_where = str_zrzx_where + " and " + GetSubSql("责任中心", left, right, not);
                            }
                        }
                        sql = " insert into " + str_t_zrzx + " select bm from " + Global.str_t_zrzx
                                + " where " + str_zrzx_where;
                        ExecuteSQL(sql);
                    }

                    //2.------解析支出项目
                    progress.ShowText("2.分解支出项目  ......\n");
                    // Text after the first '}' is an SQL fragment (jsgs) appended to every SJ sum;
                    // it defaults to "*1". For example, "{/Z}*0.5" yields sum([SJ]*0.5).
                    zcxm = XMCBFormula.formula.Trim();
                    string jsgs;
                    jsgs = "*1";
                    arr_zcxm = zcxm.Split('}');
                    if (arr_zcxm.GetLength(0) > 1) jsgs = arr_zcxm[1];
                    jsgs = jsgs.Trim();
                    bool bkeshi = false;
                    string str_t_tmp;
                    // The _kszc table is created inside the formula loop, so each formula gets its
                    // own table for its /K department list.
                    str_t_tmp = Global.GetTempTableName() + "_kszc";
                    sql = " create table " + str_t_tmp + " (zrzx varchar(50))";
                    ExecuteSQL(sql);
                    // "/K" lists departments explicitly. Example: for "{/KA,B}{/Z/LX/VY}*2", z
                    // becomes "{/KA,B}{" and zcxm becomes "{/Z/LX/VY}*2". Dropping the brace,
                    // cutting after "/K" and stopping at '}' leaves "A,B". A and B are then
                    // inserted literally; entries containing "/L" are skipped.
                    if (zcxm.IndexOf("/K") != -1)
                    {
                        bkeshi = true;
                        if (zcxm.IndexOf("/Z") != -1)
                        {
                            z = zcxm.Substring(0, zcxm.IndexOf("/Z"));
                            zcxm = "{" + zcxm.Substring(zcxm.IndexOf("/Z")).Trim();
                        }
                        else
                        {
                            z = zcxm;
                            zcxm = "";
                        }
                        z = z.Substring(1);
                        z = z.Substring(z.IndexOf("/K") + 2);
                        z = z.Split('}')[0];
                        string[] ARR_KS = z.Split(',');

                        for (i_zrzx = 0; i_zrzx < ARR_KS.GetLength(0); i_zrzx++)
                        {
                            z = ARR_KS[i_zrzx].Trim();
                            if (z.IndexOf("/L") == -1)
                            {
                                sql = " insert into " + str_t_tmp + " values('" + z + "')";
                                ExecuteSQL(sql);
                            }
                        }
                    }
                    // Without "/Z" every zcxm code from str_t_zc_xm is taken, and mode "ZH" is
                    // used.
                    if (zcxm.IndexOf("/Z") == -1 && zcxm.IndexOf("/ZH") == -1)
                    {

                        sql = " insert into " + str_t_zcxm + " select dm from " + str_t_zc_xm;
                        ExecuteSQL(sql);
                        isbfz = "ZH";
                    }
                    else
                    {
                        // jsgs is read again from the text rewritten above, and the leading '{' is
                        // removed. "/ZH" selects mode "ZH", otherwise mode "Z". A bare "/Z" or
                        // "/ZH" takes every zcxm code. Anything else goes through the same '&'
                        // term parsing as zrzx, with GetSubSql("支出项目", ...).
                        arr_zcxm = zcxm.Split('}');
                        if (arr_zcxm.GetLength(0) > 1) jsgs = arr_zcxm[1];
                        zcxm = arr_zcxm[0].Substring(1).Trim();
                        if (zcxm.IndexOf("/ZH") != -1) isbfz = "ZH";
                        else isbfz = "Z";
                        if (zcxm == "/Z" || zcxm == "/ZH")
                        {
                            sql = " insert into " + str_t_zcxm + " select dm from " + str_t_zc_xm;
                            ExecuteSQL(sql);
                        }
                        else
                        {
                            arr_zcxm = zcxm.Split('&');
                            str_zcxm_where = " 1=1 ";
                            for (i_zrzx = 0; i_zrzx < arr_zcxm.GetLength(0); i_zrzx++)
                            {
                                zcxm = arr_zcxm[i_zrzx].Trim();
                                if (zcxm == "") continue;
                                if (zcxm.IndexOf("/E") != -1)
                                {
                                    not = "not";
                                    zcxm = zcxm.Substring(zcxm.IndexOf("/E") + 2);
                                }
                                else not = "";
                                if (zcxm.IndexOf("/L") != -1)
                                {
                                    left = zcxm.Substring(zcxm.IndexOf("/L") + 2);
                                    if (zcxm.IndexOf("/V") == -1)
                                    {
                                        progress.ShowText("公式定义错误 : " + arr_zcxm[i_zrzx] + " 中没有定义 /V ");
                                        return;
                                    }
                                    right = left.Substring(left.IndexOf("/V") + 2);
                                    left = left.Substring(0, left.IndexOf("/V"));
                                    str_zcxm_where = str_zcxm_where + " and " + GetSubSql("支出项目", left, right, not);
                                }
                            }
                            sql = " insert into " + str_t_zcxm + " select dm"
                                + " from " + str_t_zc_xm + " where " + str_zcxm_where;
                            ExecuteSQL(sql);
                        }
                    }

                    //3.-------分摊成本
                    progress.ShowText("3.开始处理支出: " + m_strDate + "  .....\n");
                    string str_t_zc;
                    str_t_zc = Global.GetTempTableName() + "_zc";
                    // str_t_zc collects this formula's cost rows: the zcxm code, the origin
                    // zrzx_from (empty for direct rows), the target zrzx, and the amount sj.
                    sql = " create table " + str_t_zc + " (xmbm varchar(50),zrzx_from varchar(50) default '' ,zrzx varchar(50),sj float default 0 )";
                    ExecuteSQL(sql);
                    // Mode "ZH" combines the '辅助' rows from str_t_zc_r_fxfz, which keep their
                    // ZRZX_FROM, with the '支出' rows from str_t_zc_R, counted as SJ minus
                    // fzcb_zc_sj. Departments come from str_t_zrzx, or from the /K list when one
                    // was given.
                    if (isbfz == "ZH")
                    {
                        progress.ShowText("处理分配后支出: " + m_strDate + "  .....\n");
                        //------分摊成本(间接成本)
                        progress.ShowText("正在处理间接成本[需要几分钟] .....\n");
                        if (!bkeshi)
                        {
                            sql = "insert  into " + str_t_zc + "  select [XMBM],  [ZRZX_FROM], [ZRZX], sum([SJ]" + jsgs + ")  from "
                                 + str_t_zc_r_fxfz + " where xmlx ='辅助' and xmbm in (select zcxm from "
                                + str_t_zcxm + ") and zrzx in ( select zrzx from " + str_t_zrzx + ") group by [XMBM],  [ZRZX_FROM], [ZRZX]";
                        }
                        else
                        {
                            sql = "insert  into " + str_t_zc + "  select [XMBM],  [ZRZX_FROM], [ZRZX], sum([SJ]" + jsgs + ")  from "
                                 + str_t_zc_r_fxfz + " where xmlx ='辅助' and xmbm in (select zcxm from "
                                + str_t_zcxm + ") and zrzx in ( select zrzx from " + str_t_tmp + ") group by [XMBM],  [ZRZX_FROM], [ZRZX]";
                        }
                        ExecuteSQL(sql);
                        //------处理直接成本
                        progress.ShowText("正在处理直接成本 .....\n");
                        if (!bkeshi)
                        {
                            sql = "insert  into " + str_t_zc + " ([XMBM],  [ZRZX],sj)  select [XMBM], [ZRZX], sum((SJ-fzcb_zc_sj)" + jsgs + ")  from "
                                + str_t_zc_R + " where xmlx ='支出' and xmbm in (select zcxm from " + str_t_zcxm + ") and zrzx in ( select zrzx from "
                                + str_t_zrzx + ") group by [XMBM],   [ZRZX]";
                        }
                        else
                        {
                            sql = "insert  into " + str_t_zc + " ([XMBM],  [ZRZX],sj)  select [XMBM], [ZRZX], sum((SJ-fzcb_zc_sj)" + jsgs + ")  from "
                                + str_t_zc_R + " where xmlx ='支出' and xmbm in (select zcxm from " + str_t_zcxm + ") and zrzx in ( select zrzx from "
                                + str_t_tmp + ") group by [XMBM],   [ZRZX]";
                        }
                        ExecuteSQL(sql);
                    }
                    // Mode "Z" takes only the '支出' rows from str_t_zc_R, counted at their full SJ,
                    // with no '辅助' rows.
                    if (isbfz == "Z")
                    {
                        progress.ShowText("处理分配前直接支出: " + m_strDate + "  .....\n");
                        //------处理直接成本
                        if (!bkeshi)
                        {
                            sql = "insert  into " + str_t_zc + " ([XMBM],  [ZRZX],sj)  select [XMBM], [ZRZX], sum(SJ " + jsgs + ")  from "
                                + str_t_zc_R + " where xmlx ='支出' and xmbm in (select zcxm from " + str_t_zcxm + ") and zrzx in ( select zrzx from "
                                + str_t_zrzx + ") group by [XMBM],   [ZRZX]";
                        }
                        else
                        {
                            sql = "insert  into " + str_t_zc + " ([XMBM],  [ZRZX],sj)  select [XMBM], [ZRZX], sum(SJ " + jsgs + ")  from "
                                + str_t_zc_R + " where xmlx ='支出' and xmbm in (select zcxm from " + str_t_zcxm + ") and zrzx in ( select zrzx from "
                                + str_t_tmp + ") group by [XMBM],   [ZRZX]";
                        }
                        ExecuteSQL(sql);
                    }

                    double jzamounttotal;
                    string str_t_zc_yj_j;
                    string str_t_yjsr_j;

                    // Without /K, each selected department's cost is spread over that department's
                    // own income items. For each department, every income row is paired with every
                    // cost row and gets Amount*sj/total. Example: items P1 300 and P2 100 (total
                    // 400) with cost row X of 80 give P1 60 and P2 20.
                    if (!bkeshi)
                    {
                        progress.ShowText("正在处理全院级分摊....");
                        str_t_yjsr_j = GetTempTableName() + "_yjsr";
                        sql = " select ProviceItemCode,sum(Amount) Amount,sum(OutQuan) OutQuan into " + str_t_yjsr_j
                            + " from " + str_t_total + " where checkdepcode in (select zrzx from " + str_t_zrzx + ") group by ProviceItemCode";
                        ExecuteSQL(sql);
                        sql = " select sum(Amount) from " + str_t_yjsr_j;
                        jzamounttotal = GetSingValueDouble(sql);
                        // If the selected departments have no positive income, continue skips to
                        // the next formula and nothing is allocated for this one.
                        if (jzamounttotal <= 0) continue;
                        str_t_zc_yj_j = GetTempTableName() + "_zc_yj";
                        sql = " select xmbm,zrzx_from,sum(sj) sj into " + str_t_zc_yj_j
                            + " from " + str_t_zc + " group by xmbm,zrzx_from";
                        ExecuteSQL(sql);

                        progress.ShowText("正在处理科室级分摊....");
                        string str_t_srzrzxtotal = GetTempTableName() + "_srzrzxtotal";
                        sql = " select checkdepCode,sum(Amount) amounttotal into " + str_t_srzrzxtotal
                                + " from " + str_t_total + " group by checkdepCode";
                        ExecuteSQL(sql);
                        System.Collections.ArrayList arr_ks = new System.Collections.ArrayList();
                        sql = " select zrzx from " + str_t_zrzx + " order by zrzx";
                        FillArrayList1(arr_ks, sql);
                        for (i_ks = 0; i_ks < arr_ks.Count; i_ks++)
                        {
                            zrzx = arr_ks[i_ks].ToString();
                            progress.ShowText("正在处理科室:" + zrzx + "....");
                            sql = "select amounttotal from " + str_t_srzrzxtotal + " where checkdepCode='" + zrzx + "'";
                            jzamounttotal = GetSingValueDouble(sql);
                            // A department with no positive income is skipped, so its cost rows
                            // are not allocated. This also keeps the divisor above zero.
                            if (jzamounttotal <= 0) continue;
                            sql = " insert into " + str_t_xmcb_KS
                                + " select ProviceItemCode,zrzx_from,'" + zrzx + "' ,xmbm,Amount*sj/" + jzamounttotal.ToString()
                                + " sj  from (select * from " + str_t_total + " where checkdepCode='" + zrzx + "') as  a,"
                                + "(select * from  " + str_t_zc + " where zrzx='" + zrzx + "') as  b ";
                            ExecuteSQL(sql);
                        }
                    }
                    else
                    {
                        // With /K, the income of all departments in str_t_zrzx is pooled per item
                        // into one total. Each listed /K department's cost is then spread over
                        // those pooled items. Example: a pool total of 1000 with item P1 at 250,
                        // and a department cost of 40, gives P1 40*250/1000 = 10.
                        progress.ShowText("正在处理全院级分摊....");
                        str_t_yjsr_j = GetTempTableName() + "_yjsr";
                        sql = " select ProviceItemCode,sum(Amount) Amount,sum(OutQuan) OutQuan into " + str_t_yjsr_j
                            + " from " + str_t_total + " where checkdepcode in (select zrzx from " + str_t_zrzx + ") group by ProviceItemCode";
                        ExecuteSQL(sql);
                        sql = " select sum(Amount) from " + str_t_yjsr_j;
                        jzamounttotal = GetSingValueDouble(sql);
                        if (jzamounttotal <= 0) continue;
                        str_t_zc_yj_j = GetTempTableName() + "_zc_yj";
                        sql = " select xmbm,zrzx_from,sum(sj) sj into " + str_t_zc_yj_j
                            + " from " + str_t_zc + " where zrzx in (select zrzx from " + str_t_tmp + ") group by xmbm,zrzx_from";
                        ExecuteSQL(sql);

                        progress.ShowText("正在处理科室级分摊....");
                        System.Collections.ArrayList arr_ks = new System.Collections.ArrayList();
                        sql = " select zrzx from " + str_t_tmp + " order by zrzx";
                        FillArrayList1(arr_ks, sql);
                        for (i_ks = 0; i_ks < arr_ks.Count; i_ks++)
                        {
                            zrzx = arr_ks[i_ks].ToString();
                            progress.ShowText("正在处理科室:" + zrzx + "....");
                            sql = " insert into " + str_t_xmcb_KS
                                + " select ProviceItemCode,zrzx_from,'" + zrzx + "' ,xmbm,Amount*sj/" + jzamounttotal.ToString()
                                + " sj  from  " + str_t_yjsr_j + "   a,"
                                + "(select * from  " + str_t_zc + " where zrzx='" + zrzx + "') as  b ";
                            ExecuteSQL(sql);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 取HIS帐套定义
        /// </summary>
        /// <param name="zt"></param>
        public static void GetHISZTdef(string zt)
        {
            // When HIS_FZT is "0" or empty, m_hiszt is cleared, which removes the ztxx filter from
            // the income queries. Otherwise m_hiszt takes the ledger's HIS_ZT value.
            string sqlMZ = " select sj from tbyyjbxx_zt where zt='" + zt + "' and  mc='HIS_FZT'";

            string GSHX = GetSingValue(sqlMZ);
            if (GSHX == "0" || GSHX == "") m_hiszt = "";
            else
            {
                sqlMZ = " select sj from tbyyjbxx_zt where zt='" + zt + "' and  mc='HIS_ZT'";
                m_hiszt = GetSingValue(sqlMZ);
            }
        }

        /// <summary>
        /// 处理项目成本2
        /// </summary>
        /// <param name="progress"></param>
        public static void PrcessXMCB(FormProgressNew progress)
        {
            //HIS-中间号
            GetHISZTdef(m_strZT);

            progress.LoadData("正在处理项目成本分配，请稍候...");
            progress.ShowText("连接his中间库: \n");
            // An empty connection string stops the run before any table is cleared.
            string m_constr_his = GetHISConnstr();
            if (m_constr_his == "")
            {
                progress.ShowText("错误:不能连接到HIS中间库");
                return;
            }
            progress.ShowText("正在更新医疗服务项目编码定义:  ......\n");
            // RefreshYLXMBM runs before the formulas are read and before either pass.
            RefreshYLXMBM();
            System.Collections.ArrayList sa = new System.Collections.ArrayList();
            string sql;
            // Only type '1' formulas are used, in their stored line order. That order decides the
            // order of the formulas within each group.
            sql = " select gs from " + str_t_xmcb_gs + " where type='1' order by line";
            FillArrayList1(sa, sql);

            progress.ShowText("正在清除数据，请稍候...\n");
            // The period's _xmcb_yj and _xmcb_ks rows are cleared, along with only the srlx '1'
            // income. Income of other srlx values from the drug and material runs is kept.
            sql = " TRUNCATE TABLE   tb" + m_strZT + m_strDate.Substring(0,6) + "_xmcb_yj ";
            ExecuteSQL(sql);
            sql = "TRUNCATE TABLE  tb" + m_strZT + m_strDate.Substring(0,6) + "_xmcb_ks   ";
            ExecuteSQL(sql);
            sql = "delete from tb" + m_strZT + m_strDate.Substring(0, 6) + "_xmcb_sr where srlx='1'  ";
            ExecuteSQL(sql);
            System.Collections.ArrayList saKD = new System.Collections.ArrayList();
            System.Collections.ArrayList saZY = new System.Collections.ArrayList();
            System.Collections.ArrayList sa_YJ = new System.Collections.ArrayList();
            string str;
            //split into part
            string str_zrzx = "";
            CXMCBFormula XMCBFormula = new CXMCBFormula();
            int i;
            for (i = 0; i < sa.Count; i++)
            {
                str = sa[i].ToString().Trim();
                if (str.Length < 1) continue;
                // Every formula, including disabled ones, must pass CheckGS_XMCB. The first
                // failure stops the run after the tables above have already been cleared.
                if (!CheckGS_XMCB(str, ref str_zrzx, XMCBFormula))
                {
                    progress.ShowText("公式定义错误 : " + str_zrzx + " ");
                    return;
                }
                // A leading '!' or full-width '！' marks a disabled formula. It is validated but
                // not used.
                if (str[0] == '!' || str[0] == '！') continue;
                str = str.ToUpper();
                // Prefixes are compared after ToUpper. "/KD0" formulas run with mzzytype "0",
                // "/KD1" with "1" and "/YJ" with "2". Formulas with any other prefix are ignored.
                if (str.Substring(0, 4) == "/KD0") saKD.Add(str);
                if (str.Substring(0, 4) == "/KD1") saZY.Add(str);
                if (str.Substring(0, 3) == "/YJ") sa_YJ.Add(str);
            }
            if (saKD.Count > 0)
            {
                progress.ShowText("正在处理开单门诊收入....");
                PrcessXMCB_(progress, "KD", "0", saKD, m_constr_his,true);
            }
            if (saZY.Count > 0)
            {
                progress.ShowText("正在处理开单住院收入....");
                PrcessXMCB_(progress, "KD", "1", saZY, m_constr_his,true);
            }
            if (sa_YJ.Count > 0)
            {
                progress.ShowText("正在医技收入....");
                PrcessXMCB_(progress, "YJ", "2", sa_YJ, m_constr_his,true);
            }
            // The cost passes start only after all three income passes, because each cost pass
            // reads every srlx '1' income row of the period.
            if (saKD.Count > 0)
            {
                progress.ShowText("正在处理开单门诊成本分摊....");
                PrcessXMCB_(progress, "KD", "0", saKD, m_constr_his,false);
            }
            if (saZY.Count > 0)
            {
                progress.ShowText("正在处理开单住院成本分摊....");
                PrcessXMCB_(progress, "KD", "1", saZY, m_constr_his,false);
            }
            if (sa_YJ.Count > 0)
            {
                progress.ShowText("正在医技成本分摊....");
                PrcessXMCB_(progress, "YJ", "2", sa_YJ, m_constr_his,false);
            }

            // bsr_zrzx is always false here, so _xmcb_yj is always rebuilt from _xmcb_ks, summed
            // per item, zrzx_from and zcxm.
            bool bsr_zrzx = false;

            string str_t_xmcb_YJ = "tb" + m_strZT + m_strDate.Substring(0, 6) + "_xmcb_yj";
            string str_t_xmcb_KS = "tb" + m_strZT + m_strDate.Substring(0, 6) + "_xmcb_ks";
            string str_t_xmcb_FYYS = "tb" + m_strZT + m_strDate.Substring(0, 6) + "_xmcb_fyys";
            if (!bsr_zrzx)
            {
                sql = " TRUNCATE TABLE   " + str_t_xmcb_YJ;
                ExecuteSQL(sql);
                sql = " insert into " + str_t_xmcb_YJ + " select srxm,zrzx_from,zcxm,sum(cb ) from " + str_t_xmcb_KS + " group by srxm,zrzx_from,zcxm";
                ExecuteSQL(sql);
            }

            //2005-09-04 增加按费用要素归集成本
            progress.ShowTextNoRetrun("正在转入管理分类数据表....");
            sql = " TRUNCATE TABLE   " + str_t_xmcb_FYYS;
            ExecuteSQL(sql);
            // GetZCXM_fyys returns a scratch table mapping zcxm to a code stored in its glfl
            // column. The left joins keep _xmcb_ks rows that have no mapping or no department row,
            // with nulls in those columns.
            string glfl = GetZCXM_fyys(m_strZT, m_strDate.Substring(0, 6));
            sql = "insert into "
                + str_t_xmcb_FYYS + " select srxm,zrzx_from,mzsx,jjcbzx,b.glfl ,sum(cb) from "
                + str_t_xmcb_KS + " a left outer join " + glfl + " b on a.zcxm=b.zcxm left outer join "
                + str_t_zrzx + " c on a.zrzx=c.bm group by srxm,zrzx_from,mzsx,jjcbzx,b.glfl";
            ExecuteSQL(sql);
            progress.ShowText("OK");
            progress.ShowText("完成项目成本分配!");
        }

        /// <summary>
        /// Builds a scratch table mapping each zcxm code to a glfl value. The zcxm code is first
        /// mapped to its '费用要素' attribute through _sxdy (tjfl = mc), and that attribute is then
        /// looked up in _glfl. The WHERE on the _sxdy columns drops zcxm codes without such an
        /// attribute. The table name is returned.
        /// </summary>
        public static string GetZCXM_glfl(string zt, string kjq)
        {
            string str_t_zcxm = GetTempTableName() + "_zcxm";
            string sql = " create table " + str_t_zcxm + " (zcxm varchar(50),glfl varchar(50))";
            ExecuteSQL(sql);
            sql = " select a.dm zcxm,b.dm fyys from tb" + zt + kjq + "_zcxm a left outer join tb" + zt + kjq + "_sxdy b on a.tjfl=b.mc"
                + " where b.dxlx='支出项目' and b.sxlx='费用要素'";
            sql = " insert into " + str_t_zcxm + " select zcxm,b.glfl from (" + sql + ") as a left outer join tb" + zt + kjq
                + "_glfl b on a.fyys=b.fyys";
            ExecuteSQL(sql);
            return str_t_zcxm;
        }

        /// <summary>
        /// Uses the same zcxm-to-attribute query as GetZCXM_glfl, but stores the '费用要素' code itself
        /// in the glfl column with no _glfl lookup. The caller's join on b.glfl therefore groups by
        /// that code.
        /// </summary>
        public static string GetZCXM_fyys(string zt, string kjq)
        {
            string str_t_zcxm = GetTempTableName() + "_zcxm";
            string sql = " create table " + str_t_zcxm + " (zcxm varchar(50),glfl varchar(50))";
            ExecuteSQL(sql);
            sql = " select a.dm zcxm,b.dm fyys from tb" + zt + kjq + "_zcxm a left outer join tb" + zt + kjq + "_sxdy b on a.tjfl=b.mc"
                + " where b.dxlx='支出项目' and b.sxlx='费用要素'";
            sql = " insert into " + str_t_zcxm + " " + sql;
            ExecuteSQL(sql);
            return str_t_zcxm;
        }
    }
}
