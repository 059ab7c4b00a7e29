/*
 * Allocates costs over shared SQL work tables in two routines. The department-level
 * indirect-benefit routine builds allocation bases and ratios in a temporary table and joins them
 * with department workload sums. It rescales each item's ratios so they total one, applies them to
 * amounts and adjusts precision. The in-department transfer routine works one report group at a
 * time: it clears the person-level work tables, collects outgoing amounts, and derives per-person
 * ratios from allocation bases. It then writes the results back as transferred-in rows. Both
 * routines open one connection for their readers, close it on each return shown, and return false
 * when some amount cannot be allocated.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using Microsoft.Win32;

namespace VELRETRO
{
	/// <summary>
	/// 实现运营核算的相关函数和方法
	/// </summary>
	public partial class Global
	{
		#region 科级间接效益成本
		/// <summary>
		/// 处理科级间接效益成本
		/// </summary>
		static bool ProcessZC_JJXY_K(FormProgressNew dPro)
		{
			string s="";
			string sTemp = "";
			// m_strFpyjZCLX is shared static state, and the ratio query below filters ZC_LX on it,
			// so it must be set first.
			m_strFpyjZCLX = "理论协同成本";

			OleDbConnection conn = ConnectDB();

			GetFPYJLX("科室分配依据");
			//得到科室科级间接参与人员的分配依据
			Get_fpyj_special_NEW("科室" , str_t_cyry_jjxy);
			s = "正在处理【科级】间接效益成本成本\n";
			s += "处理分配依据......";
			dPro.ShowText(s);
				
			string s_fpyj = GetTempTableName()+"_fpyj ";
			// Stores item, basis and ratio, with BL read as a percent (25 becomes 0.25), for the
			// current scheme, cost type and department scope only.
			sTemp = "SELECT distinct  " + str_rt_K_FZ 
				+ ".XMBM, " + str_t_fpyjbl
				+ ".FPYJ_BM, bl/100 fpyjbl into "+s_fpyj+" FROM " 
				+ str_rt_K_FZ + " LEFT OUTER JOIN " 
				+ str_t_fpyjbl + " ON " + str_rt_K_FZ 
				+ ".XMBM = " + str_t_fpyjbl + ".xm_BM "
				+ "  WHERE (" + str_t_fpyjbl +".BL IS NOT NULL and zc_bh='"+QuoteSqlText(str_zc)+"' and ZC_LX='"+QuoteSqlText(m_strFpyjZCLX)+"' and fpfw ='科室' )" ;
			ExecuteSQL(sTemp);

			//得到科(室)级的工作量
			string s_kgzl = GetTempTableName() +"_gzl ";
			// Sums department workload per basis, responsibility centre and source, which gives
			// each basis a yssj per centre.
			sTemp =" select xmbm fpyj,zrzx,bgly,sum(sj) yssj into "+s_kgzl+" from "
				   + str_t_hssj_K+" where  type = '支出分配依据' group by xmbm,zrzx,bgly ";
			ExecuteSQL(sTemp);
		
			// Workload-type bases take yssj from that sum; zs is left at 0.0 for CalcuZS to fill.
			sTemp = " insert into "+str_rt_fpK_FZ
				+" select  a.xmbm,b.zrzx,a.fpyj_bm fpyj, yssj,0.0 as zs, fpyjbl,bgly from "
				+ s_fpyj+" a , " + s_kgzl + " b where a.fpyj_bm=b.fpyj ";
			ExecuteSQL(sTemp);

			sTemp = "select * from "+s_fpyj;
			OleDbDataReader reader = null;
			GetReaders(sTemp , ref conn , ref reader);
			try
			{
				while(reader.Read())
				{
					string sxm = reader.GetString(0);
					string sfpyj = reader.GetString(1);
					double db = GetRecorderDouble(reader , 2 );
					// A basis code missing from m_htFPYJ_lx yields null, and ToString then throws
					// a NullReferenceException, which the OleDbException handler does not catch.
					string slx = m_htFPYJ_lx[sfpyj].ToString() ;
					if(slx != "按工作(受益)量分配")
					{
						// Other bases take quantities from str_rt_fpK_gzl instead; a row with an
						// empty xmbm applies to every item, and bgly is set to '##'.
						sTemp = " insert into "+str_rt_fpK_FZ+" select '"+QuoteSqlText(sxm)+"',zrzx,'"
							+ QuoteSqlText(sfpyj)+"',sl yssj,0.0 zs,"+db.ToString()+",'##' from "
							+str_rt_fpK_gzl+" where fpyj='"+QuoteSqlText(sfpyj)+"' and (xmbm='' or xmbm='"+QuoteSqlText(sxm)+"')";
						ExecuteSQL(sTemp);
					}	
				}

			}
			catch (OleDbException e )
			{	
				ShowSqlError(e);
			}
			finally
			{
				reader.Close();
			}

			// The table name held in s_fpyj is freed here because it is created again under the
			// same name further down.
			sTemp = " drop table "+s_fpyj;
			ExecuteSQL(sTemp);

			sTemp = " drop table "+s_kgzl;
			ExecuteSQL(sTemp);

			//删掉不是科(室)级间接效益中心的
			sTemp = " delete from "+str_rt_fpK_FZ+ " where xmbm+zrzx not in ( select xm+zrzx from tb"+m_strZT+m_strDate+"_cyks where lx='间接效益')";
			ExecuteSQL(sTemp);

			s = "正在处理【科级】间接效益成本\n";
			s += "计算分配系数......";
			dPro.ShowText(s);

			// zs must be filled before the next update, which leaves fpyjbl unchanged where zs is
			// null or not above 1e-10.
			CalcuZS(str_rt_fpK_FZ,"K");

			//求每个功能的分配比例
			sTemp = " update "+ str_rt_fpK_FZ+" set fpyjbl = yssj / zs*fpyjbl where zs is not null and zs > 1e-10 ";
			ExecuteSQL(sTemp);

			sTemp = " select xmbm,zrzx,sum(fpyjbl) fpyjbl into "+s_fpyj+" from "+str_rt_fpK_FZ+" group by xmbm,zrzx ";
			ExecuteSQL(sTemp);

			dPro.ShowText("检查是否有分配系数之和不为1的情况");
			// Finds items whose ratio total differs from 1 by more than 0.01 and is above 0.001;
			// the cast returns it as text, which is spliced into the division below.
			sTemp ="select xmbm,cast( fpyjbl as varchar(50)) from ( select xmbm, sum(fpyjbl) fpyjbl from "+s_fpyj 
				+ "  group by xmbm ) as a where abs(fpyjbl-1)>0.01 and fpyjbl>0.001 order by xmbm ";
			ArrayList arr1 = new ArrayList();
			GetMultiValue_Array(sTemp , arr1 );
			if(arr1.Count>0)
			{
				dPro.ShowText("*****下列半效益中心成本的分配系数之和不为1，将被强制按比例处理");
				foreach(ArrayList a in arr1)
				{
					string sxm =  o2s(a[0]);
					string sl =  o2s(a[1]);
					s = sxm + "  :  " + sl;
					dPro.ShowText("         "+s);
					// Rescales so the shares total one: with a total of 0.8, a centre holding 0.2
					// becomes 0.25.
					sTemp = "update "+s_fpyj+ " set fpyjbl=fpyjbl / "+ sl + " where xmbm='"+ QuoteSqlText(sxm) +"'";
					ExecuteSQL(sTemp );
				}
			}

			// Centres with no matching ratio stay null here and are set to zero by the next
			// update.
			sTemp =" update "+ str_rt_K_FZ + " set fpyjbl= b.fpyjbl from "
				+str_rt_K_FZ+" a, "+s_fpyj+ " b where a.zrzx=b.zrzx and a.xmbm=b.xmbm ";
			ExecuteSQL(sTemp );
		
			sTemp =sTemp = " update "+str_rt_K_FZ+" set fpyjbl =0 where fpyjbl is null ";
			ExecuteSQL(sTemp );


			//检测是否有分配系数之和不为1的情况
			ArrayList arrX = new ArrayList();
			sTemp = " select xmbm, sum(yssj) as sumyssj,sum( fpyjbl) as sumbl from "+str_rt_K_FZ+" group by xmbm ";
			// An item with an amount above 1e-5 whose ratios total almost zero cannot be
			// allocated, so it is reported and the method returns false.
			sTemp = " select xmbm from ("+sTemp+") as b where sumyssj > 1e-5 and sumbl <1e-10 ";
			reader = null;
			GetReaders(sTemp , ref conn , ref reader);
			try
			{
				while(reader.Read())
				{
					string sxm = reader.GetString(0);
					arrX.Add(sxm);
				}
			}
			catch (OleDbException e )
			{	
				ShowSqlError(e);
			}
			finally
			{
				reader.Close();
			}
			if(arrX.Count > 0)
			{
				dPro.ShowText("下列项目:没有责任中心分配依据,数据不能分配:\n");
				for(int i=0;i<arrX.Count;i++)
					dPro.ShowText(arrX[i].ToString());
				conn.Close();
				return false;
			}



			s = "正在处理【科级】间接效益成本\n";
			s += "计算分配数据......";
			dPro.ShowText(s);
			// Zero-ratio rows are removed before amounts are computed.
			sTemp = " delete from "+str_rt_K_FZ+" where fpyjbl=0.0 ";
			ExecuteSQL(sTemp );

			
			// For example, yssj 1000 with ratio 0.25 gives sj 250.
			sTemp = " update "+str_rt_K_FZ+" set sj = yssj *1*fpyjbl ";
			ExecuteSQL(sTemp );
			
			s = "正在处理【科级】间接效益成本\n";
			s += "调整数据小数精度......";
			dPro.ShowText(s);

			Process_XSJD_K( str_rt_K_FZ );

			conn.Close();

			return true;
		}
		#endregion 科级间接效益成本

		#region 科内转移部分

		/// <summary>
		/// 处理科内转移
		/// </summary>
		static bool ProcessZC_KNZY(ArrayList aBG , FormProgressNew dPro)
		{   //建立科内转入费用的虚拟费用矩阵
			// The outgoing pass must succeed before the second pass runs, and the first failure
			// ends the call with false.
			if(!ProcessZC_KNZY_ZC(aBG, dPro))
				return false;

			if(!ProcessZC_KNZY_FZ(aBG ,dPro))
				return false;
			return true;
		}
		static bool ProcessZC_KNZY_ZC(ArrayList aBG, FormProgressNew dPro)
		{
			bool bRe=true;
			string sCmd="";
			string s="";
			m_strFpyjZCLX = "科内";

			OleDbConnection conn = ConnectDB();

			foreach(CBGCL G in aBG)
			{
				// Both work tables are shared by every group, so they are emptied at the start of
				// each pass to keep rows from an earlier group out.
				sCmd = " delete from "+ str_rt_R ;
				ExecuteSQL(sCmd );
	
				sCmd = " delete from " + str_rt_fpR;
				ExecuteSQL(sCmd );

				// Matches rows whose DateTime starts with the group's six-character date and whose
				// source is the group's number.
				string sWhere = " substring(DateTime,1,6) ='"+QuoteSqlText(G.m_sDate)+"' and bgly = '" + QuoteSqlText(G.m_sBH) + "'";
				// For people marked knzy=2, the outgoing amount is sj minus fzcb_zc_sj plus
				// fzcb_zr_sj.
				sCmd = " update "+str_rt_zc_R +" set knzc_sj = sj-fzcb_zc_sj+fzcb_zr_sj" 
					 + " where xmbm+'  '+zrzx+'  ' +rygh in (select xm_bm+'  '+zrzx_bm+'  '+ry_gh "
					 + " from "+str_t_cyry_zc+" where knzy =2)  and xmlx='支出' and "+sWhere;
				ExecuteSQL(sCmd);

				sCmd = " select xmbm,zrzx,datetime , bgly,sum ( knzc_sj) as kssj from "+ str_rt_zc_R + " where xmlx='支出' and " + sWhere
					+ " group by xmbm,zrzx,datetime , bgly";


				//处理转出人员
				string s_zcry = " select xm_bm,b.nbbm as xmnm, zrzx_bm,c.nbbm as zrzxnm, ry_gh,rynm from " 
								+" (select xm_bm,zrzx_bm,ry_gh,rynm from "+str_t_cyry_zc+" where knzy =1 ) as a "
					            +" left outer join "+str_t_zc_xm+ " b on a.xm_bm = b.dm "
								+" left outer join "+str_t_zrzx + " c on a.zrzx_bm = c.bm ";
				// Each knzy=1 person receives the outgoing sum of their item and centre; rows
				// whose sum is within 1e-10 of zero are dropped.
				sCmd = " select xm_bm,xmnm,zrzx_bm,zrzxnm,ry_gh,rynm,datetime , bgly, kssj from (" +s_zcry
						+") as a left outer join (" +sCmd +") as b on  a.xm_bm=b.xmbm and a.zrzx_bm=b.zrzx where abs(kssj ) >1e-10 ";

				sCmd = " insert into "+ str_rt_R + " (xmbm,xmnm,zrzx,zrzxnm,rygh,rynm,datetime,bgly,yssj) "+sCmd;
				ExecuteSQL(sCmd );

				//检查[科内转移的分配依据和参与人员\或者支出项目的个人分配依据是否全部输入]
				sCmd = " select xmbm,zrzx,datetime , bgly,sum ( knzc_sj) as kssj from "+ str_rt_zc_R + " where xmlx='支出' and " + sWhere
					+ " group by xmbm,zrzx,datetime , bgly";
				// A centre with a non-trivial outgoing amount but no person row in str_rt_R means
				// its bases or people are not entered.
				sCmd = " select zrzx from ( "+sCmd+ " ) as a where zrzx not in (select distinct zrzx from "+str_rt_R+" ) and abs(a.kssj)>0.0001";

				ArrayList arr1 = new ArrayList();
				FillArrayList1( arr1, sCmd);
				if(arr1.Count >0)
				{
					dPro.ShowText("下列责任中心没有科间转移分配依据或参与转入人员");
					for(int i=0;i<arr1.Count;i++)
						dPro.ShowText(arr1[i].ToString());
					conn.Close();
					return false;
				}
	
				s =  "正在处理【科内转移】支出\n";
				s += "处理分配依据......";
				dPro.ShowText(s);

				// m_bKNZY is true only while the basis loop below runs.
				m_bKNZY = true;
				sCmd = "SELECT distinct "+ str_rt_R + ".XMBM+ " + str_rt_R + ".ZRZX+ " 
					+ str_t_knzy+ ".FPYJ_BM, " + str_rt_R + ".XMBM," +  str_rt_R +".ZRZX, " 
					+  str_t_knzy + ".FPYJ_BM  FROM " + str_rt_R 
					+ " LEFT OUTER JOIN " + str_t_knzy + " ON "+ str_rt_R 
					+ ".ZRZX = "+str_t_knzy +".ZRZX_BM  WHERE (" 
					+ str_t_knzy + ".BL IS NOT NULL and zc_bh='"+QuoteSqlText(str_zc)+"' and ZC_LX='支出' and xm_lx ='支出项目')";
	
				OleDbDataReader reader1 = null;
				GetReaders(sCmd , ref conn , ref reader1);
				try
				{
					while(reader1.Read())
					{
						// Column 0 is the concatenated key and is skipped; the value read into
						// rygh is the FPYJ_BM column.
						string xm =  reader1.GetString(1);
						string zrzx =  reader1.GetString(2);
						string rygh = reader1.GetString(3);

						sCmd =" select sjly from "+ str_t_fpyj +" where bm = '"+QuoteSqlText(rygh)+"' and lx ='个人分配依据'";
						string sTemp = GetSingValue(sCmd );
						if(sTemp == "按工作(受益)量分配")
						{
							sCmd = " select * from "+ str_t_hssj_R+ " where type = '支出分配依据' and zrzx='"+QuoteSqlText(zrzx)+"' and xmbm='"+QuoteSqlText(rygh)+"'";
							// s is left ending in "and " for Copy_fpyj_R to complete.
							s = " select sum(sj) from "+ str_t_hssj_R+ " where type = '支出分配依据' and xmbm='"+QuoteSqlText(rygh)+"' and ";
							Copy_fpyj_R(sCmd, s ,xm);//原科室分科室的
						}
						else
						{
							Get_fpyj_special_R(sTemp,rygh,zrzx,xm);
						}
					}
				}
				catch (OleDbException e )
				{	
					ShowSqlError(e);
				}
				finally
				{
					reader1.Close();
				}

				m_bKNZY = false;

				s = "正在处理【科内转移】支出\n";
				s += "计算分配系数......";
				dPro.ShowText(s);

				//求每个功能的分配比例
				CalcuZS(str_rt_fpR , "R");
				// Unlike the department routine, the basis ratio is not applied here; it is
				// combined per person further down.
				sCmd = " update "+ str_rt_fpR+" set fpyjbl = yssj / zs where zs is not null and zs > 1e-10 ";
				ExecuteSQL(sCmd );

				// The ratios are recorded for this group under the '科内转入' type.
				sCmd = " insert into "+str_rt_fpxs_R +" ( xmbm,xmlx,zrzx,rygh,fpyj,fpyjbl,bgly,datetime) " 
					 +" select xmbm,'科内转入',zrzx,rygh,fpyj,fpyjbl ,'"+QuoteSqlText(G.m_sBH)+"','"+QuoteSqlText(G.m_sDate)+"' from "+str_rt_fpR;
				ExecuteSQL(sCmd);


				sCmd = " select distinct xmbm , zrzx, rygh from "+ str_rt_R;
				reader1 = null;
				GetReaders(sCmd , ref conn , ref reader1);
				try
				{
					while(reader1.Read())
					{
						string xm =  reader1.GetString(0);
						string zrzx =  reader1.GetString(1);
						string rygh = reader1.GetString(2);
		
						ArrayList arrFPYJ = new ArrayList();
						ArrayList arrBL = new ArrayList();
						// Combines the bases: the sum of each basis share times its ratio. Shares
						// 0.4 and 0.5 with ratios 0.6 and 0.4 give 0.24 + 0.2 = 0.44. A person
						// with no bases is skipped.
						Get_fpyj_bl_from_KNZY(xm ,zrzx,"支出项目",arrFPYJ,arrBL);
						if(arrFPYJ.Count <= 0)
							continue;
						double dbBl = 0.0;
						for(int i=0;i<arrFPYJ.Count;i++)
						{
							dbBl += GetSingValueDouble(" Select fpyjbl from "+ str_rt_fpR+ " where zrzx='"+QuoteSqlText(zrzx)+"' and rygh='"+QuoteSqlText(rygh)
								+"' and fpyj='"+QuoteSqlText(arrFPYJ[i])+"' and xmbm='"+QuoteSqlText(xm)+"'") * Convert.ToDouble(arrBL[i]);
						}
						sCmd = " update "+str_rt_R+ " set fpyjbl=("+dbBl+") where xmbm ='"+QuoteSqlText(xm)+"' and zrzx='"+QuoteSqlText(zrzx)+"' and rygh ='"+QuoteSqlText(rygh)+"' ";
						ExecuteSQL(sCmd );
					}
				}
				catch (OleDbException e )
				{	
					ShowSqlError(e);
				}
				finally
				{
					reader1.Close();
				}


				//检测是否有分配系数之和不为1的情况
				ArrayList arr = new ArrayList();
				ArrayList arrZRZX = new ArrayList();
				// This check works per item and centre, so the failure message names both.
				sCmd = " select xmbm,zrzx, sum(yssj) as sumyssj,sum( fpyjbl) as sumbl from "+str_rt_R+" group by xmbm,zrzx ";
				sCmd = " select xmbm,zrzx from ("+sCmd+") as b where sumyssj > 1e-5 and sumbl <1e-10 ";
				reader1 = null;
				GetReaders(sCmd , ref conn , ref reader1);
				try
				{
					while(reader1.Read())
					{
						string xm =  reader1.GetString(0);
						string zrzx =  reader1.GetString(1);
						arr.Add(xm);
						arrZRZX.Add(zrzx);
					}
				}
				catch (OleDbException e )
				{
					ShowSqlError(e);
				}
				finally
				{
					reader1.Close();
				}
				if(arr.Count > 0)
				{
					dPro.ShowText("下列项目:没有个人分配依据,数据不能分配:");
					for(int i=0;i<arr.Count;i++)
						dPro.ShowText("项目: "+arr[i]+"    责任中心:" + arrZRZX[i]);
					conn.Close();
					return false;
				}


				s = "正在处理【科内转移】支出\n";
				s += "计算分配数据......";
				dPro.ShowText(s);
				// Each person's amount is the outgoing sum times their combined ratio.
				sCmd = " update "+str_rt_R+" set sj = yssj *fpyjbl ";
				ExecuteSQL(sCmd );
		

				s = "正在处理【个人】支出\n";
				s += "调整数据小数精度......";
				dPro.ShowText(s);

				Process_XSJD_R( str_rt_R );

				// The group's earlier transferred-in rows are deleted first, so running the group
				// again does not duplicate them.
				sCmd = " delete from "+str_rt_zc_R +" where xmlx='科内转入' and "+sWhere;
				ExecuteSQL(sCmd );

				sCmd = " insert into "+str_rt_zc_R+" ( xmbm,xmnm,xmlx,zrzx,zrzxnm,rygh,rynm,datetime,bgly,knzr_fpyjbl, knzr_sj,CL_knzy ) " 
					+" select xmbm,xmnm,'科内转入',zrzx,zrzxnm,rygh,rynm,datetime,bgly,fpyjbl, sj,1 from "+str_rt_R;
				ExecuteSQL(sCmd );
				// The group's original 支出 rows are flagged along with the new ones.
				sCmd = " update "+str_rt_zc_R+" set cl_knzy = 1 where substring(DateTime,1,6) ='"+QuoteSqlText(G.m_sDate)
					+"' and  bgly = '"+QuoteSqlText(G.m_sBH)+"' and (xmlx='科内转入' or xmlx = '支出')";
				ExecuteSQL(sCmd );
			}

			conn.Close();
			return bRe;
		}
		#endregion 科内转移部分

		/// <summary>
		/// 将文本值转换为SQL字符串常量的内容（单引号加倍）
		/// </summary>
		private static string QuoteSqlText(object v)
		{
			// Null becomes an empty string and each single quote is doubled, so a'b becomes a''b.
			return v == null ? "" : v.ToString().Replace("'", "''");
		}
	}
}
