/*
 * Distributes the expense amounts of one report batch down to individual persons. ProcessZC_K
 * fills str_rt_R with one row per person for each project and responsibility center. It then
 * applies fixed ratios from str_t_fpbl and allocation-basis ratios built in str_rt_fpR, and
 * multiplies them into sj. Process_XSJD_R rounds sj and moves each group's rounding remainder onto
 * one person. ProcessZC_R_KS sums person-level source rows into str_rt_K. All of them work through
 * the shared static table-name fields, so those names must be resolved before any of these methods
 * runs.
 */
using System;
using System.Collections;
using System.Data.OleDb;
using System.Management;
using System.Windows.Forms;
using Microsoft.Office.Interop.Owc11;
using DevExpress.XtraEditors;

namespace VELRETRO
{
	/// <summary>
	/// 公用常量类.
	/// </summary>
	public partial class Global
	{
		//分配支出
		private static bool  ProcessZC_K(CBGCL bg,FormProgressNew dPro)
		{
			//财务
			string strtemp="";
			string sql="";
			string sql_rydy=null;
			string sql_temp3=null;


			// Sets the shared m_strFpyjZCLX field before any allocation-basis helper below is
			// called.
			m_strFpyjZCLX="支出";

			// One connection serves every reader in this method, and each return path closes it.
			OleDbConnection cnn=ConnectDB();
			dPro.ShowText("正在处理【科级】支出\n");

			#region 处理科级
			// In "科室" mode a matching batch copies each responsibility center's amount to every
			// person mapped to that center. It then returns true and skips the later regions.
			if(m_strHSType=="科室")
			{
				//只处理个人分配
				if( bg.m_sType=="K" ||bg.m_sBH=="*2")
				{

					//处理科级
					strtemp="正在处理【科级】支出\n";
					strtemp+=bg.m_sBH+"  "+bg.m_sBM+"  时间："+ bg.m_sDate;
					dPro.ShowText(strtemp);
					//建立人员表.
					string tempRYT=GetTempTableName();
					// zrzx is the primary key, so only one person per responsibility center fits.
					// A second person for the same center breaks the key; that insert goes through
					// ExecuteSQL_noerr.
					sql=" create table "+tempRYT+" (rygh varchar(100),zrzx varchar(100),rynm varchar(100) primary key (zrzx)) ";
					ExecuteSQL(sql);
					

					// Links each person's gh to the bm code of their center by matching the center
					// name. Persons whose center has no bm are left out.
					sql_temp3=" select gh as rygh,bm as zrzx, a.nbbm as rynm from "+str_t_rydy+" a left outer join "+str_t_zrzx+" b on a.zrzx = b.mc where bm is not null ";
					OleDbDataReader drRY=null;
					GetReaders(sql_temp3,ref cnn,ref drRY);
					try{
						while(drRY.Read())
						{
							string ry_gh=GetRecorderString(drRY,0);
							string ry_zrzx=GetRecorderString(drRY,1);
							string ry_nm=GetRecorderString(drRY,2);
							// Rows with an empty gh are not inserted.
							if(ry_gh!="")
							{
								sql=" insert into "+tempRYT+" values('"+ry_gh+"','"+ry_zrzx+"','"+ry_nm+"')";
								ExecuteSQL_noerr(sql);
							}
						}
					}
					catch(OleDbException err)
					{
						ShowSqlError(err);
					}
					finally
					{
						drRY.Close();
					}

					sql_temp3=" select * from "+tempRYT;
					sql_rydy=" select xmbm,xmnm,zrzx,zrzxnm ,datetime,bgly,sum(sj) sj from "+str_t_hssj_K+
						" where type ='"+str_zc_lx+"' and bgly ='"+bg.m_sBH+"' and sfcl=0 and substring(DateTime,1,6) ='"+bg.m_sDate+"' group by xmbm,xmnm,zrzx,zrzxnm ,datetime,bgly";
						

					//成本数据
					sql=" select d.xmbm as xmbm, d.xmnm as xmnm, d.zrzx as zrzxbm,d.zrzxnm as zrzxnm,c.rygh as rygh,c.rynm as rynm,datetime,bgly,sj as yssj, cast(1 as float) as gdbl,cast(1 as float) fpyjbl,sj  from ("+
						sql_temp3+") as c left outer join ("+
						sql_rydy+") as d on c.zrzx=d.zrzx ";

					// The left join also yields persons whose center has no expense; the zrzxbm
					// filter drops them. Because gdbl and fpyjbl are cast to 1, sj here equals
					// yssj.
					sql=" insert into "+str_rt_R+" (xmbm,  xmnm,  zrzx, zrzxnm, rygh, rynm,datetime,bgly, yssj,gdbl,fpyjbl,sj ) select * from (" +
						sql+") as e where e.zrzxbm is not null";
					
					ExecuteSQL(sql);

					ExecuteSQL_noerr(" drop table "+tempRYT);
					cnn.Close();
					return true;


				}
			}
				//检查
			else
			{
				// Outside "科室" mode a matching batch first gets person rows with yssj only. Any
				// center whose amount exceeds 1e-5 but has no person in str_rt_R is listed, and
				// false is returned.
				if( bg.m_sType=="K" ||bg.m_sBH=="*2")
				{

					//处理科级
					strtemp="正在处理【科级】支出\n";
					strtemp+=bg.m_sBH+"  "+bg.m_sBM+"  时间："+ bg.m_sDate;
					dPro.ShowText(strtemp);


					sql_temp3=" select gh as rygh,bm as zrzx, a.nbbm as rynm from "+str_t_rydy+" a left outer join "+str_t_zrzx+" b on a.zrzx = b.mc where bm is not null ";
					sql_rydy=" select xmbm,xmnm,zrzx,zrzxnm ,datetime,bgly,sum(sj) sj from "+str_t_hssj_K+
						" where type ='"+str_zc_lx+"' and bgly ='"+bg.m_sBH+"' and sfcl=0 and substring(DateTime,1,6) ='"+bg.m_sDate+"' group by xmbm,xmnm,zrzx,zrzxnm ,datetime,bgly";
						

					//成本数据
					sql=" select d.xmbm as xmbm, d.xmnm as xmnm, d.zrzx as zrzxbm,d.zrzxnm as zrzxnm,c.rygh as rygh,c.rynm as rynm,datetime,bgly,sj as yssj  from ("+
						sql_temp3+") as c left outer join ("+
						sql_rydy+") as d on c.zrzx=d.zrzx ";

					sql=" insert into "+str_rt_R+" (xmbm,  xmnm,  zrzx, zrzxnm, rygh, rynm,datetime,bgly, yssj ) select * from (" +
						sql+") as e where e.zrzxbm is not null";
					
					ExecuteSQL(sql);


				
					System.Collections.ArrayList clistzrzx=new System.Collections.ArrayList();

					sql=" select distinct zrzx from "+str_t_hssj_K+" where zrzx not in (select zrzx from  "+str_rt_R+
						") and abs(sj)>1e-5 and type ='"+str_zc_lx+"' and bgly ='"+bg.m_sBH+"' and sfcl=0 and substring(DateTime,1,6) ='"+bg.m_sDate+"'";
						
					//检查，提示


					FillArrayList1(clistzrzx,sql);
					if(clistzrzx.Count>0)
					{
						dPro.ShowText("下列责任中心没有参与分配人员");
						
						
						for(int i=0;i<clistzrzx.Count;i++)
							dPro.ShowText(clistzrzx[i].ToString());
					
						cnn.Close();
						return false;
					}
				
				
				}

			}
			#endregion

			#region 科目数据处理
			// This region runs after the check above passes. It also runs in either mode for
			// batches that are neither "K" nor "*2". It adds person rows for the department data
			// already held in str_rt_K.
			strtemp="正在处理【科级】支出\n";
			strtemp+="从【院级数据】转过来的科室数据";
			dPro.ShowText(strtemp);
			
			sql_temp3=" select gh as rygh,bm as zrzx, a.nbbm as rynm from "+str_t_rydy+" a left outer join "+str_t_zrzx+" b on a.zrzx = b.mc where bm is not null ";
			sql=" select * from "+str_rt_K;
			sql_rydy=" select d.xmbm as xmbm, d.xmnm as xmnm, d.zrzx as zrzxbm,d.zrzxnm as zrzxnm,c.rygh as rygh,c.rynm as rynm,datetime,bgly,sj as yssj  from ("+
				sql_temp3+") as c left outer join ("+
				sql+") as d on c.zrzx=d.zrzx ";

			sql=" insert into "+str_rt_R+" (xmbm,  xmnm,  zrzx, zrzxnm, rygh, rynm,datetime,bgly, yssj ) select * from (" +
				sql_rydy +") as e where e.zrzxbm is not null";
			ExecuteSQL(sql);

			// Resets every row of str_rt_R, including rows inserted by the check branch. fpyjbl
			// therefore stays 0 for any row that gets no allocation basis later.
			sql=" update "+str_rt_R+" set gdbl=1,fpyjbl = 0,sj=0";
			ExecuteSQL(sql);			
			
			#region 处理科级 增加分配比例项
			strtemp="正在处理【科级】支出\n";
			strtemp+="处理固定比例......";
			dPro.ShowText(strtemp);

			sql=" SELECT DISTINCT "+str_rt_R+".XMBM + '  ' + "+str_rt_R+".ZRZX AS Expr1, " +str_rt_R+".XMBM, "+str_rt_R+".ZRZX, "+str_t_fpbl+".BL "+
				" FROM "+str_rt_R+" LEFT OUTER JOIN "+str_t_fpbl+" ON "+str_rt_R+".XMBM = "+str_t_fpbl+".XM_BM AND "+
				str_rt_R+".ZRZX = "+str_t_fpbl+".ZRZX_BM WHERE ("+str_t_fpbl+".BL IS NOT NULL and zc_bh='"+str_zc+"' and ZC_LX='收入' and fpfw ='个人')"	;

			OleDbDataReader dr=null;
			string xmbm,zrzx_bm;
			double bl;
			GetReaders(sql,ref cnn,ref dr);
			try{
				while(dr.Read())
				{

					xmbm=dr.GetString(1);
					zrzx_bm=dr.GetString(2);
					// BL is read as a percentage, so a stored 25 becomes a gdbl of 0.25.
					bl=dr.GetDouble(3)/100.0;

					sql=" update "+str_rt_R+" set gdbl = "+bl+" where xmbm='"+xmbm+"' and zrzx='"+ zrzx_bm+"' ";
					ExecuteSQL(sql);

				}
			}
			catch(OleDbException err)
			{
				ShowSqlError(err);
			}
			finally
			{
				dr.Close();
			}
			#endregion

			#region 个人处理 － 分配依据
			strtemp="正在处理【科级】支出\n";
			strtemp+="处理分配依据......";
			dPro.ShowText(strtemp);

			// The concatenated first column only makes each (xmbm, zrzx, basis) triple distinct;
			// columns 1 to 3 are the ones read.
			sql=" SELECT distinct "+str_rt_R+".XMBM+ "+str_rt_R+".ZRZX+ "+str_t_fpyjbl+".FPYJ_BM, "+str_rt_R+".XMBM, "+
				str_rt_R+".ZRZX, "+str_t_fpyjbl+".FPYJ_BM  FROM "+str_rt_R+" LEFT OUTER JOIN "+str_t_fpyjbl+" ON "+str_rt_R+".XMBM = "+str_t_fpyjbl.ToString()+
				".XM_BM AND "+ str_rt_R+".ZRZX = "+str_t_fpyjbl+".ZRZX_BM  WHERE ("+str_t_fpyjbl+".BL IS NOT NULL and zc_bh='"+str_zc+"' and ZC_LX='"+str_zc_lx+"' and fpfw ='个人')";

			dr=null;
			string fpyj_bm;
			GetReaders(sql,ref cnn,ref dr);
			try{
				while(dr.Read())
				{
					xmbm=dr.GetString(1);
					zrzx_bm=dr.GetString(2);
					fpyj_bm=dr.GetString(3);					

					strtemp=" select sjly from "+str_t_fpyj+" where bm = '"+fpyj_bm+"' and lx ='个人分配依据'";
					strtemp=GetSingValue(strtemp);
					// The basis's sjly chooses the source. "按工作(受益)量分配" copies work-volume rows
					// for that center from str_t_hssj_R. Every other value, passed in strtemp,
					// goes to Get_fpyj_special_R.
					if(strtemp=="按工作(受益)量分配")
					{
						strtemp=" select * from "+str_t_hssj_R+" where type = '支出分配依据' and zrzx='"+zrzx_bm+"' and xmbm='"+fpyj_bm+"'";
						// This string ends with "and ", so it is only the start of the where
						// clause for the total; Copy_fpyj_R receives it as that prefix.
						sql=" select sum(sj) from "+str_t_hssj_R+" where type = '支出分配依据' and xmbm='"+fpyj_bm+"' and ";
						Copy_fpyj_R(strtemp,sql,xmbm);
					}
					else
					{
						Get_fpyj_special_R(strtemp,fpyj_bm,zrzx_bm,xmbm);
					}
					

				}
			}
			catch(OleDbException err)
			{
				ShowSqlError(err);
			}
			finally
			{
				dr.Close();
			}
			#endregion

			#region 科级处理-计算比例
			strtemp="正在处理【科级】支出\n";
			strtemp+="计算分配系数......";
			dPro.ShowText(strtemp);

			CalcuZS(str_rt_fpR,"R");
			// After CalcuZS fills zs, each basis ratio becomes yssj/zs. Rows with a null zs or one
			// of 1e-10 or less keep their old fpyjbl. Example: yssj 30 with zs 120 gives 0.25.
			sql=" update "+str_rt_fpR+" set fpyjbl = yssj / zs where zs is not null and zs > 1e-10 ";
			ExecuteSQL(sql);

			// Stores the coefficients with this batch's number and date.
			sql=" insert into "+str_rt_fpxs_R+" ( xmbm,xmlx,zrzx,rygh,fpyj,fpyjbl,bgly,datetime) select xmbm,'支出',zrzx,rygh,fpyj,fpyjbl ,'"+bg.m_sBH+"','"+bg.m_sDate+"' from "+
				str_rt_fpR;			
			ExecuteSQL(sql);

			//projid+zrzx+rygh =>zs
			string temptable=GetTempTableName()+"_temp";
			ExecuteSQL(" create table "+temptable+" (xmbm varchar(50),zrzx varchar(50),rygh varchar(50),yssj float default 0, fpyj varchar(50),zs float default 0 ,fpbl float default 0)");



			sql=" select distinct xmbm , zrzx, rygh from "+str_rt_R;
			dr=null;
			GetReaders(sql,ref cnn,ref dr);
			string rygh;
			try{
				while(dr.Read())
				{
					xmbm=dr.GetString(0);
					zrzx_bm=dr.GetString(1);
					rygh=dr.GetString(2);

					System.Collections.ArrayList clistfpyj=new System.Collections.ArrayList();
					System.Collections.ArrayList clistfpyjbl=new System.Collections.ArrayList();

					// For each person, the basis ratios are combined with the weights returned in
					// clistfpyjbl: zsc = Σ ratio × weight. Example: ratios 0.5 and 0.25 with
					// weights 0.6 and 0.4 give 0.4.
					Get_fpyj_bl_from_FPYJBL(xmbm,zrzx_bm,"个人",clistfpyj,clistfpyjbl);

					if(clistfpyj.Count>0)
					{
						double zsc=0;
						for(int i=0;i<clistfpyj.Count;i++)
						{
							zsc+=GetSingValueDouble(" Select fpyjbl from "+str_rt_fpR+" where zrzx='"+zrzx_bm+"' and rygh='"+rygh+
								"' and fpyj='"+clistfpyj[i]+"' and xmbm='"+xmbm+"'")*Convert.ToDouble(clistfpyjbl[i]);
						}
						// zsc goes into the yssj column so that CalcuZS can total it like any
						// other amount.
						sql=" insert into "+temptable+" values('"+xmbm+"','"+zrzx_bm+"','"+rygh+"',"+zsc+",' ',0,0)";
						ExecuteSQL(sql);
					}
				}
			}
			catch(OleDbException err)
			{
				ShowSqlError(err);
			}
			finally
			{
				dr.Close();
			}

			CalcuZS(temptable,"R");
			// The added 1e-10 keeps a zero total from dividing by zero. Example: zsc 0.4 with zs
			// 1.6 gives fpbl 0.25.
			sql=" update "+temptable+" set fpbl = yssj/(zs+1e-10) ";
			ExecuteSQL(sql);

			// Only rows with an entry in temptable are updated; all other rows keep fpyjbl 0.
			sql=" update "+str_rt_R+" set fpyjbl=b.fpbl from "+
				str_rt_R+" a , "+temptable+" b where a.xmbm=b.xmbm and a.zrzx=b.zrzx and a.rygh=b.rygh ";
			ExecuteSQL(sql);

			#endregion

			#region 检查，判断没有分配依据的数据
			System.Collections.ArrayList clistx=new System.Collections.ArrayList();
			System.Collections.ArrayList clistzrzx_bm=new System.Collections.ArrayList();

			sql=" select xmbm,zrzx, sum(yssj) as sumyssj,sum( fpyjbl) as sumbl from "+str_rt_R+" group by xmbm,zrzx ";

			// A group with more than 1e-5 to distribute but a ratio total under 1e-10 has no
			// usable personal basis.
			sql=" select xmbm,zrzx from ("+sql+") as b where sumyssj > 1e-5 and sumbl <1e-10 ";
			dr=null;
			GetReaders(sql,ref cnn,ref dr);
			try{
				while(dr.Read())
				{
					xmbm=dr.GetString(0);
					zrzx_bm=dr.GetString(1);
					clistx.Add(xmbm);
					clistzrzx_bm.Add(zrzx_bm);
				}
			}
			catch(OleDbException err)
			{
				ShowSqlError(err);
			}
			finally
			{
				dr.Close();
			}


			// 取得没有分配依据的数据
			sql=" select distinct xmbm,zrzx from "+str_rt_K+" where xmbm+zrzx not in ( select xmbm+zrzx from "+str_rt_R+" )";
			dr=null;
			GetReaders(sql,ref cnn,ref dr);
			try{
				while(dr.Read())
				{
					xmbm=dr.GetString(0);
					zrzx_bm=dr.GetString(1);
					clistx.Add(xmbm);
					clistzrzx_bm.Add(zrzx_bm);
				}
			}
			catch(OleDbException err)
			{
				ShowSqlError(err);
			}
			finally
			{
				dr.Close();
			}

			
			// Any collected group stops the whole batch before sj is calculated.
			if(clistx.Count>0)
			{
				dPro.ShowText("下列项目:没有个人分配依据,数据不能分配:");
				for(int i=0;i<clistx.Count;i++)
					dPro.ShowText("项目: "+clistx[i]+"    责任中心:"+clistzrzx_bm[i]);
			
					cnn.Close();
				return false;

			}
			#endregion

			#region 计算分配数据
			strtemp="正在处理【科室】支出\n";
			strtemp+="计算分配数据......";
			dPro.ShowText(strtemp);
			
			// Example: yssj 1000 × gdbl 0.8 × fpyjbl 0.25 gives sj 200.
			sql=" update "+str_rt_R+" set sj = yssj *gdbl*fpyjbl ";
			ExecuteSQL(sql);
			#endregion



			strtemp="正在处理【科级】支出\n";
			strtemp+="调整数据小数精度......";
			dPro.ShowText(strtemp);

			Process_XSJD_R(str_rt_R);

			cnn.Close();

			#endregion


			return true;
		}

		/// <summary>
		/// 根据小数精度处理值，分配锅底到收入个人最大值上
		/// </summary>
		private static void Process_XSJD_R(string strR)
		{
			// Here each group's total to reach is yssj itself.
			Process_XSJD_R(strR, "yssj");
		}
		/// <summary>
		/// 收入：每组应分的总额是 yssj*gdbl（sj = yssj*gdbl*fpyjbl）
		/// </summary>
		private static void Process_XSJD_R_sr(string strR)
		{
			Process_XSJD_R(strR, "yssj*gdbl");
		}
		/// <summary>
		/// Rounds sj to m_iXSJD decimals and adds each group's remainder to one person. Example
		/// with 2 decimals: 100 split three ways rounds to 33.33 each, or 99.99 in total. The 0.01
		/// remainder is added to the first row by descending sj.
		/// </summary>
		private static void Process_XSJD_R(string strR, string strTotal)
		{
			//处理精度
			string sql=" update "+strR+" set sj = cast(sj as decimal(38,"+m_iXSJD.ToString()+"))";
			ExecuteSQL(sql);
			
			OleDbConnection cnn=ConnectDB();
			System.Collections.ArrayList clistrygh=new System.Collections.ArrayList(1);
			System.Collections.ArrayList clistsql=new System.Collections.ArrayList(1);
			// strTotal is part of the group key, so it must have a single value within each
			// project, center, date and source group.
			sql=" select xmbm,zrzx,datetime,bgly,"+strTotal+",sum(sj) from "+strR+" group by xmbm,zrzx,datetime,bgly,"+strTotal;
			OleDbDataReader dr=null;
			double d_ye,d_sj,d_lzye;
			string xmbm,zrzx,datetime,bgly;
			GetReaders(sql,ref cnn,ref dr);
			try{
				while(dr.Read())
				{
					d_ye=dr.GetDouble(4);
					d_sj=0;
					try{
						// If sum(sj) is null, GetDouble throws and d_sj stays 0, so the whole
						// total counts as remainder.
						d_sj=dr.GetDouble(5);
					}
					catch(Exception){}
				
					d_lzye=d_ye-d_sj;

					// The cut-off is 10^-(m_iXSJD+1); with 2 decimals, any remainder under 0.001
					// is ignored.
					if(Math.Abs(d_lzye)<Math.Pow(10.0 ,(-1*(m_iXSJD+1)) ) || Math.Abs(d_lzye)==0)
					{
                        
					}
					else
					{
						xmbm=dr.GetString(0);
						zrzx=dr.GetString(1);
						datetime=dr.GetString(2);
						bgly=dr.GetString(3);

						clistrygh.Add(" select top 1 rygh from "+strR+" where xmbm='"+xmbm+"' and zrzx='"+zrzx+"' and datetime ='"+datetime+"' and bgly='"+bgly+"' order by sj desc");
						// The update text ends with "rygh='". The person number looked up later is
						// appended, and then the closing quote.
						clistsql.Add(" update "+strR+" set sj = sj+("+d_lzye+") where  xmbm='"+xmbm+"' and datetime ='"+datetime+"' and bgly='"+bgly+"' and zrzx ='"+zrzx+"' and rygh='");

					}
				}
			}
			catch(OleDbException err)
			{
				ShowSqlError(err);
			}
			finally
			{
				dr.Close();
			}
			cnn.Close();


			string s_rygh;

			// The lookups and updates run only after the reader and its connection are closed.
			for(int i=0;i<clistrygh.Count;i++)
			{
				s_rygh=GetSingValue(clistrygh[i].ToString());
				sql=clistsql[i].ToString()+s_rygh+"'";
					
				ExecuteSQL(sql);


			}
		}
		/// <summary>
		/// 处理非完全数据依据情况下的分配问题,一般为个人无分配情况
		/// </summary>

		private static bool ProcessZC_R_KS(CBGCL bg,FormProgressNew dPro)
		{
			//处理个人
			string strtemp="";
			string sql="";
			OleDbConnection cnn=ConnectDB();
		
			// Only batches of type "R" or "*2" are summed; the method returns true on every path.
			if(bg.m_sType=="R" || bg.m_sBH=="*2")
			{
				//处理个人

				strtemp="正在处理【个人】支出\n";
				strtemp+=bg.m_sBH+"  "+bg.m_sBM+"  时间："+ bg.m_sDate;
				dPro.ShowText(strtemp);

				// If the count does not convert to an integer, the progress bar maximum falls back
				// to 0.
				sql=" select cast(count(*) as varchar(100)) from "+str_t_hssj_R+" where type = '"+str_zc_lx+"' and sfcl=0 and bgly='"+bg.m_sBH+"' and substring(DateTime,1,6) ='"+bg.m_sDate+"'";
				string focount=GetSingValue(sql);
				try
				{
					dPro.progressBar.Maximum=Convert.ToInt32(focount);
				}
				catch
				{
					dPro.progressBar.Maximum =0;																	 
				}
			
				dPro.progressBar.Value =0;
				//分配工作量
				
				sql=" select * from "+str_t_hssj_R+" where type = '"+str_zc_lx+"' and sfcl=0 and bgly='"+bg.m_sBH+"' and substring(DateTime,1,6) ='"+bg.m_sDate+"'";
				

				OleDbDataReader dr=null;

				string projid,projnm,zrzxbm,zrzxnm,datetime,rygh;
				double sj;
				GetReaders(sql,ref cnn,ref dr);
				try{
					while(dr.Read())
					{
						// Fields are read by position from select *, so the column order of
						// str_t_hssj_R must not change.
						projid=dr.GetString(0);
						projnm=dr.GetString(1);
						zrzxbm=dr.GetString(3);
						zrzxnm=dr.GetString(4);
						datetime=dr.GetString(5);
						rygh=dr.GetString(6);
						sj=dr.GetDouble(10);
						// The values are positional: yssj and sj both get the amount, and gdbl and
						// fpyjbl are both 1.
						sql=" insert into "+str_rt_K+" values('"+projid+"','"+projnm+
							"','"+zrzxbm+"','"+zrzxnm+"','"+bg.m_sDate+"','"+bg.m_sBH+"',"+sj+",1,1,"+sj+")"   ;
						// When ExecuteSQL returns -1, the row is taken to exist already and the
						// amount is added to it. Example: 50 and then 30 for the same project and
						// center give 80.
						if(ExecuteSQL(sql)==-1)
						{
							
							sql=" update "+str_rt_K+" set yssj = yssj+("+sj+"),sj = sj+("+sj+") where xmbm='"+projid+"' and zrzx='"+zrzxbm+"' and substring(DateTime,1,6) ='"+bg.m_sDate+"' and bgly='"+bg.m_sBH+"'";
							ExecuteSQL(sql);
						}
					}
				}
				catch(OleDbException err)
				{
					ShowSqlError(err);
				}
				finally
				{
					dr.Close();
				}
			
			}


			cnn.Close();
			return true;
		
		}
	}
}
