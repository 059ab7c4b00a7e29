/*
 * Computes per-diagnosis (zyzd) cost allocation for the month in m_strDate by copying diagnosis,
 * charge and code data from the HIS intermediate database into local tables. It then multiplies
 * item quantities by monthly unit costs and writes grouped results into the month's _bzcb_ls and
 * _bzcb_yj tables. Every step runs through ExecuteSQL on table names built from m_strZT and a
 * six-character month key, and most steps create temporary tables named by GetTempTableName. The
 * remaining helpers cover MDI background colour, code parsing, income-code mapping, plug-in
 * assembly loading, department subtree expansion and thin wrappers over OWC11 spreadsheet ranges.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Reflection;
using Microsoft.Win32;
using DevExpress.XtraBars;
using System.Management;
using System.Security.Cryptography;
using System.Collections;
using System.Runtime.InteropServices;
using DevExpress.Utils;
using Microsoft.Office.Interop.Owc11;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Layout;

namespace VELRETRO
{
    /// <summary>
    /// Summary description for Global.
    /// </summary>
    public partial class Global
    {

        /// <summary>
        /// Runs as one long sequence where each step reads tables made by the step before, so the
        /// order of the SQL statements must be kept; progress only receives status text and
        /// timings.
        /// </summary>
        static public void PrcessBZCB_old(FormProgressNew progress)
        {

            DateTime	datestart = System.DateTime.Now	;
 
            progress.LoadData("正在处理病种成本分配，请稍候...");

            progress.ShowText("连接his中间库: \n");
            // The returned string is used as a prefix in front of HIS table names such as his_icd,
            // so an empty result means no remote tables can be addressed and the method stops.
            string strHISConnstr = GetHISConnstr();
            if (strHISConnstr == "")
                {
                progress.ShowText("错误:不能连接到HIS中间库");
                return;
            }
#region //引入病种定义
            progress.ShowText("正在更新病种编码定义:  ......\n");
            // Probes whether his_icd has a sjbm column; a -1 result from ExecuteSQL is treated as
            // the column being absent, and the else branch then derives parent codes locally.
            string s=" select top 1 sjbm from " + strHISConnstr + "his_icd";
            if(ExecuteSQL(s)!=-1)
            {
                // Delete-then-insert on icdno replaces matching local codes with the HIS rows and
                // leaves local codes that HIS does not send untouched.
                s=" delete from tbICD where icdno in (select icdno from " +strHISConnstr+ "his_icd )";
                ExecuteSQL(s);
                s=" insert into tbICD ( icdno,mc,sjbm ) select icdno,mc,sjbm from " + strHISConnstr + "his_icd";
                ExecuteSQL(s);
            }
            else
            {
                s=" delete from tbICD where icdno in (select id from " +strHISConnstr+ "his_icd )";
                ExecuteSQL(s);
                s=" insert into tbICD ( icdno,mc) select id,name from " + strHISConnstr + "his_icd";
                ExecuteSQL(s);
                progress.ShowText("正在更新病种上级编码:  ......\n");
                //病种上级编码都更新
                s=" update tbICD set sjbm =left(icdno,len(icdno)-1) where len(icdno)>1 ";
                ExecuteSQL(s);
                //病种上级编码不规范的更新
                for(int i=0;i<15;i++)
                {
                    s=" update tbICD set sjbm =left(sjbm,len(sjbm)-1) where sjbm is not null and sjbm <>'' and sjbm not in ( select icdno from tbICD)";
                    ExecuteSQL(s);
                }

            }
#endregion //引入病种定义
#region //引入费用信息
            // If his_brffxx has no flag column yet, one is added and filled from his_srxm by
            // matching srxm_code to code, because every later pass splits charges by flag.
            s=" select top 1 flag from " + strHISConnstr + "his_brffxx";
            if(-1==ExecuteSQL(s))
            {
                progress.ShowText("正在更新病人付费信息:  ......\n");
                s=" alter table " +strHISConnstr+ "his_brffxx add flag varchar(10)";
                ExecuteSQL(s);
                s = "update " + strHISConnstr + "his_brffxx set flag=b.flag from " + strHISConnstr + "his_brffxx a, " + strHISConnstr + "his_srxm b  where a.srxm_code=b.code";
                ExecuteSQL(s);
            }

            progress.ShowText("正在清除数据，请稍候...\n");
            // Both output tables for the month are emptied first, so rerunning the method replaces
            // that month's results instead of adding to them.
            s = " truncate table  tb"+m_strZT+m_strDate.Substring(0,6)+"_bzcb_yj ";
            ExecuteSQL(s);
            s = " truncate table tb"+m_strZT+m_strDate.Substring(0,6)+"_bzcb_ls ";
             ExecuteSQL(s);
            
            progress.ShowText("正在处理诊断信息，请稍候...\n");
            string strTableNameBZ = GetTempTableName() + "_bz";
            OleDbConnection cnnhis = ConnectDB(GetHisConnStrFromReg());
            // The diagnosis table is first built on the HIS connection itself, limited to records
            // whose cyrq starts with the current month key.
            s = " select bahm,zyzd into " + strTableNameBZ + " from his_brzdxx where substring(cyrq,1,6)='" + m_strDate.Substring(0, 6) + "'";
            ExecuteSQL(s, cnnhis);
            // Copies the remote table into a local table of the same name through the prefix; from
            // here on the unprefixed name refers to the local copy.
            s = " select * into " + strTableNameBZ + " from " + strHISConnstr + strTableNameBZ;
            ExecuteSQL(s);
 
            progress.ShowText("正在处理付费信息，请稍候...\n");
            string strTableNameFF = GetTempTableName() + "_ffxx";
            s=" create table " +strTableNameFF+ " (bahm varchar(50),srxm_code varchar(50),srxm_xc numeric(8,2),srxm_je numeric (9,2) ,flag varchar(10),brffdate varchar(6)) ";
            ExecuteSQL(s);
            // Charges are pulled only for bahm values present in the remote diagnosis table, which
            // is why the remote copy is dropped only after this insert.
            s=" insert into  " + strTableNameFF + " select bahm,srxm_code,srxm_xc,srxm_je,flag,brffdate  from " + strHISConnstr + "his_brffxx where bahm in ( select bahm from " + strHISConnstr + strTableNameBZ + ")";
            ExecuteSQL(s);

            s=" drop table " + strTableNameBZ;
            ExecuteSQL(s,cnnhis);

            cnnhis.Close();

            string strTablesry = GetTempTableName() + "1";
            // Totals charge amounts per bahm so the next insert can count cases and sum income per
            // diagnosis.
            s=" select bahm,sum(srxm_je) srje into "+strTablesry+ " from "+strTableNameFF +" group by bahm ";
            ExecuteSQL(s);

            s=" select zyzd,srje from " + strTableNameBZ + " a, " + strTablesry + " b where a.bahm=b.bahm ";
            // Wraps the join above as a subquery, so _bzcb_ls gets one row per zyzd with the
            // number of matched bahm records and their summed srje.
            s=" insert into  tb" + m_strZT + m_strDate.Substring(0, 6) + "_bzcb_ls select zyzd ,count(*) ls,sum(srje)  from (" + s + ") as a  group by zyzd ";
            ExecuteSQL(s);
#endregion  //引入费用信息

            #region//产生病种组成
            progress.ShowText("正在产生病种组成，请稍候...\n");
            string strTableNameBzz = GetTempTableName()+"_bzz";
             // Joins each diagnosis to its charged items and quantities (srxm_xc), keeping flag
             // and brffdate so allocation can be split by flag and by charge month.
             s=" select zyzd,srxm_code,srxm_xc,flag,brffdate into " + strTableNameBzz + " from " + strTableNameBZ + " a, " + strTableNameFF + " b where a.bahm=b.bahm ";
            ExecuteSQL(s);
            ExecuteSQL("drop table " + strTableNameFF);
            #region //更新任务的月份
            progress.ShowText("正在产生项目单位成本，请稍候...\n");
            ArrayList arrayMonth = new ArrayList();
            s = " select distinct (brffdate) from " + strTableNameBzz + " order by brffdate";
            // arrayMonth1 always holds the current month first; another charge month is added only
            // when its _xmcb_sr table has rows.
            FillArrayList1(arrayMonth, s);
            ArrayList arrayMonth1 = new ArrayList();
            arrayMonth1.Add(m_strDate.Substring(0, 6));
            foreach (string sss in arrayMonth)
            {
                if (sss != m_strDate.Substring(0, 6))
                {
                    string strTablexmsr = "tb" + m_strZT + sss + "_xmcb_sr";
                    if (GetTableCount(strTablexmsr) > 0)
                    {
                        arrayMonth1.Add(sss);

                    }
                    else
                    {
                        // Charges from months without _xmcb_sr data are relabelled to the current
                        // month, so they are costed with the current month's unit costs instead of
                        // being dropped.
                        s = " update " + strTableNameBzz + " set brffdate ='" + m_strDate.Substring(0, 6).Replace("'", "''") + "' where brffdate='" + sss.Replace("'", "''") + "'";
                        ExecuteSQL(s);
                    }
                }
            }
            #endregion

            #region //引入项目科室成本

            // htsr and htks map each month key to the names of that month's quantity table and
            // unit-cost table; later passes look tables up here by month.
            Hashtable htsr = new Hashtable();
            Hashtable htks = new Hashtable();
            foreach(string ss in arrayMonth1)
            {
                string strTableName = GetTempTableName() + "_sr";
                s=" select srxm,srlx,sum(sl) sl into "+strTableName+" from tb"+ m_strZT + ss+ "_xmcb_sr group by srxm,srlx";
                ExecuteSQL(s);
                // Removing near-zero quantities keeps the later cb/sl division from producing huge
                // or divide-by-zero unit costs.
                s=" delete from " +strTableName + " where abs(sl)<0.001";
                ExecuteSQL(s);
                htsr[ss]= strTableName;

                progress.ShowText("正在产生项目科室单位成本，请稍候...\n");
                string strTableName1 = GetTempTableName() + "_xmcb_ks";
                // Sums item cost per srxm and per zrzx_from, mzsx and zcxm, taking those
                // attributes from the month's _zrzx table by matching zrzx to bm.
                s=" select srxm,zrzx_from,mzsx,zcxm,sum(cb) cb into " + strTableName1 + " from tb"+ m_strZT + ss +"_xmcb_ks a left outer join tb" + m_strZT + ss+"_zrzx b on a.zrzx=b.bm group by  srxm,zrzx_from,mzsx,zcxm";
                ExecuteSQL(s);
                string strTablexmcbfinal = GetTempTableName() + "_xm";
                // Unit cost is total cost divided by total quantity, e.g. cb 500 over sl 100 gives
                // 5; the where on b.srlx drops items with no matching quantity row.
                s=" select a.srxm,a.zrzx_from,a.mzsx,a.zcxm,a.cb/sl cb  into " + strTablexmcbfinal + " from " + strTableName1 + " a left outer join " + strTableName + " b on a.srxm=b.srxm where b.srlx='1'";
               ExecuteSQL(s);
               
               htks[ss]= strTablexmcbfinal;
            }
            #endregion
            DateTime	datecurr = System.DateTime.Now	;
            TimeSpan ect=datecurr-datestart;
            progress.ShowText("耗时: "+ect.TotalSeconds.ToString()+"s \n");
            #endregion //产生病种组成
            #region//开始分配

            string strTableName2 = GetTempTableName() + "_total";
            // Accumulates one row per diagnosis and cost attribute combination across all three
            // passes before the final grouping.
            s=" create table " +strTableName2+ " (zyzd varchar(200),zrzx_from varchar(100),mzsx varchar(50),zcxm varchar(50),cb float default 0 )";
            ExecuteSQL(s);

            ArrayList arrzd = new ArrayList();
            s=" select distinct zyzd from " + strTableNameBzz + " where flag='1' order by zyzd";
            FillArrayList1(arrzd,s);
            string strzds="''";

			// First pass handles charges with flag '1'; the second and third passes repeat the
			// same pattern for flags '0' and '2' with rebuilt unit-cost tables.
			for(int i=0;i<arrzd.Count;i++)
			{
				string strzd=arrzd[i].ToString();
				string strzdSql=strzd.Replace("'","''");

				// Reports progress every fifth diagnosis, including elapsed seconds since the
				// method started.
				if(i%5==0)
				{
					datecurr=System.DateTime.Now;
					ect=datecurr-datestart;
					progress.ShowText( "正在产生病种的项目成本: "+strzd+" ，请稍候..."+i.ToString()+"/"+arrzd.Count.ToString()+"...耗时: "+ect.TotalSeconds.ToString()+"s\n");
				}
				foreach(string ss in  arrayMonth1)
				{
					// The index i is part of the name so each diagnosis gets its own scratch
					// table, which is dropped at the end of each month iteration.
					string strTableName3 = GetTempTableName()+"stb1"+i.ToString();
					s=" select srxm_code,srxm_xc into "+strTableName3+" from "+strTableNameBzz+" where zyzd='"+strzdSql+"' and flag='1' and brffdate='"+ss.Replace("'","''")+"'";
					ExecuteSQL(s);
					// Each item adds unit cost times quantity, e.g. unit cost 5 with srxm_xc 3
					// adds 15 to that diagnosis's zrzx_from, mzsx and zcxm group.
					s=" insert into "+strTableName2+" select '"+strzdSql+"',zrzx_from,mzsx,zcxm,sum(cb*srxm_xc) from "+strTableName3+" a,"+htks[ss]+" b  where a.srxm_code=b.srxm group by zrzx_from,mzsx,zcxm";
				    
					ExecuteSQL(s);
				
					ExecuteSQL("truncate table "+strTableName3);
					ExecuteSQL("drop table "+ strTableName3);
				}
			}

			progress.ShowText("正在产生药品科室单位成本，请稍候...\n");
			// Rows already allocated are removed so the next pass's distinct zyzd query sees only
			// flag '0' charges.
			s= " delete from "+strTableNameBzz+" where flag='1'";
			ExecuteSQL(s);
			
			foreach(string ss in arrayMonth1)
			{
				string strTablexmcbfinal = htks[ss] as string;
				// The unit-cost table is dropped and rebuilt under the same name, so the htks
				// entry still points to a valid table for the next pass.
				ExecuteSQL("truncate table " +strTablexmcbfinal);
				ExecuteSQL("drop table " + strTablexmcbfinal);


				string strTableName = htsr[ss] as string;
				string strTableName1 = GetTempTableName() + "_ypcb_ks";
				s=" select srxm,zrzx_from,mzsx,zcxm,sum(cb) cb into " + strTableName1 + " from tb"+ m_strZT + ss +"_ypcb_ks a left outer join tb" + m_strZT + ss+"_zrzx b on a.zrzx=b.bm group by  srxm,zrzx_from,mzsx,zcxm";
				ExecuteSQL(s);
				// Same per-unit cost as the first pass but restricted to srlx '0' quantities and
				// built from the month's _ypcb_ks table.
				s=" select a.srxm,a.zrzx_from,mzsx,a.zcxm,a.cb/sl cb  into " + strTablexmcbfinal + " from " + strTableName1 + " a left outer join " + strTableName + " b on a.srxm=b.srxm where b.srlx='0'";
				ExecuteSQL(s);

				// Appends _ypwc_cb costs for srlx '0' as ready unit costs with an empty zrzx_from
				// and fixed literal mzsx and zcxm values.
				s=" insert into "+strTablexmcbfinal+" \tselect srxm,'','药品','$$$$' , cb from tb"+ m_strZT + ss +"_ypwc_cb  where srlx='0'";
				ExecuteSQL(s);
			}
			arrzd.Clear();
			s=" select distinct zyzd from " + strTableNameBzz + " where flag='0' order by zyzd";
			FillArrayList1(arrzd,s);
			// Second pass, identical to the first except that it reads flag '0' rows and the unit
			// costs rebuilt above.
			for(int i=0;i<arrzd.Count;i++)
			{
				string strzd=arrzd[i].ToString();
				string strzdSql=strzd.Replace("'","''");
				if(i%5==0)
				{
					datecurr=System.DateTime.Now;
					ect=datecurr-datestart;
					progress.ShowText("正在产生病种的药品成本: "+strzd+" ，请稍候..."+i.ToString()+"/"+arrzd.Count.ToString()+"...耗时: "+ect.TotalSeconds.ToString()+"s\n");
				}
				foreach(string ss in arrayMonth1)
				{
					string strTableName3 = GetTempTableName()+"stb1"+i.ToString();
					s=" select srxm_code,srxm_xc into "+strTableName3+" from "+strTableNameBzz+" where zyzd='"+strzdSql+"' and flag='0' and brffdate='"+ss.Replace("'","''")+"'";
					ExecuteSQL(s);
					s=" insert into "+strTableName2+" select '"+strzdSql+"',zrzx_from,mzsx,zcxm,sum(cb*srxm_xc) from "+strTableName3+" a,"+htks[ss]+" b  where a.srxm_code=b.srxm group by zrzx_from,zcxm,mzsx";
					ExecuteSQL(s);
					ExecuteSQL("truncate table "+strTableName3);
					ExecuteSQL("drop table "+ strTableName3);
				}
			}

			progress.ShowText("正在产生卫材单位成本，请稍候...\n");
			// Clears the flag '0' rows so only flag '2' charges remain for the third pass.
			s= " delete from "+strTableNameBzz+" where flag='0'";
			ExecuteSQL(s);
			foreach(string ss in arrayMonth1)
			{
				string strTablexmcbfinal = htks[ss] as string;
				ExecuteSQL("truncate table " +strTablexmcbfinal);
				ExecuteSQL("drop table " + strTablexmcbfinal);

                string strTableName = htsr[ss] as string;
                string strTableName1 = GetTempTableName() + "_wlcb_ks";
                // Third pass takes its department costs from the month's _wlcb_ks table and its
                // quantities from srlx '2'.
                s = " select srxm,zrzx_from,mzsx,zcxm,sum(cb) cb into " + strTableName1 + " from tb" + m_strZT + ss + "_wlcb_ks a left outer join tb" + m_strZT + ss + "_zrzx b on a.zrzx=b.bm group by  srxm,zrzx_from,mzsx,zcxm";
				ExecuteSQL(s);
				s=" select a.srxm,a.zrzx_from,a.mzsx,a.zcxm,a.cb/sl cb  into " + strTablexmcbfinal + " from " + strTableName1 + " a left outer join " + strTableName + " b on a.srxm=b.srxm where b.srlx='2'";
	
				ExecuteSQL(s);

				// Appends srlx '2' rows of _ypwc_cb with a different literal zcxm value than the
				// second pass.
				s=" insert into "+strTablexmcbfinal+" \tselect srxm,'','药品','!!!!' , cb from tb"+ m_strZT + ss +"_ypwc_cb  where srlx='2'";
				ExecuteSQL(s);
			}

			arrzd.Clear();
			s=" select distinct zyzd from " + strTableNameBzz + " where flag='2' order by zyzd";
			FillArrayList1(arrzd,s);
			// Third pass over diagnoses that have flag '2' charges, using the same scratch-table
			// pattern.
			for(int i=0;i<arrzd.Count;i++)
			{
				string strzd=arrzd[i].ToString();
				string strzdSql=strzd.Replace("'","''");
				if(i%5==0)
				{
					datecurr=System.DateTime.Now;
					ect=datecurr-datestart;
					progress.ShowText("正在产生病种的物料成本: "+strzd+" ，请稍候..."+i.ToString()+"/"+arrzd.Count.ToString()+"...耗时: "+ect.TotalSeconds.ToString()+"s\n");
				}
				foreach(string ss in arrayMonth1)
				{
					string strTableName3 = GetTempTableName()+"stb1"+i.ToString();
					s=" select srxm_code,srxm_xc into "+strTableName3+" from "+strTableNameBzz+" where zyzd='"+strzdSql+"' and flag='2' and brffdate='"+ss.Replace("'","''")+"'";
					ExecuteSQL(s);
					s=" insert into "+strTableName2+" select '"+strzdSql+"',zrzx_from,mzsx,zcxm,sum(cb*srxm_xc) from "+strTableName3+" a,"+htks[ss]+" b  where a.srxm_code=b.srxm group by zrzx_from,zcxm,mzsx";
					ExecuteSQL(s);
					ExecuteSQL("truncate table "+strTableName3);
					ExecuteSQL("drop table "+ strTableName3);
				}
			}

            progress.ShowText("正在产生合计数，请稍候...\n");

            // Merges duplicate rows produced by different months and passes into one total per
            // zyzd, zrzx_from, zcxm and mzsx.
            s = " select zyzd,zrzx_from,mzsx,zcxm, sum(cb) cb into " + strTableName2 + "1 from " + strTableName2 + " group by zyzd,zrzx_from,zcxm,mzsx";
            ExecuteSQL(s);
            ExecuteSQL("truncate  table " + strTableName2);
            ExecuteSQL("drop table " + strTableName2);

            // The variable now names the grouped table, which is the one copied into the result
            // table.
            strTableName2 = strTableName2 + "1";
            progress.ShowText("正在复制数据，请稍候...\n");
            // Columns are listed in the order zyzd, zrzx_from, zcxm, cb, mzsx because the insert
            // has no column list and matches the target table by position.
            s=" insert into tb"+m_strZT+m_strDate.Substring(0,6)+"_bzcb_yj select zyzd,zrzx_from,zcxm,cb,mzsx from " + strTableName2;
            ExecuteSQL(s);


            datecurr = System.DateTime	.Now	;
             ect =datecurr-datestart	;
            progress.ShowText	("耗时: "+ect.TotalSeconds.ToString()+"s \n");
                #endregion//开始分配
            progress.ShowText("完成病种成本分配!");
        }
        //设置mdi
        public static void SetBackGroundColorOfMDIForm(System.Windows.Forms.Form form, System.Drawing.Color color)
        {
            // Only the MdiClient child is recoloured, because in an MDI parent that control fills
            // the client area and covers the form's own background.
            foreach (Control c in form.Controls)
            {
                if (c is MdiClient)
                {
                    c.BackColor = color;
                }
            }
        }

		//处理疾病编码表中的编码和编码类型
		public static void GetHisVT(string s,ref string h,ref string type)
		{
			//伪医疗项目
			if ( s.IndexOf ("(") != -1 ) 
			{
				// Takes text after the first "(" and cuts it at the next ")", e.g. "A01 (X)" gives
				// type "X" and h "A01"; without "(" type is left unchanged.
				type = s.Substring ( s.IndexOf("(") + 1  ) ;
				if ( type.IndexOf(")") != -1 ) type = type.Substring( 0, type.IndexOf (")") );
				type=type.Trim()	;
				s = s.Substring(0, s.IndexOf ("(") );
			} 
			h=s.Trim ()	;
		}

		//工作量与辅助费用归并
		static public string GetZCXMwithGLFL(string zt,string date,string type)
		{
			// Returns the name of a new table holding every _zcxm row plus a glfl name; the caller
			// uses and owns that table.
			string strTablewfy = GetTempTableName()+"_zcxmwithfyys" ;
			string s;
			string strTable2=GetTempTableName()+"_tempd";
			// Builds a lookup from statistical category name (tjfl) to management category name
			// (glfl), using _sxdy rows for the two dxlx and sxlx pairs.
			s=" select b.mc glfl,c.mc tjfl into " +strTable2+ " from tb"+zt+date+"_glfl a left outer join ( select * from tb"+zt+date+"_sxdy where dxlx='成本项目' and sxlx='管理分类') as b on a.glfl=b.dm left outer join ( select * from tb"+zt+date+"_sxdy where dxlx='支出项目' and sxlx='统计分类') as c on a.fyys=c.dm ";
			ExecuteSQL(s);
			// Left join keeps _zcxm rows with no matching tjfl, leaving their glfl null.
			s=" select a.* , b.glfl into "+strTablewfy+" from tb"+zt+date+"_zcxm a left outer join "+strTable2+"  b on a.tjfl=b.tjfl";

			ExecuteSQL(s);
			return strTablewfy;
		}

		//处理收入定义表
		public static void ChangeSRDZB()
		{
			string s;
			string sconn=GetHISConnstr();
			if(sconn=="")
			{
				MessageBox.Show("没有定义his中间库连接方式");
				return;
			}

			// Defaults to the HIS code column; the case expression below switches to
			// ProviceItemCode where it is filled, if the zt setting matches the literal checked.
			string strcode=" code  ";

			s=GetSingValue(" select sj from tbyyjbxx_zt where zt='"+m_strZT+"' and mc='收入项目转换'");
			if(s=="国家编码") strcode=" case when ProviceItemCode is null or ProviceItemCode='' then code else ProviceItemCode end code";


			// Unlike the cost allocation method, these names use the whole m_strDate rather than
			// its first six characters.
			string strTable = "tb"+ m_strZT+ m_strDate+ "_srxmbmdz";
			string strTable1 = "tb"+ m_strZT+ m_strDate+ "_srxmdldz";

			
			string strTable2=GetTempTableName();

			// Collects HIS income items with at least one of srxm_mz or srxm_zy mapped through the
			// flag and sub_flag to hissrxm join.
			s=" select "+strcode+" ,a.flag,sub_flag,ProviceItemCode,srxm_mz,srxm_zy into "+strTable2+" from "+ sconn +"his_srxm a left outer join "+strTable1+" b on a.flag=b.flag and a.sub_flag=b.hissrxm where (srxm_mz is not null and srxm_mz <>'') or (srxm_zy is not null and srxm_zy <>'') ";
			ExecuteSQL(s);

			// Mappings are keyed as code plus "_" plus flag, e.g. code "X1" with flag "0" gives
			// "X1_0"; existing rows with such keys are deleted first so the inserts below replace
			// them.
			s=" delete from " +strTable+ " where srxm_his in ( select code+'_'+flag from " +strTable2+ " where srxm_mz is not null and srxm_mz <>'') and srxm_lx='门诊'";
			ExecuteSQL(s);

			s=" delete from " +strTable+ " where srxm_his in ( select code+'_'+flag from " +strTable2+ " where srxm_zy is not null and srxm_zy <>'') and srxm_lx='住院'";
			ExecuteSQL(s);

			// One row is inserted per mapped side, each tagged with its own srxm_lx literal, so an
			// item mapped on both sides yields two rows.
			s=" insert into " +strTable+ " select code+'_'+flag,srxm_mz,'门诊' from " +strTable2+ " where srxm_mz is not null and srxm_mz <>''";
			ExecuteSQL(s);

			s=" insert into " +strTable+ " select code+'_'+flag,srxm_zy,'住院' from " +strTable2+ " where srxm_zy is not null and srxm_zy <>''";
			ExecuteSQL(s);
		}
        //获得目录
        public static string GetExePath()
        {		
            String appDirPath = System.AppDomain.CurrentDomain.BaseDirectory ;
            // Adds a trailing backslash only when missing, so callers can append a file name
            // directly.
            if(	  appDirPath.Substring( appDirPath.Length -1 ) !=	"\\" )
                appDirPath +=	 "\\" ; 
            return appDirPath;
        }

        //执行程序集二次开发	

        public static void ClsDo(string fn,string namespc,string fun,object[] param)
        {
            try
            {
                // Loads the assembly at path fn and searches only types whose namespace equals
                // namespc exactly.
                Assembly myasm = System.Reflection.Assembly.LoadFrom(fn);
                Type[] t = myasm.GetTypes();

                foreach(Type ty in t)
                {
                    if(ty.Namespace == namespc)
                    {

                        // The first such type that exposes a public method named fun is created
                        // with its parameterless constructor and called with param, and the method
                        // returns.
                        MethodInfo mt= ty.GetMethod(fun);
                        if(mt!=null)
                        {
                            object o =	Activator.CreateInstance(ty);
                            mt.Invoke( o , param);
                            return;
                        }
                        else
                        {
                            // A message box appears for every type in the namespace that lacks the
                            // method, so several types can produce several messages.
                            MessageBox.Show(" 装载出错 !");
                        }
                    }
                }

            }
            catch(NullReferenceException e)
            {
                MessageBox.Show(e.Message);	
            }

        }
        //执行程序集二次开发
        public static ArrayList ClsGetMenuAndEx(string fn,string namespc)
        {
            try
            {
                Assembly myasm = System.Reflection.Assembly.LoadFrom(fn);
                if(myasm == null ) return new ArrayList()	;
                Type[] t = myasm.GetTypes();

                foreach(Type ty in t)
                {
                    if(ty.Namespace == namespc)
                    {
                        // Same search as ClsDo but always calls a parameterless ClsGetMenuAndEx
                        // and casts its result to ArrayList.
                        MethodInfo mt= ty.GetMethod("ClsGetMenuAndEx");
                        if(mt!=null)
                        {
                            object o =	Activator.CreateInstance(ty);
                            return (ArrayList)mt.Invoke( o , null);

                        }
                        else
                        {
                            MessageBox.Show(" 装载出错 !");
                        }
						
						
                    }


                }

            }
            catch(NullReferenceException e)
            {
                MessageBox.Show(e.Message);	
            }
            // An empty list is returned when no type in the namespace has the method or a
            // NullReferenceException was caught.
            return new ArrayList()	;
        }

        //获得某个月份的最大日期
		public static string GetMaxDayofMonth(string s)
		{
			string strOut;
			// Reads the year from the first four characters and the month from the next two;
			// Convert throws if they are not digits.
			int y= DateTime.DaysInMonth  ( Convert.ToInt32(s.Substring(0,4)) ,  Convert.ToInt32(s.Substring(4,2)) ) ;
			// Appends the number of days to the first six characters, e.g. a February in a leap
			// year ends in "29".
			strOut=s.Substring(0,6)+y.ToString();
			return strOut;

		}

		//查找展开的子科室
		public static string GetSubZRZX(string s,string tbzrzx)
		{
			// Returns the name of a new one-column table listing the leaf departments under s; the
			// caller uses and owns it.
			string strTable2=GetTempTableName()+"_zrzxsub";
			string ss="create table "+strTable2+ " ( zrzx varchar(100))";
			ExecuteSQL(ss);
			s=s.Trim();
			if(s=="全部")
			{
                // "全部" selects every bm that is nobody's sjbm, i.e. all leaf departments in
                // tbzrzx.
                ss = " insert into " + strTable2 + " select bm from " + tbzrzx + " where bm not in ( select sjbm from " + tbzrzx + ")";
				ExecuteSQL(ss);
			}
			else
			{
				// Text containing a double space is reduced to its code by GetCodeFromText before
				// being used as a key.
				if(s.IndexOf("  ")!=-1) s=GetCodeFromText(s);
				string sSql=s.Replace("'","''");
				ss=" insert into "+strTable2+" values('"+sSql+"')";
				ExecuteSQL(ss);
                ss = " insert into " + strTable2 + " select bm from " + tbzrzx + " where sjbm='" + sSql + "'";
				ExecuteSQL(ss);
				// Each pass adds the next level of descendants not already listed, so up to ten
				// levels below the direct children are reached.
				for(int ii=0;ii<10;ii++)
				{
                    ss = " insert into " + strTable2 + " select bm from " + tbzrzx + " where sjbm in (select zrzx from " + strTable2 + ") and bm not in (select zrzx from " + strTable2 + ")";
					ExecuteSQL(ss);
				}

				// Removes every code that is some department's parent, leaving only leaves; a leaf
				// s itself stays.
				ss=" delete from " +strTable2+ " where zrzx in ( select sjbm from "+tbzrzx+")";
				ExecuteSQL(ss);
			}
            return strTable2;
		}

        #region//获得结点的描述

        public static bool GetExcelCell(string gs, Worksheet wk, ArrayList	sa, FormProgressNew formProgress)
        {
            // Accepts "|" as the range separator, so "A1|B3" becomes "A1:B3" before the range is
            // resolved.
            gs = gs.Replace("|", ":");

            Range rows;
            try
            {
                // An expression the spreadsheet cannot resolve is reported through formProgress
                // when given and yields false with sa left unchanged.
                rows = wk.get_Range(gs, gs);
            }
            catch
            {
                if (formProgress != null) formProgress.ShowText("×××××    错误的表达方式:" + gs);
                return false;
            }

            sa.Clear();
            // Fills sa row by row with one address per cell of the range; sa is cleared first, so
            // on success it holds only this range's cells.
            for (int i = 1; i <= rows.Rows.Count; i++)
            {
                for (int j = 1; j <= rows.Columns.Count; j++)
                {
                    // Builds a reference from column index j and row index i that get_Range
                    // resolves against the range rows.
                    string tempstr = CacuCellfromNum("A", j, 0, i);
                    Range r = (Range)rows.get_Range(tempstr, tempstr);
                    sa.Add(Global.get_Address(r));
                }
            }

            return true;
        }
        public static void Merge(Range r)
        {
            object o = false;
            // Passing false as Across merges the whole range into one cell instead of merging each
            // row separately.
            r.Merge(o);
        }

        public static string get_Address(Range r)
        {
            object rowabs = true;
            object colabs = true;
            object rowrel = false;
            object relto = r;
            // Asks for absolute row and column references in A1 style and then strips the "$"
            // signs, so "$B$3" is returned as "B3".
            string s = r.get_Address(rowabs, colabs, XlReferenceStyle.xlA1, rowrel, relto);
            return s.Replace("$", "");
            
        }

        public static object get_Values(Range r)
        {
            // Returns the default value of the range, which for a multi-cell range is an array
            // rather than a single value.
            return r.get_Value(XlRangeValueType.xlRangeValueDefault);
        }

        public static object get_Text(Range r)
        {
            return r.Text;
        }
        public static void DeleteRows(Range r)
        {
            object o= XlDeleteShiftDirection.xlShiftUp;
            // Deletes whole rows containing the range and moves the rows below up.
            r.EntireRow.Delete(o);

        }
        public static void InsertRows(Range r)
        {
            object o = XlInsertShiftDirection.xlShiftDown;
            // Inserts whole rows at the range and pushes the existing rows down.
            r.EntireRow.Insert(o);

        }

        public static void DeleteCols(Range r)
        {
            object o = XlDeleteShiftDirection.xlShiftToLeft;
            // Deletes whole columns containing the range and moves the columns to the right
            // leftwards.
            r.EntireColumn.Delete(o);

        }

        #endregion
    }
}
