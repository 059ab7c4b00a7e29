/*
 * Allocates one month's hospital costs to inpatient diagnoses. It pulls the diagnoses and billing
 * lines of patients discharged in the month in m_strDate from the HIS intermediate database, then
 * prices each billed quantity with unit costs worked out from that month's cost tables. Billing
 * lines are split by flag into items ('1'), drugs ('0') and materials ('2'), and these are priced
 * in that order; each pass deletes its lines before the next, so a line moved to another flag is
 * picked up later. hXmcb and hStb1 map each costing period to the names of its temporary unit-cost
 * and quantity tables, and each unit-cost name is reused for all three kinds. Results land in the
 * month's _bzcb_ls and _bzcb_fyys tables.
 */
using System;
using System.Collections;
using DevExpress.XtraEditors;
using System.Data.OleDb;
using Microsoft.Win32;
using Microsoft.Office.Interop;

namespace VELRETRO
{
	public partial class Global
    {
        /// <summary>
        /// Doubles single quotes so a value can sit inside a SQL string literal, e.g. a'b becomes
        /// a''b; null becomes an empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Runs the whole allocation for account m_strZT and the yyyyMM period in the first six
        /// characters of m_strDate, which must hold at least six characters or Substring throws.
        /// The only early exit is an empty HIS connection string.
        /// </summary>
        public static void PrcessBZCB(FormProgressNew progress)
        {
            GetHISZTdef(m_strZT);
            DateTime dtBegin = DateTime.Now;
            progress.LoadData("正在处理病种成本分配，请稍候...");
            progress.ShowText("连接his中间库: \n");
            // The result is used as a prefix on HIS table names (prefix + "his_icd"), so
            // statements on the local connection read HIS tables directly; empty stops the run.
            string strHisConnectString = GetHISConnstr();
            if (strHisConnectString == "")
            {
                progress.ShowText("错误:不能连接到HIS中间库");
                return;
            }
            string strSql;
            string bzcbqh = GetSingValue(" select sj from tbyyjbxx_zt where zt='" + SqlText(m_strZT) + "' and mc = '病种成本配比期间'");  //  1 用成本分配期间的成本  0 用病人出院期间的成本
            if (bzcbqh == "") bzcbqh = "0";
            //更新病种编码定义
            progress.ShowText("正在更新病种编码定义:  ......\n");
            // The select only tests whether the column exists; a failed statement reports -1.
            strSql = " select top 1 sjbm from " + strHisConnectString + "his_icd";
            if (ExecuteSQL(strSql) != -1)	//  his_icd 表有sjbm时直接使用，否则按编码推算上级编码
            {
                // Incoming codes are deleted first so the insert replaces them instead of
                // duplicating; local codes absent from HIS stay.
                strSql = " delete from tbICD where icdno in (select icdno from " + strHisConnectString + "his_icd )";
                ExecuteSQL(strSql);
                strSql = " insert into tbICD ( icdno,mc,sjbm ) select icdno,mc,sjbm from " + strHisConnectString + "his_icd";
                ExecuteSQL(strSql);
            }
            else
            {
              
                strSql = " delete from tbICD where icdno in (select id from " + strHisConnectString + "his_icd )";
                ExecuteSQL(strSql);
                strSql = " insert into tbICD ( icdno,mc) select id,name from " + strHisConnectString + "his_icd";
                ExecuteSQL(strSql);

                progress.ShowText("正在更新病种上级编码:  ......\n");
                // Derives a first parent by dropping the last character, e.g. A01.23 gets A01.2;
                // one-character codes get no parent.
                strSql = " update tbICD set sjbm =left(icdno,len(icdno)-1) where len(icdno)>1 ";
                ExecuteSQL(strSql);
                // Each pass trims one more character from any parent that is not itself a known
                // code, so a missing A01.2 becomes A01. and then A01. A parent trimmed to nothing
                // becomes an empty string and later passes leave it alone; a chain longer than the
                // 15 passes keeps an unmatched parent.
                for (int i = 0; i < 15; i++)
                {
                    strSql = " update tbICD set sjbm =left(sjbm,len(sjbm)-1) where sjbm is not null and sjbm <>'' and sjbm not in ( select icdno from tbICD)";
                    ExecuteSQL(strSql);
                }

            }
 
            // When his_brffxx lacks flag, the column is added to the HIS table itself and filled
            // from his_srxm by srxm_code = code; later runs find the column and skip this.
            strSql = " select top 1 flag from " + strHisConnectString + "his_brffxx";
            if (-1 == ExecuteSQL(strSql))
            {
                progress.ShowText("正在更新病人付费信息:  ......\n");
                strSql = " alter table " + strHisConnectString + "his_brffxx add flag varchar(10)";
                ExecuteSQL(strSql);
                strSql = "update " + strHisConnectString + "his_brffxx set flag=b.flag from " + strHisConnectString + "his_brffxx a, " + strHisConnectString + "his_srxm b  where a.srxm_code=b.code";
                ExecuteSQL(strSql);
            }
            progress.ShowText("正在清除数据，请稍候...\n");
            // Clears this month's results so a rerun replaces them instead of adding; names follow
            // tb + account + yyyyMM + suffix.
            strSql = " truncate table  tb" + Global.m_strZT + Global.m_strDate.Substring(0, 6) + "_bzcb_fyys ";
            ExecuteSQL(strSql);
            strSql = " truncate table tb" + Global.m_strZT + Global.m_strDate.Substring(0, 6) + "_bzcb_ls ";
            ExecuteSQL(strSql);
            progress.ShowText("正在处理诊断信息，请稍候...\n");
            string bz = GetTempTableName() + "_bz";
            OleDbConnection hisconn = ConnectDB(GetHisConnStrFromReg());
            string strzt="";
            // The same filter is appended to the billing query below, so his_brffxx must also have
            // ztxx whenever m_hiszt is set.
            if (Global.m_hiszt!="") strzt=" and ztxx='" + SqlText(Global.m_hiszt) + "'";
            // Runs on the direct HIS connection, so bz is created inside the HIS database; the
            // next statement copies it under the same name into the local database through the
            // prefix. Patients are chosen by discharge month in cyrq.
            strSql = " select bahm,zyzd,brxz into " + bz + " from his_brzdxx where substring(cyrq,1,6)='" + Global.m_strDate.Substring(0, 6) + "'" +  strzt;
            ExecuteSQL(strSql, hisconn);
            strSql = " select * into " + bz + " from " + strHisConnectString + bz;
            ExecuteSQL(strSql);
            progress.ShowText("正在处理付费信息，请稍候...\n");

            string dzff = GetTempTableName() + "_ffxx";
            // brffdate is each line's billing period, later used to choose which period's unit
            // costs price it.
            strSql = " create table " + dzff + " (bahm varchar(50),srxm_code varchar(50),srxm_xc numeric(8,2),srxm_je numeric (9,2) ,flag varchar(10),brffdate varchar(6)) ";
            ExecuteSQL(strSql);
            strSql = " insert into  " + dzff + " select bahm,srxm_code,srxm_xc,srxm_je,flag,brffdate  from " + strHisConnectString + "his_brffxx where bahm in ( select bahm from " + strHisConnectString + bz + ") " + strzt;
            ExecuteSQL(strSql);
            // Item lines (flag 1) take proviceitemcode in place of the HIS code, so they are
            // matched to cost tables by that code.
            strSql = " update " + dzff + " set srxm_code=proviceitemcode from " + dzff + " a, " + strHisConnectString + "his_srxm b where  a.flag=1 and  b.flag=1 and a.srxm_code=b.code and a.flag=b.flag";
            ExecuteSQL(strSql);
            
            // Only the HIS-side copy is dropped; the local bz is still needed by the joins below.
            strSql = " drop table " + bz;
            ExecuteSQL(strSql,hisconn);
            hisconn.Close();

            string bz1 = GetTempTableName() + "1";
            // One revenue row per bahm, so the count below counts diagnosis rows rather than
            // billing lines.
            strSql = " select bahm,sum(srxm_je) srje into " + bz1 + " from " + dzff + " group by bahm ";
            ExecuteSQL(strSql);

            strSql = " select zyzd,brxz,srje from " + bz + " a, " + bz1 + " b where a.bahm=b.bahm ";
            // Writes, per diagnosis and brxz, the number of joined diagnosis rows and their total
            // revenue.
            strSql = " insert into  tb" + Global.m_strZT + Global.m_strDate.Substring(0, 6) + "_bzcb_ls select zyzd ,count(*) ls,sum(srje),brxz  from (" + strSql + ") as a  group by zyzd,brxz ";
            ExecuteSQL(strSql);

            progress.ShowText("正在产生病种组成，请稍候...\n");
            string bzz = GetTempTableName() + "_bzz";
            // Every diagnosis row of a patient receives all of that patient's billing lines.
            strSql = " select zyzd,brxz,srxm_code,srxm_xc,flag,brffdate into " + bzz + " from " + bz + " a, " + dzff + " b where a.bahm=b.bahm ";
            ExecuteSQL(strSql);
            ExecuteSQL("drop table " + dzff);

            progress.ShowText("正在产生项目单位成本，请稍候...\n");
            strSql = " select distinct (brffdate) from " + bzz + " order by brffdate";
            ArrayList arr = new ArrayList();
            FillArrayList1(arr, strSql);
            // Periods whose own costs will be used; the current month is always the first entry.
            ArrayList arrFitDate = new ArrayList();
            arrFitDate.Add(m_strDate.Substring(0, 6));
            if (bzcbqh == "0")
            {
                // In mode 0 every line is priced with this month's costs.
                strSql =" update " + bzz + " set brffdate ='" + m_strDate.Substring(0, 6) + "' ";
                ExecuteSQL(strSql);
            }
            else
            {
                // In mode 1 a billing period keeps its date only if its _xmcb_fyys table exists
                // and has rows, and it then joins arrFitDate; otherwise its lines are moved to the
                // current month.
                foreach (string strdate in arr)
                {
                    if (strdate != m_strDate.Substring(0, 6))
                    {
                        string strTable = "tb" + Global.m_strZT + strdate + "_xmcb_fyys";
                        if (bzcbqh != "0" && GetTableCount(strTable) > 0 && GetSingValueInt("select count(*) from " + strTable) > 0)
                        {
                            arrFitDate.Add(strdate);
                            continue;
                        }
                        strSql = " update " + bzz + " set brffdate ='" + m_strDate.Substring(0, 6) + "' where brffdate='" + SqlText(strdate) + "'";
                        ExecuteSQL(strSql);
                    }
                }
            }
            // Merges lines made identical by the date rewrite, summing quantities; from here bzz
            // names the grouped table.
            strSql = " select zyzd,brxz,srxm_code,sum(srxm_xc) srxm_xc,flag,brffdate into " + bzz + "1 from " + bzz + " group by zyzd,brxz,srxm_code,flag,brffdate ";
            ExecuteSQL(strSql);
            bzz = bzz + "1";

            Hashtable hStb1 = new Hashtable();
            Hashtable hXmcb = new Hashtable();
            string totalcb = GetTempTableName() + "_total";
            strSql = " create table " + totalcb + " (zyzd varchar(200),zrzx_from varchar(100),fyys varchar(50),mzsx varchar(50),jjcbzx varchar(50),cb float default 0,brxz varchar(50) )";
            ExecuteSQL(strSql);
            foreach (string strdate in arrFitDate)
            {
                string stb1 = GetTempTableName() + "_sr";
                // Total quantity per code and type for the period. Totals below 0.001, including
                // negative ones, are removed next, which keeps the unit-cost division away from
                // zero.
                strSql = " select srxm,srlx,sum(sl) sl into " + stb1 + " from tb" + Global.m_strZT + strdate + "_xmcb_sr group by srxm,srlx";
                ExecuteSQL(strSql);
                strSql = " delete from " + stb1 + " where sl<0.001";
                ExecuteSQL(strSql);
                hStb1[strdate] = stb1;

                progress.ShowText("正在产生" + strdate + "期项目科室单位成本，请稍候...\n");
                string xmcb = "tb" + Global.m_strZT + strdate + "_xmcb_fyys";
                string xmcb1 = GetTempTableName() + "_xm";
                strSql = "create table " + xmcb1 + " (srxm varchar(50),zrzx_from varchar(50),mzsx varchar(50),jjcbzx varchar(50),fyys varchar(50),cb float default 0)";
                ExecuteSQL(strSql);

                // Unit cost = cost / quantity, e.g. 500 over 100 units gives 5. Because the WHERE
                // tests b.srlx, cost rows without a type '1' quantity row are dropped despite the
                // outer join.
                strSql = " insert into " + xmcb1 + " select a.srxm,a.zrzx_from,a.mzsx,a.jjcbzx,a.fyys,a.cb/sl cb  from " + xmcb + " a left outer join " + stb1 + " b on a.srxm=b.srxm where b.srlx='1'";
                ExecuteSQL(strSql);
                hXmcb[strdate] = xmcb1;

            }
            progress.ShowTextNoRetrun("正在处理成本匹配，请稍候...\n");
            foreach (string strdate in arrFitDate)
            {
                ArrayList arrXm = new ArrayList();
                // Billed item codes of this period that received no unit cost.
                strSql = " select distinct srxm_code  from " + bzz + " where flag='1' and brffdate='" + SqlText(strdate) + "' and srxm_code not in ( select srxm from " + hXmcb[strdate] + ")";
                FillArrayList1(arrXm, strSql);
                string begintime = strdate;
                // In mode 1, missing items are first sought in the period DateCacu returns for
                // strdate; in mode 0 begintime stays the period itself.
                if (bzcbqh == "1") begintime = DateCacu(strdate, "1", false);
                foreach (string strXm in arrXm)
                {
                    progress.ShowTextNoRetrun(".");
                    if (bzcbqh == "1")
                    {
                        // The fallback period's unit-cost table is built on first use and cached
                        // in hXmcb. If its cost table is missing, the current period's table is
                        // stored under that key.
                        if (hXmcb[begintime] == null)
                        {
                            string xmcb = "tb" + Global.m_strZT + begintime + "_xmcb_fyys";
                            if ( GetTableCount(xmcb)>0)
                            {
                                string stb1 = GetTempTableName() + "_sr";
                                strSql = " select srxm,srlx,sum(sl) sl into " + stb1 + " from tb" + Global.m_strZT + begintime + "_xmcb_sr group by srxm,srlx";
                                ExecuteSQL(strSql);
                                strSql = " delete from " + stb1 + " where sl<0.001";
                                ExecuteSQL(strSql);
                                hStb1[begintime] = stb1;

                                string xmcb1 = GetTempTableName() + "_xm";
                                strSql = "create table " + xmcb1 + " (srxm varchar(50),zrzx_from varchar(50),mzsx varchar(50),jjcbzx varchar(50),fyys varchar(50),cb float default 0)";
                                ExecuteSQL(strSql);
                                strSql = "insert into  " + xmcb1 + " select a.srxm,a.zrzx_from,a.mzsx,a.jjcbzx,a.fyys,a.cb/sl cb   from " + xmcb + " a left outer join " + stb1 + " b on a.srxm=b.srxm where b.srlx='1'";
                                ExecuteSQL(strSql);
                                hXmcb[begintime] = xmcb1;
                            }
                            else hXmcb[begintime] = hXmcb[strdate];
                        }


                        // A direct match in the fallback period is copied unchanged into this
                        // period's table, and the hierarchy search is skipped.
                        if (GetSingValueInt(" select count(*) from " + hXmcb[begintime] + " where srxm = '" + SqlText(strXm) + "'") > 0)
                        {
                            strSql = " insert into " + hXmcb[strdate] + " select * from " + hXmcb[begintime] + " where srxm='" + SqlText(strXm) + "'";
                            ExecuteSQL(strSql);
                            continue;
                        }
                    }

                    string stb11 = "tb" + Global.m_strZT + begintime + "_xmcb_sr";
                    string findsrxm = strXm;
                    // Walks up the code tree in tbylxmbmdy until a parent has costed descendants.
                    // A code with no parent ends the search and its lines get flag '0', so the
                    // item pass skips them and the drug pass later tries to match them.
                    while (true)
                    {

                        strSql = " select sjbm from tbylxmbmdy where bm = '" + SqlText(findsrxm) + "'";
                        string sjbm = GetSingValue(strSql);
                        if (sjbm == "")
                        {
                            strSql =  "update " + bzz + " set flag='0' where srxm_code='" + SqlText(strXm) + "'";
                            ExecuteSQL(strSql);
                            break;
                        }

                        // Counts every code under the parent by prefix; zero moves the search one
                        // level up.
                        strSql = " select count(*) from tbylxmbmdy where bm like '" + SqlText(sjbm) + "%'";
                        int subcount = GetSingValueInt(strSql);
                        if (subcount <= 0)
                        {
                            findsrxm = sjbm;
                            continue;// 找不到子项目处理
                        }
                        // Counts costed rows under the parent in the fallback table; none moves
                        // the search one level up.
                        strSql = " select count(*) from " + hXmcb[begintime] + " where srxm   like '" + SqlText(sjbm) + "%'";
                        int replacecount = GetSingValueInt(strSql);
                        if (replacecount <= 0.01)
                        {
                            findsrxm = sjbm;
                            continue; //找不到替换项目处理
                        }

                        // The estimate is the summed cost of costed sibling items divided by the
                        // number of all sibling codes. For example, 3 of 4 siblings costing 30 in
                        // total give 7.5. The estimate goes into this period's table, which prices
                        // the bills below.
                        strSql = " insert into " + hXmcb[strdate] + " select '" + SqlText(strXm) + "' , zrzx_from,mzsx,jjcbzx,fyys, sum(cb)/(" + subcount + ")  from " + hXmcb[begintime] + " where srxm like '" + SqlText(sjbm) + "%' group by zrzx_from,fyys,mzsx,jjcbzx";
                        ExecuteSQL(strSql);
                        break;        //处理完成
                    }
                }
            }
            progress.ShowText("OK");
            DateTime addtime = DateTime.Now;
            TimeSpan span = addtime - dtBegin;
            progress.ShowText("耗时: " + span.TotalSeconds.ToString() + "s \n");

            // Item pass: each line adds unit cost × quantity, e.g. 5 × 3 = 15, summed per
            // diagnosis, cost fields and brxz. Lines whose code has no unit-cost row add nothing.
            foreach (string strdate in arrFitDate)
            {
                progress.ShowTextNoRetrun("正在处理" + strdate + "项目成本......");

                string bzzstb1 = GetTempTableName() + "stb1" + strdate;
                strSql = " select zyzd,brxz,srxm_code,srxm_xc into " + bzzstb1 + " from " + bzz + " where  flag='1' and brffdate='" + SqlText(strdate) + "'";
                ExecuteSQL(strSql);
                progress.ShowTextNoRetrun("+.....");
                strSql = " insert into " + totalcb + " select  zyzd ,zrzx_from,fyys,mzsx,jjcbzx,sum(cb*srxm_xc),brxz from " + bzzstb1 + " a," + hXmcb[strdate] + " b  where a.srxm_code=b.srxm group by zyzd,zrzx_from,fyys,mzsx,jjcbzx,brxz";
                ExecuteSQL(strSql);
                progress.ShowTextNoRetrun("-.....");
                ExecuteSQL("truncate table " + bzzstb1);
                ExecuteSQL("drop table " + bzzstb1);
                progress.ShowText("OK");
            }

            progress.ShowText("正在产生药品科室单位成本，请稍候...\n");

            // Removes item lines, leaving only drug and material lines.
            strSql = " delete from " + bzz + " where flag='1'";
            ExecuteSQL(strSql);
            foreach (string strdate in arrFitDate)
            {
                string cbymtable = (string)hXmcb[strdate];
                // The item table is dropped and rebuilt under the same name with drug costs, so
                // hXmcb still points the drug pass to the right table.
                ExecuteSQL("truncate table " + cbymtable);
                ExecuteSQL("drop table " + cbymtable);

                string stb1 = (string)hStb1[strdate];
                string ypcb = "tb" + Global.m_strZT + strdate + "_ypcb_fyys";
                // Drug unit costs come from _ypcb_fyys over type '0' quantities. The _ypwc_cb rows
                // added next carry fixed values in zrzx_from, fyys, mzsx and jjcbzx and use cb
                // undivided.
                strSql = " select a.srxm,a.zrzx_from,fyys,mzsx,jjcbzx,a.cb/sl cb  into " + cbymtable + " from " + ypcb + " a left outer join " + stb1 + " b on a.srxm=b.srxm where b.srlx='0'";
                ExecuteSQL(strSql);

                strSql = " insert into " + cbymtable + " 	select srxm,'', '$$$$' ,'药品','1', cb from tb" + Global.m_strZT + strdate + "_ypwc_cb  where srlx='0'";
                ExecuteSQL(strSql);
            }
            foreach (string strdate in arrFitDate)
            {
                progress.ShowTextNoRetrun("正在处理" + strdate + "药品成本......");
                string cbymtable = (string)hXmcb[strdate];

                string bzzstb1 = GetTempTableName() + "stb1" + strdate;
                // Prices every line still flagged '0', including items moved there by the
                // hierarchy search.
                strSql = " select zyzd,brxz,srxm_code,srxm_xc into " + bzzstb1 + " from " + bzz + " where   flag='0' and brffdate='" + SqlText(strdate) + "'";
                ExecuteSQL(strSql);
                progress.ShowTextNoRetrun("+.....");
                strSql = " insert into " + totalcb + " select  zyzd ,zrzx_from,fyys,mzsx,jjcbzx,sum(cb*srxm_xc),brxz from " + bzzstb1 + " a," + cbymtable + " b  where a.srxm_code=b.srxm group by zyzd,zrzx_from,fyys,mzsx,jjcbzx,brxz";

                ExecuteSQL(strSql);
                progress.ShowTextNoRetrun("-.....");
                ExecuteSQL("truncate table " + bzzstb1);
                ExecuteSQL("drop table " + bzzstb1);
                progress.ShowText("OK");
            }

            progress.ShowText("正在产生卫材单位成本，请稍候...\n");
            // Only flag '2' lines are priced after this, so lines with any other flag never reach
            // the totals.
            strSql = " delete from " + bzz + " where flag='0'";
            ExecuteSQL(strSql);
            foreach (string strdate in arrFitDate)
            {
                string cbymtable = (string)hXmcb[strdate];
                // Same rebuild as for drugs, now from _wlcb_fyys and type '2' quantities.
                ExecuteSQL("truncate table " + cbymtable);
                ExecuteSQL("drop table " + cbymtable);

                string stb1 = (string)hStb1[strdate];
                string ypcb = "tb" + Global.m_strZT + strdate + "_wlcb_fyys";
                strSql = " select a.srxm,a.zrzx_from,fyys,mzsx,jjcbzx,a.cb/sl cb  into " + cbymtable + " from " + ypcb + " a left outer join " + stb1 + " b on a.srxm=b.srxm where b.srlx='2'";
                ExecuteSQL(strSql);

                strSql = " insert into " + cbymtable + " 	select srxm,'', '!!!!' ,'药品','1', cb from tb" + Global.m_strZT + strdate + "_ypwc_cb  where srlx='2'";
                ExecuteSQL(strSql);
            }
            foreach (string strdate in arrFitDate)
            {
                progress.ShowTextNoRetrun("正在处理" + strdate + "物料成本......");
                string cbymtable = (string)hXmcb[strdate];

                string bzzstb1 = GetTempTableName() + "stb1" + strdate;
                strSql = " select zyzd,brxz,srxm_code,srxm_xc into " + bzzstb1 + " from " + bzz + " where   flag='2' and brffdate='" + SqlText(strdate) + "'";
                ExecuteSQL(strSql);
                progress.ShowTextNoRetrun("+.....");
                strSql = " insert into " + totalcb + " select   zyzd  ,zrzx_from,fyys,mzsx,jjcbzx,sum(cb*srxm_xc),brxz from " + bzzstb1 + " a," + cbymtable + " b  where a.srxm_code=b.srxm group by zyzd,zrzx_from,fyys,mzsx,jjcbzx,brxz";

                ExecuteSQL(strSql);

                progress.ShowTextNoRetrun("-.....");
                ExecuteSQL("truncate table " + bzzstb1);
                ExecuteSQL("drop table " + bzzstb1);
                progress.ShowText("OK");
            }

            progress.ShowText("正在产生合计数，请稍候...\n");
            // Merges rows from several periods and passes that share a diagnosis, cost fields and
            // brxz.
            strSql = " select zyzd,zrzx_from,fyys,mzsx,jjcbzx, sum(cb) cb,brxz into " + totalcb + "1 from " + totalcb + " group by zyzd,zrzx_from,fyys,mzsx,jjcbzx,brxz";
            ExecuteSQL(strSql);
            ExecuteSQL("truncate  table " + totalcb);
            ExecuteSQL("drop table " + totalcb);
            totalcb = totalcb + "1";
            progress.ShowText("正在复制数据，请稍候...\n");

            // The insert has no column list, so this order, with mzsx and jjcbzx before fyys, must
            // match the target table's column positions.
            strSql = " insert into tb"+ Global.m_strZT + m_strDate.Substring(0, 6) + "_bzcb_fyys select zyzd,zrzx_from,mzsx,jjcbzx,fyys,cb,brxz from " + totalcb;
            ExecuteSQL(strSql);


            // Measures the whole run from dtBegin, not only the stages after the matching step.
            TimeSpan addspan = DateTime.Now - dtBegin;
            progress.ShowText("耗时: " + addspan.TotalSeconds.ToString() + "s \n");

            progress.ShowText("完成病种成本分配!");

        }


    }

}
