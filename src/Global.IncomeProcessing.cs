/*
 * Carries out the in-department transfer of auxiliary expenses and the income processing.
 * ProcessZC_KNZY_FZ works through each batch on its own. It rebuilds the intermediate tables,
 * allocates auxiliary costs to the participating persons through str_t_knzy bases, rounds the
 * result, and writes "科内辅助" rows into str_rt_zc_R. ProcessSR_DEL resets processed flags and
 * removes earlier income results. ProcessSR_KS and ProcessSR set str_zc and str_zc_lx, resolve
 * table names, create the random tables, run the stages in a fixed order, mark the source rows
 * sfcl=1 and drop the random tables. Both entry points run a registration check first and return
 * silently if it fails.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace VELRETRO
{
	public partial class Global
	{
		static private bool ProcessZC_KNZY_FZ(ArrayList aBG, FormProgressNew dPro)
		{
			// bReturn is only ever true; the early returns are the ones that give false.
			bool bReturn = true;
			string strSQL = "";
			string strPrompt = "";
			m_strFpyjZCLX = "科内辅助";

			OleDbConnection myConn = ConnectDB();

			foreach(CBGCL cbgcl in aBG)
			{
				//清空中间表
				strSQL = " delete from " + str_rt_R;
				ExecuteSQL(strSQL);
				strSQL = " delete from " + str_rt_fpR;
				ExecuteSQL(strSQL);

				string strWhere_zc = " substring(DateTime,1,6) ='" + cbgcl.m_sDate + "' and bgly = '" + cbgcl.m_sBH + "'" ;

				// For persons listed in str_t_cyry_fz with knzy 2, knzc_sj becomes sj − fzcb_zc_sj
				// + fzcb_zr_sj. Example: 100 − 20 + 5 = 85. The keys are matched as strings joined
				// with two spaces.
				strSQL = " update " + str_rt_zc_R + " set knzc_sj = sj-fzcb_zc_sj+fzcb_zr_sj"
					+" where xmbm+'  '+zrzx+'  ' +rygh in (select fzks_bm+'  '+zrzx_bm+'  '+ry_gh  from "
					+ str_t_cyry_fz +" where knzy =2)  and xmlx='辅助' and " + strWhere_zc;
				ExecuteSQL(strSQL);

				//all cyry
				string strSqlAll = " select xmbm,zrzx,datetime , bgly,sum ( knzc_sj) as kssj from "  + str_rt_zc_R 
					+ " where xmlx='辅助' group by xmbm,zrzx,datetime , bgly" ;
				//cyry
				string strSQL1 = " select fzks_bm,zrzx_bm,ry_gh,rynm from " + str_t_cyry_fz  + " where knzy =1 ";
				// Adds project and center names from str_t_zrzx to the participants with knzy 1.
				strSQL1 = " select fzks_bm,b.nbbm as xmnm, zrzx_bm,c.nbbm as zrzxnm, ry_gh,rynm from ("+ strSQL1
					+ ") as a  left outer join " + str_t_zrzx + " b on a.fzks_bm = b.bm left outer join " + str_t_zrzx + " c on a.zrzx_bm = c.bm " ;


				// Each participant receives the center's whole total as yssj; splitting it among
				// them is left to the ratios. Totals with an absolute value of 1e-10 or less are
				// dropped.
				strSQL = " select fzks_bm,xmnm,zrzx_bm,zrzxnm,ry_gh,rynm,datetime , bgly, kssj from (" 
					+ strSQL1 + ") as a left outer join ("
					+ strSqlAll + ") as b on  a.fzks_bm=b.xmbm and a.zrzx_bm=b.zrzx where abs(kssj ) >1e-10 " ;
				
				strSQL = " insert into " + str_rt_R + " (xmbm,xmnm,zrzx,zrzxnm,rygh,rynm,datetime,bgly,yssj) " 
					+ strSQL;
				ExecuteSQL(strSQL);

				strSQL = " select xmbm,zrzx,datetime , bgly,sum ( knzc_sj) as kssj from "  + str_rt_zc_R 
					+ " where xmlx='辅助' group by xmbm,zrzx,datetime , bgly" ;

				// A center with more than 0.0001 to transfer but no participant row is listed, and
				// the method returns false.
				strSQL = "select distinct zrzx from ( " + strSQL 
					+ ") as a where zrzx not in (select distinct zrzx from " + str_rt_R 
					+ " ) and abs(a.kssj)>0.0001";

				ArrayList aTemp = new ArrayList();
				FillArrayList1(aTemp, strSQL);
				if(aTemp.Count > 0 )
				{
					dPro.ShowText("下列责任中心没有科间转移分配依据或参与转入人员");
					for(int i=0; i<aTemp.Count; i++)
						dPro.ShowText(aTemp[i].ToString());

					return false;
				}

				#region 构造数据

				strPrompt = "正在处理【科内转移】支出\n";
				strPrompt +="处理分配依据......";
				dPro.ShowText(strPrompt);
				
				// m_bKNZY is true only while the basis rows are being built, and it is reset right
				// after the loop.
				m_bKNZY = true;

				// Bases are joined on the center alone, not the project, and filtered to "支出" and
				// "辅助成本" for the current str_zc.
				strSQL ="SELECT distinct " + str_rt_R +".XMBM+ " + str_rt_R 
					+ ".ZRZX+ " + str_t_knzy + ".FPYJ_BM, "+ str_rt_R 
					+ ".XMBM, " + str_rt_R + ".ZRZX, " + str_t_knzy + ".FPYJ_BM  FROM " + str_rt_R 
					+ " LEFT OUTER JOIN " + str_t_knzy + " ON  " + str_rt_R + ".ZRZX = " + str_t_knzy
					+ ".ZRZX_BM  WHERE (" + str_t_knzy + ".BL IS NOT NULL and zc_bh='"+ str_zc +"' and ZC_LX='支出' and xm_lx ='辅助成本')";

				OleDbDataReader dr = null;
				GetReaders(strSQL,ref myConn,ref dr);

				try 
				{
					while(dr.Read())
					{
						string sXMBM = dr.GetString(1);
						string sZRZX = dr.GetString(2);
						string sFPYJ_BM = dr.GetString(3);
						
						//判断是否分按份额量和特殊
						strSQL = " select sjly from " + str_t_fpyj + " where bm = '" + sFPYJ_BM +"' and lx ='个人分配依据'";
						string sFPYJ_SJLY = GetSingValue(strSQL);

						// The same choice as for department expenses: work-volume bases are
						// copied, and any other sjly goes to Get_fpyj_special_R.
						if(sFPYJ_SJLY == "按工作(受益)量分配")
						{
							#region 按份额量直接数据获得

							//分配依据
							strSQL = " select * from " + str_t_hssj_R 
								+ " where type = '支出分配依据' and zrzx='"+ sZRZX +"' and xmbm='"+sFPYJ_BM+"'";
							//分配依据总数
							string strWhere_FPYJ = " select sum(sj) from " + str_t_hssj_R 
								+ " where type = '支出分配依据' and xmbm='"+sFPYJ_BM+"' and " ;

							Copy_fpyj_R(strSQL,strWhere_FPYJ , sXMBM);
							
							#endregion
						}
						else
						{
							#region 按份额量特殊数据获得

							Get_fpyj_special_R(sFPYJ_SJLY, sFPYJ_BM, sZRZX, sXMBM);

							#endregion
						}
					}
				}
				catch(OleDbException e)
				{
					ShowSqlError(e);
				}
				finally
				{
					dr.Close();
				}

				m_bKNZY = false;

				#endregion

				#region 构造数据更新计算

				strPrompt = "正在处理【科内转移】支出\n";
				strPrompt +="计算分配系数......";
				dPro.ShowText(strPrompt);

				//总基数
				CalcuZS(str_rt_fpR, "R");

				//计算比例
				strSQL = " update " + str_rt_fpR 
					+ " set fpyjbl = yssj / zs where zs is not null and zs > 1e-10 ";
				ExecuteSQL(strSQL);
				
				//插入分配系数表
				strSQL = " insert into " + str_rt_fpxs_R
					+ " ( xmbm,xmlx,zrzx,rygh,fpyj,fpyjbl,bgly,datetime) select xmbm,'科内辅助',zrzx,rygh,fpyj,fpyjbl ,'"
					+ cbgcl.m_sBH + "','" + cbgcl.m_sDate + "' from " + str_rt_fpR; 
				ExecuteSQL(strSQL);

				//根据分配依据比例计算总数比例得前台分配比例
				strSQL = " select distinct xmbm , zrzx, rygh from " + str_rt_R; 

				dr = null;
				GetReaders(strSQL,ref myConn,ref dr);

				try 
				{
					while(dr.Read())
					{
						string sXMBM = dr.GetString(0);
						string sZRZX = dr.GetString(1);
						string sRYGH = dr.GetString(2);
						
						//欲处理的支出科目集
						ArrayList aZC_BM = new ArrayList();
						ArrayList aZC_BL = new ArrayList();
						
						// Weights come from Get_fpyj_bl_from_KNZY. The weighted sum is written
						// straight into fpyjbl without the second normalisation used for
						// department expenses. Example: ratios 0.5 and 0.2 with weights 0.5 each
						// give 0.35.
						Get_fpyj_bl_from_KNZY(sXMBM, sZRZX, "辅助成本", aZC_BM, aZC_BL);

						//如果未找到，则不处理
						if(aZC_BM.Count <= 0)
							continue;

						double dBL = 0;
						for(int i=0; i<aZC_BM.Count; i++)
						{
							dBL += GetSingValueDouble(" Select fpyjbl from " + str_rt_fpR
								+ " where zrzx='" + sZRZX + "' and rygh='" + sRYGH + "' and fpyj='" + aZC_BM[i] + "' and xmbm='" + sXMBM +"'")
								*Convert.ToDouble(aZC_BL[i]);
						}

						strSQL = " update " + str_rt_R + " set fpyjbl=(" + dBL + ") where xmbm ='" 
							+ sXMBM + "' and zrzx='" + sZRZX +"' and rygh ='" + sRYGH +"' ";
						ExecuteSQL(strSQL);

					}
				}
				catch(OleDbException e)
				{
					ShowSqlError(e);
				}
				finally
				{
					dr.Close();
				}

				//寻找未找到个人转移分配依据的项目名称

				ArrayList a1 = new ArrayList();
				ArrayList a2 = new ArrayList();

				strSQL = " select xmbm,zrzx, sum(yssj) as sumyssj,sum( fpyjbl) as sumbl from " + str_rt_R + " group by xmbm,zrzx ";
				// A group with more than 1e-5 to transfer but a ratio total under 1e-10 stops the
				// method.
				strSQL = " select xmbm,zrzx from (" + strSQL + ") as b where sumyssj > 1e-5 and sumbl <1e-10 ";

				dr = null;
				GetReaders(strSQL,ref myConn,ref dr);

				try 
				{
					while(dr.Read())
					{
						string sXMBM = dr.GetString(0);
						string sZRZX = dr.GetString(1);

						a1.Add(sXMBM);
						a2.Add(sZRZX);
					}
				}
				catch(OleDbException e)
				{
					ShowSqlError(e);
				}
				finally
				{
					dr.Close();
				}

				if(a1.Count>0)
				{
					dPro.ShowText("下列项目:没有个人分配依据,数据不能分配:\n");
					for(int i=0; i<a1.Count;i++)
						dPro.ShowText("项目: "+a1[i] + "    责任中心:" + a2[i]);

					myConn.Close();
					return false;
				}

				//构造分配数据
				strPrompt = "正在处理【科内转移】支出\n";
				strPrompt +="计算分配数据......";
				dPro.ShowText(strPrompt);

				// No fixed ratio is applied here: sj = yssj × fpyjbl.
				strSQL = " update " + str_rt_R + " set sj = yssj *fpyjbl ";
				ExecuteSQL(strSQL);				
				
				//调整数据
				strPrompt = "正在处理【个人】支出\n";
				strPrompt += "调整数据小数精度......";
				dPro.ShowText(strPrompt);
				
				Process_XSJD_R( str_rt_R);


				//写最后数据
				strSQL = " delete from " + str_rt_zc_R + " where xmlx='科内辅助' and " + strWhere_zc;
				ExecuteSQL(strSQL);

				strSQL = " insert into " + str_rt_zc_R 
					+ " ( xmbm,xmnm,xmlx,zrzx,zrzxnm,rygh,rynm,datetime,bgly,knzr_fpyjbl, knzr_sj,CL_knzy )" 
					+ " select xmbm,xmnm,'科内辅助',zrzx,zrzxnm,rygh,rynm,datetime,bgly,fpyjbl, sj,1 from " + str_rt_R;
				ExecuteSQL(strSQL);
				
				// Marks both the source "辅助" rows and the new "科内辅助" rows of this batch as
				// processed.
				strSQL = " update " + str_rt_zc_R + " set cl_knzy = 1 where substring(DateTime,1,6) ='" 
					+ cbgcl.m_sDate + "' and  bgly = '" + cbgcl.m_sBH + "' and (xmlx='科内辅助' or xmlx = '辅助')";
				ExecuteSQL(strSQL);
				
				#endregion
			}

			myConn.Close();

			return bReturn;
		}


		#region 收入处理
		/// <summary>
		/// 处理收入数据_删除标志
		/// </summary>
		/// <param name="aBG"></param>
		static public void ProcessSR_DEL(ArrayList aBG, string strZC, FormProgressNew dPro)
		{
			// str_zc and str_zc_lx must be set before GetTableName resolves the table names.
			str_zc = strZC;
			str_zc_lx = "收入";

			string strSQL =null;

			GetTableName();

			foreach(CBGCL cbgcl in aBG)
			{
				dPro.ShowTextNoRetrun("清除 收入表 " + cbgcl.m_sBH + " " + cbgcl.m_sBM + " 的处理标志.........");

				//保证一致
				if(cbgcl.m_sType == "R")
				{
					strSQL = " update " + str_t_hssj_R 
						+ " set sfcl = 0 where bgly = '" + cbgcl.m_sBH
						+ "' and type = '" + str_zc_lx + "' and substring(DateTime,1,6) ='"+ cbgcl.m_sDate +"'";
					ExecuteSQL(strSQL);
				}
				else if(cbgcl.m_sType == "K")
				{
					strSQL = " update " + str_t_hssj_K 
						+ " set sfcl = 0 where bgly = '" + cbgcl.m_sBH
						+ "' and type = '" + str_zc_lx + "' and substring(DateTime,1,6) ='"+ cbgcl.m_sDate +"'";
					ExecuteSQL(strSQL);
				}
				else if(cbgcl.m_sType == "Y")
				{
					strSQL = " update " + str_t_hssj_Y 
						+ " set sfcl = 0 where bgly = '" + cbgcl.m_sBH
						+ "' and type = '" + str_zc_lx + "' and substring(DateTime,1,6) ='"+ cbgcl.m_sDate +"'"; 
					ExecuteSQL(strSQL);
				}
				else //所有表
				{
					strSQL = " update " + str_t_hssj_Y 
						+ " set sfcl = 0 where bgly = '" + cbgcl.m_sBH
						+ "' and substring(DateTime,1,6) ='"+ cbgcl.m_sDate +"'"; 
					ExecuteSQL(strSQL);

					strSQL = " update " + str_t_hssj_K 
						+ " set sfcl = 0 where bgly = '" + cbgcl.m_sBH
						+ "' and substring(DateTime,1,6) ='"+ cbgcl.m_sDate +"'"; 
					ExecuteSQL(strSQL);

					strSQL = " update " + str_t_hssj_R 
						+ " set sfcl = 0 where bgly = '" + cbgcl.m_sBH 
						+ "' and substring(DateTime,1,6) ='"+ cbgcl.m_sDate +"'"; 
					ExecuteSQL(strSQL);
				}
				dPro.ShowText("OK");

				dPro.ShowTextNoRetrun("清除 收入表 " + cbgcl.m_sBH + " " + cbgcl.m_sBM + " 的分配数据.........");
				
				//删除数据
				strSQL = " delete from " + str_t_sr_R + "  where bgly = '" + cbgcl.m_sBH
					+"' and substring(DateTime,1,6) ='"+ cbgcl.m_sDate +"'";
				ExecuteSQL(strSQL);

				strSQL = " delete from " + str_t_fpxs_R + " where bgly = '" + cbgcl.m_sBH
					+"' and substring(DateTime,1,6) ='"+ cbgcl.m_sDate +"'";
				ExecuteSQL(strSQL);

				strSQL = " delete from " + str_t_fpxs_K + " where bgly = '" + cbgcl.m_sBH
					+"' and substring(DateTime,1,6) ='"+ cbgcl.m_sDate +"'";
				ExecuteSQL(strSQL);

				dPro.ShowText("OK");
			}
			
			dPro.ShowText("清理完毕");
		}

		/// <summary>
		/// 处理收入数据 科室
		/// </summary>
		/// <param name="aBG"></param>
		static public void ProcessSR_KS(ArrayList aBG, string strZC ,FormProgressNew dPro)
		{
			//判断破解
			bool bPoJie = false;
			// The check passes when the stored serial equals either registration code. Otherwise
			// it passes only if, across the accounts in tb_HIS_ZT, at most one table matches
			// tb<bh> followed by seven characters and SR_R.
			string strSN = GetSerialNoFromReg();
			string strRegCode = GetRegCode();
			string strRegCode_Only = GetRegCode_Only();
			if(strSN != "" && strRegCode != "" && (strSN == strRegCode || strSN == strRegCode_Only))
				bPoJie = true;

			if(!bPoJie)
			{
				ArrayList  aTemp = new ArrayList();
				ArrayList  aTable = new ArrayList();
				FillArray(aTemp," select bh from tb_HIS_ZT ");
				for(int i=0; i<aTemp.Count; i++)
				{
					FillArray(aTable
						,"SELECT TABLE_NAME  FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME LIKE 'tb"+ aTemp[i].ToString() + "_______SR_R'"
						, aTemp[i].ToString());
				}
				
				if(aTable.Count > 1)
					bPoJie = false;
				else
					bPoJie = true;
			}
			
			if(!bPoJie)
			{
				// When the check fails, nothing is processed and no message is shown.
				return;
			}			

			//清空随机表
			str_zc = strZC;
			str_zc_lx = "收入";
			GetTableName();
			GetRandomTableName();
			CreateRandomTable();

			//院级
			ProcessSR_Y_KS(aBG,dPro);
			
			//科级
			ProcessSR_K_KS(aBG,dPro);

			//个人
			ProcessSR_R_KS(aBG,dPro);
			
			//设置标志
			foreach(CBGCL cb in aBG)
			{
				string strCL = "";

				//保证一致
				if(cb.m_sType == "R")
				{
					strCL = " update " + str_t_hssj_R 
						+ " set sfcl = 1 where bgly = '" + cb.m_sBH
						+ "' and type = '" + str_zc_lx + "' and substring(DateTime,1,6) ='"+ cb.m_sDate +"'";
				}
				else if(cb.m_sType == "K")
				{
					strCL = " update " + str_t_hssj_K 
						+ " set sfcl = 1 where bgly = '" + cb.m_sBH
						+ "' and type = '" + str_zc_lx + "' and substring(DateTime,1,6) ='"+ cb.m_sDate +"'";
				}
				else if(cb.m_sType == "Y")
				{
					strCL = " update " + str_t_hssj_Y 
						+ " set sfcl = 1 where bgly = '" + cb.m_sBH
						+ "' and type = '" + str_zc_lx + "' and substring(DateTime,1,6) ='"+ cb.m_sDate +"'";
				}
				else //所有表
				{
					strCL = " update " + str_t_hssj_Y 
						+ " set sfcl = 1 where bgly = '" + cb.m_sBH
						+ "' and substring(DateTime,1,6) ='"+ cb.m_sDate +"'";
					ExecuteSQL(strCL);

					strCL = " update " + str_t_hssj_K 
						+ " set sfcl = 1 where bgly = '" + cb.m_sBH
						+ "' and substring(DateTime,1,6) ='"+ cb.m_sDate +"'";
					ExecuteSQL(strCL);

					strCL = " update " + str_t_hssj_R 
						+ " set sfcl = 1 where bgly = '" + cb.m_sBH
						+ "' and substring(DateTime,1,6) ='"+ cb.m_sDate +"'";
					ExecuteSQL(strCL);

					continue;
				}
				ExecuteSQL(strCL);
			}

			MessageBox.Show("处理完毕");

			//删除随机表
			DropRandomTable();

		}

		/// <summary>
		/// 院级部门
		/// </summary>
		/// <param name="aBG"></param>
		static private void ProcessSR_Y_KS(ArrayList aBG, FormProgressNew dPro)
		{
			dPro.LoadData("正在处理【院级】收入\n");

			string strPrompt ;
			foreach(CBGCL cb in aBG)
			{
				// Only type "Y" batches and the "*1" batch are reported.
				if(cb.m_sType != "Y" && cb.m_sBH != "*1" )
					continue;

				strPrompt = "正在处理【院级】收入\n";
				strPrompt += cb.m_sBH + "  " + cb.m_sBM 
					+ "  时间：" + cb.m_sDate;
				dPro.LoadData(strPrompt);
			}
		}

		/// <summary>
		/// 科级部门
		/// </summary>
		/// <param name="aBG"></param>
		static private void ProcessSR_K_KS(ArrayList aBG, FormProgressNew dPro)
		{
			dPro.LoadData("正在处理【科级】收入\n");

			string strPrompt ;
			foreach(CBGCL cb in aBG)
			{
				// Only type "K" batches and the "*1" batch are reported.
				if(cb.m_sType != "K" && cb.m_sBH != "*1" )
					continue;

				strPrompt = "正在处理【科级】收入\n";
				strPrompt += cb.m_sBH + "  " + cb.m_sBM 
					+ "  时间：" + cb.m_sDate;
				dPro.LoadData(strPrompt);

			}
		}

		/// <summary>
		/// 个人部门
		/// </summary>
		/// <param name="aBG"></param>
		static private void ProcessSR_R_KS(ArrayList aBG, FormProgressNew dPro)
		{
			string strPrompt = "";
			string strSQL = "";
			// Sets the shared m_strFpyjZCLX field before this stage works on any rows.
			m_strFpyjZCLX = "收入";

			OleDbConnection myConn = ConnectDB();
			foreach(CBGCL cb in aBG)
			{
				// Only type "R" batches and the "*1" batch are summed.
				if(cb.m_sType != "R" && cb.m_sBH != "*1" ) //个人+
					continue;

				strPrompt = "正在处理【个人】收入\n";
				strPrompt += cb.m_sBH + "  " + cb.m_sBM 
					+ "  时间：" + cb.m_sDate;
				dPro.LoadData(strPrompt);

				strSQL = " select cast(count(*) as varchar(100)) from " + str_t_hssj_R 
					+ " where type = '收入' and sfcl=0 and bgly='" 
					+ cb.m_sBH + "' and substring(DateTime,1,6) ='"+ cb.m_sDate +"'";
				string strWheres = GetSingValue(strSQL);
				try
				{
					// A count that does not convert leaves the progress bar maximum at 0.
					dPro.progressBar.Maximum = Convert.ToInt32(strWheres);
				}
				catch
				{
					dPro.progressBar.Maximum = 0;
				}
				
				dPro.progressBar.Value = 0;

				strSQL = " select * from " + str_t_hssj_R 
					+ " where type = '收入' and sfcl=0 and bgly='" 
					+ cb.m_sBH + "' and substring(DateTime,1,6) ='"+ cb.m_sDate +"'";

				OleDbDataReader dr = null;
				GetReaders(strSQL,ref myConn,ref dr);

				try 
				{
					while(dr.Read())
					{	
						// Fields are read by position from select *, so the column order of
						// str_t_hssj_R matters.
						string sXMBM = dr.GetString(0);
						string sXMNM = dr.GetString(1);
						string sZRZX = dr.GetString(3);
						string sZRZXNM = dr.GetString(4);
						string sRYGH = dr.GetString(5);
						string sRYNM = dr.GetString(6);
						double dSJ = dr.GetDouble(10);

						
						// Inserts with gdbl and fpyjbl at 1 and sj at 0. When ExecuteSQL returns
						// -1, the amount is added to the existing row's yssj instead. Example: 40
						// and 60 for one project and center give yssj 100.
						strSQL = " insert into " + str_rt_K
							+ " values('" + sXMBM + "','"+ sXMNM + "','" + sZRZX + "','"
							+ sZRZXNM + "','" + cb.m_sDate + "','" + cb.m_sBH + "',"+ dSJ + ",1,1,0)"; 
						
						if(ExecuteSQL(strSQL) == -1)
						{
							strSQL = " update " + str_rt_K
								+ " set yssj = yssj+(" + dSJ + ") where xmbm='"+ sXMBM + "' and zrzx='" + sZRZX 
								+ "' and substring(DateTime,1,6)='" + cb.m_sDate + "' and bgly='" + cb.m_sBH + "'";						
							ExecuteSQL(strSQL);
						}
					}
				}
				catch(OleDbException e)
				{
					ShowSqlError(e);
				}
				finally
				{
					dr.Close();
				}
			}

			// Runs once after all batches and copies all of str_rt_K by column position into
			// str_t_sr_K.
			strSQL = " insert into " + str_t_sr_K 
				+ "(xmbm,xmnm,zrzx,zrzxnm,datetime,bgly,yssj,gdbl,fpyjbl,sj) "
				+ " select *  from " + str_rt_K;
			ExecuteSQL(strSQL);
			
			myConn.Close();
		}
		#endregion

		#region 院业务管理系统接口
		
		/// <summary>
		/// 处理收入数据 科室
		/// </summary>
		/// <param name="aBG"></param>
		static public void ProcessSR(ArrayList aBG, string strZC ,FormProgressNew dPro)
		{
			
			//判断破解
			bool bPoJie = false;
			string strSN = GetSerialNoFromReg();
			string strRegCode = GetRegCode();
			string strRegCode_Only = GetRegCode_Only();
			if(strSN != "" && strRegCode != "" && (strSN == strRegCode || strSN == strRegCode_Only))
				bPoJie = true;

			if(!bPoJie)
			{
				ArrayList  aTemp = new ArrayList();
				ArrayList  aTable = new ArrayList();
				FillArray(aTemp," select bh from tb_HIS_ZT ");
				for(int i=0; i<aTemp.Count; i++)
				{
					FillArray(aTable
						,"SELECT TABLE_NAME  FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME LIKE 'tb"+ aTemp[i].ToString() + "_______SR_R'"
						,aTemp[i].ToString());
				}
				if(aTable.Count > 1)
					bPoJie = false;
				else
					bPoJie = true;
			}
			
			if(!bPoJie)
			{
				return;
			}
			

			str_zc = strZC;
			str_zc_lx = "收入";
			GetTableName();
			GetRandomTableName();
			CreateRandomTable();

			//产生科室和诊疗科室
			dPro.ShowText("产生诊疗科室....");
			
			// htZRZX_ZL is filled before the stages run. Each distinct srxm of the "诊疗中心" centers
			// maps to the list of its zrzx codes.
			htZRZX_ZL.Clear();
			ArrayList aSetZZName = new ArrayList();
			FillArrayList1(aSetZZName," select distinct srxm from " + Global.str_t_xtksdy + " where zrzx_lx='诊疗中心'");
			for(int i=0; i<aSetZZName.Count; i++)
			{
				ArrayList aTmp = new ArrayList();
				FillArrayList1(aTmp," select zrzx from " + Global.str_t_xtksdy 
					+ " where zrzx_lx='诊疗中心' and srxm='" + aSetZZName[i].ToString() + "'") ;

				htZRZX_ZL[aSetZZName[i]] = aTmp;
			}

			aSetZZName.Clear();
			FillArrayList1(aSetZZName," select distinct sj from " + Global.str_t_rwxx 
				+ " where mc like '诊疗中心%' and sj <>''") ;
			// The "$$" key holds the distinct non-empty sj values of str_t_rwxx rows whose mc
			// begins with "诊疗中心".
			htZRZX_ZL["$$"] = aSetZZName;

			//院级
			ProcessSR_Y(aBG,dPro);
			
			//科级
			if(!ProcessSR_K(aBG,dPro))
			{
				MessageBox.Show("处理科室收入出错");
				DropRandomTable();
				return;
			}

			//个人
			m_bError = false;
			ProcessSR_R(aBG,dPro);
			if(m_bError)
			{
				MessageBox.Show("处理个人收入出错");
				DropRandomTable();
				return;
			}

			//科内转移
			if(!ProcessSR_KJZY(aBG,dPro))
			{
				MessageBox.Show("处理科间转移收入出错");
				DropRandomTable();
				return;
			}

			//设置标志
			foreach(CBGCL cb in aBG)
			{
				string strCL = "";

				//保证一致
				if(cb.m_sType == "R")
				{
					strCL = " update " + str_t_hssj_R 
						+ " set sfcl = 1 where bgly = '" + cb.m_sBH
						+ "' and type = '" + str_zc_lx + "' and substring(DateTime,1,6) ='"+ cb.m_sDate +"'";
				}
				else if(cb.m_sType == "K")
				{
					strCL = " update " + str_t_hssj_K 
						+ " set sfcl = 1 where bgly = '" + cb.m_sBH
						+ "' and type = '" + str_zc_lx + "' and substring(DateTime,1,6) ='"+ cb.m_sDate +"'";
				}
				else if(cb.m_sType == "Y")
				{
					strCL = " update " + str_t_hssj_Y 
						+ " set sfcl = 1 where bgly = '" + cb.m_sBH
						+ "' and type = '" + str_zc_lx + "' and substring(DateTime,1,6) ='"+ cb.m_sDate +"'";
				}
				else //所有表
				{
					strCL = " update " + str_t_hssj_Y 
						+ " set sfcl = 1 where bgly = '" + cb.m_sBH
						+ "' and type = '" + str_zc_lx + "' and substring(DateTime,1,6) ='"+ cb.m_sDate +"'";
					ExecuteSQL(strCL);

					strCL = " update " + str_t_hssj_K 
						+ " set sfcl = 1 where bgly = '" + cb.m_sBH
						+ "' and type = '" + str_zc_lx + "' and substring(DateTime,1,6) ='"+ cb.m_sDate +"'";
					ExecuteSQL(strCL);

					strCL = " update " + str_t_hssj_R 
						+ " set sfcl = 1 where bgly = '" + cb.m_sBH
						+ "' and type = '" + str_zc_lx + "' and substring(DateTime,1,6) ='"+ cb.m_sDate +"'";
					ExecuteSQL(strCL);

					continue;
				}
				ExecuteSQL(strCL);
			}

			MessageBox.Show("处理完毕");

			//删除随机表
			DropRandomTable();

		}
		#endregion


	}
}
