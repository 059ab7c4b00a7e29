/*
 * Copies allocation-basis data into result tables and writes posting vouchers into an external
 * accounting database. Get_fpyj_special_rs_R builds a nested query of people and weights for one
 * responsibility centre. It then inserts one row per person carrying that person's weight and the
 * group total. The Copy_ methods each read rows from a given query and insert them into a result
 * table, switching to an update that adds the amount when the insert returns -1. CJZZAc990 opens
 * its own connection and writes voucher headers and details inside a single transaction.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

namespace VELRETRO
{
	public partial class Global
	{

		/// <summary>
		/// Returns true on every path; its effect is the rows inserted into str_rt_fpR. Those rows
		/// are written only when the basis type lx is 个人分配依据, otherwise it just opens and closes a
		/// connection.
		/// </summary>
		private static bool Get_fpyj_special_rs_R(string fpyj,string zrzx,string xm)
		{
			bool bReturn = true;
			string sqlr = null;
			string sql;
			string lx,ryfl,tj,where,xmlb;
			OleDbConnection conn;
			// The type, staff classes and condition come from three separate lookups of the same
			// str_t_fpyj row keyed by bm.
			lx = GetSingValue( " select lx from " + str_t_fpyj + " where bm='" + EscapeSqlText(fpyj) + "'");
			ryfl = GetSingValue( " select ryfl from " + str_t_fpyj + " where bm='" + EscapeSqlText(fpyj) + "'");
			tj = GetSingValue( " select tj from " + str_t_fpyj + " where bm='" + EscapeSqlText(fpyj) + "'");

			where = " where ( 1=2 ";
			// The filter starts as "1=2", so a row matches only through an appended "or CBFL="
			// clause; an empty ryfl yields a filter that matches nothing. The loop ends only once
			// GetCodeFromTextTruncat has emptied ryfl through its ref argument.
			while(ryfl.Length>0)
			{
				// Each code is turned into a cost-class name via str_t_sxdy (员工角色 / 成本分类), and
				// that name is compared with CBFL.
				xmlb = GetCodeFromTextTruncat(ref ryfl,",");
				where += " or CBFL ='" + EscapeSqlText(GetSingValue( " Select mc from " + str_t_sxdy + " where dxlx='员工角色' and sxlx='成本分类' and dm='" + EscapeSqlText(xmlb) + "'")) + "'";
			}
			where +=") ";
			conn = ConnectDB();
			if(lx == "个人分配依据")
			{
				// Without m_bKNZY, 总 counts every matching staff row in str_t_rydy as 1.0, and 净
				// uses sfcy*jsxs from str_t_cyry_zc for project xm. With m_bKNZY, both conditions
				// use sfcy*jsxs and also require knzy=1.
				if(!m_bKNZY)
				{
					if(tj.IndexOf("总") != -1)
					{
						// Here each person weighs 1.0, so three matching staff rows in the centre
						// give a total rs of 3.
						sqlr = " ( select zrzx , gh  from " + str_t_rydy  + where + "  ) as b ";
						sql = " select gh, cast(1.0 as float)as rs from " + sqlr + " left outer join " + str_t_zrzx + " a on b.zrzx=a.mc where bm='" + EscapeSqlText(zrzx) + "'";
						sqlr = sql;
					}
					else if(tj.IndexOf("净") != -1)
					{
						sql = " select bm ,gh,a.cbfl from " + str_t_rydy + " a left outer join " + str_t_zrzx + " b on a.zrzx=b.mc ";
						sqlr = " ( select zrzx_bm as zrzx,ry_gh, cast(sfcy as float) *jsxs as rs from " + str_t_cyry_zc + " aa left outer join (" +
							sql + ") as bb on aa.zrzx_bm=bb.bm and aa.ry_gh=bb.gh " + where +" and  xm_bm ='" + EscapeSqlText(xm) + "'"+"  ) as b ";
						sql = " select ry_gh, b.rs as rs from " + sqlr + " left outer join " + str_t_zrzx + " a on b.zrzx=a.bm where bm='" + EscapeSqlText(zrzx) + "'";
						sqlr = sql;
					}
				}
				else
				{
					if(tj.IndexOf("总") != -1)
					{
						sql = " select bm ,gh,a.cbfl from " + str_t_rydy + " a left outer join " + str_t_zrzx + " b on a.zrzx=b.mc ";
						sqlr = " ( select zrzx_bm as zrzx,ry_gh, cast(sfcy as float) *jsxs as rs,knzy from " + str_t_cyry_zc + " aa left outer join (" +
							sql + ") as bb on aa.zrzx_bm=bb.bm and aa.ry_gh=bb.gh " + where +" and  xm_bm ='" + EscapeSqlText(xm) + "'"+"  ) as b ";
                        sql = " select ry_gh, b.rs as rs from " + sqlr + " left outer join " + str_t_zrzx + " a on b.zrzx=a.bm where bm='" + EscapeSqlText(zrzx) + "' and knzy =1";
						sqlr = sql;
					}
					else if(tj.IndexOf("净") != -1)
					{
						sql = " select bm ,gh,a.cbfl from " + str_t_rydy + " a left outer join " + str_t_zrzx + " b on a.zrzx=b.mc ";
						sqlr = " ( select zrzx_bm as zrzx,ry_gh, cast(sfcy as float) *jsxs as rs,knzy from " + str_t_cyry_zc + " aa left outer join (" +
							sql + ") as bb on aa.zrzx_bm=bb.bm and aa.ry_gh=bb.gh " + where +" and  xm_bm ='" + EscapeSqlText(xm) + "'"+"  ) as b ";
						sql = " select ry_gh, b.rs as rs from " + sqlr + " left outer join " + str_t_zrzx + " a on b.zrzx=a.bm where bm='" + EscapeSqlText(zrzx) + "' and knzy =1";
						sqlr = sql;
					}
				}

				double rs;
				string ghR;
				double rsR;

				// rs is the sum of all weights; rows weighted 0.5 and 1.5 give rs=2.0, and each
				// inserted row stores its own weight beside 2.0.
				rs = GetSingValueDouble( " select cast(sum(c.rs) as float ) from (" + sqlr + ") as c");

				// A total of zero or nearly zero returns before any insert, so nothing is written
				// for this centre.
				if(System.Math.Abs(rs) < 0.0000000001)
				{
					conn.Close();
					return bReturn;
				}

				OleDbDataReader arrRecorder = null;
				// GetReaders opens the reader on conn, which is passed by ref and closed at the
				// end.
				GetReaders(sqlr,ref conn,ref arrRecorder);
				try
				{
					while(arrRecorder.Read())
					{
						ghR = arrRecorder.GetString(0);
						rsR = arrRecorder.GetDouble(1);

						// Columns are written in this order: project, centre, person, basis,
						// person weight, total weight, 1, and the marker '##'.
						sqlr  =  " insert into " + str_rt_fpR  + " values('" + EscapeSqlText(xm) + "','"
							+ EscapeSqlText(zrzx) + "','" + EscapeSqlText(ghR) + "','" + EscapeSqlText(fpyj) + "'," + rsR + "," + rs + ",1,'##')" ;
						ExecuteSQL(sqlr); 
					}

				}
				catch(OleDbException e1)
				{
					// An SQL error is shown and stops the loop; rows already inserted stay in the
					// table.
					ShowSqlError(e1);
				}
				finally
				{
					arrRecorder.Close();
				}
			}
			conn.Close();
			return bReturn;
		}
		/// <summary>
		/// Works like Copy_fpyj_R but writes to str_rt_fpR_FZ. The reader must return basis at 0,
		/// centre at 3, person at 5, tjzb at 8 and a double amount at 10. sqlSum must end so that
		/// appending " BGLY = '…'" completes its where clause.
		/// </summary>
		private static void Copy_fpyj_R_FZ(string sql,string sqlSum,string xm)
		{
			// conn starts null and is assigned by GetReaders through ref; it is closed only after
			// the reader.
			OleDbConnection conn = null;

			OleDbDataReader arrRecorder = null;
			GetReaders(sql,ref conn,ref arrRecorder);
			try
			{
				while(arrRecorder.Read())
				{
					string fpyj,rygh,zrzx,tjzb;
					double ys_je,ys_sj;

					fpyj = arrRecorder.GetString(0);
					zrzx = arrRecorder.GetString(3);
					rygh = arrRecorder.GetString(5);
					tjzb = arrRecorder.GetString(8);
					ys_je = arrRecorder.GetDouble(10);

					// The sql parameter is reused for the per-row sum query; the caller's string
					// is not affected.
					sql = sqlSum + " BGLY = '" + EscapeSqlText(tjzb) + "'" ;
					ys_sj = GetSingValueDouble(sql);

					sql  =  " insert into " + str_rt_fpR_FZ  + " values('" + EscapeSqlText(xm) + "','" + EscapeSqlText(zrzx) + "','" + EscapeSqlText(rygh) + "','" + EscapeSqlText(fpyj) + "'," + ys_je + "," + ys_sj +  ",1,'" + EscapeSqlText(tjzb) + "')" ;
					// When the insert returns -1, the existing row with the same basis, centre,
					// person and project has this amount added to yssj, so repeated keys
					// accumulate.
					if(ExecuteSQL(sql) == -1)
					{
						sql  =  " update " + str_rt_fpR_FZ + " set yssj = yssj+(" + ys_je + ") where fpyj='" + EscapeSqlText(fpyj) + "' and zrzx='" + EscapeSqlText(zrzx) + "' and rygh='" + EscapeSqlText(rygh) + "' and xmbm='" + EscapeSqlText(xm) + "'";
						ExecuteSQL(sql);
					}
				}
			}
			catch(OleDbException e1)
			{
				ShowSqlError(e1);
			}
			finally
			{
				arrRecorder.Close();
			}
			conn.Close();
		}
		/// <summary>
		/// Reads the same column layout as Copy_fpyj_R_FZ, but its inserts and accumulating updates
		/// go to str_rt_fpR.
		/// </summary>
		private static void Copy_fpyj_R(string sql,string sqlSum,string xm)
		{
			OleDbConnection conn = null;

			OleDbDataReader arrRecorder = null;
			GetReaders(sql,ref conn,ref arrRecorder);
			try
			{
				while(arrRecorder.Read())
				{
					string fpyj,rygh,zrzx,tjzb;
					double ys_je,ys_sj;

					fpyj = arrRecorder.GetString(0);
					zrzx = arrRecorder.GetString(3);
					rygh = arrRecorder.GetString(5);
					tjzb = arrRecorder.GetString(8);
					ys_je = arrRecorder.GetDouble(10);

					sql = sqlSum + " BGLY = '" + EscapeSqlText(tjzb) + "'" ;
					ys_sj = GetSingValueDouble(sql);

					sql  =  " insert into " + str_rt_fpR  + " values('" + EscapeSqlText(xm) + "','" + EscapeSqlText(zrzx) + "','" + EscapeSqlText(rygh) + "','" + EscapeSqlText(fpyj) + "'," + ys_je + "," + ys_sj +  ",1,'" + EscapeSqlText(tjzb) + "')" ;
					if(ExecuteSQL(sql) == -1)
					{
						sql  =  " update " + str_rt_fpR + " set yssj = yssj+(" + ys_je + ") where fpyj='" + EscapeSqlText(fpyj) + "' and zrzx='" + EscapeSqlText(zrzx) + "' and rygh='" + EscapeSqlText(rygh) + "' and xmbm='" + EscapeSqlText(xm) + "'";
						ExecuteSQL(sql);
					}
				}
			}
			catch(OleDbException e1)
			{
				ShowSqlError(e1);
			}
			finally
			{
				arrRecorder.Close();
			}
			conn.Close();
		}

		//个人分配依据--辅助
		private static bool fpyj_in_R_FZ(string zrzx,string xm)
		{
			string sql;
			// Counts auxiliary (辅助) personal-scope (个人) ratio rows for this centre and project;
			// any count above zero gives true.
			sql = " select count(*) from " + str_t_fpyjbl + " where zc_lx='辅助' and fpfw='个人' and zrzx_bm='" + EscapeSqlText(zrzx) + "' and xm_bm='" + EscapeSqlText(xm) + "'";
			if(GetSingValueInt(sql)>0)
				return true;
			else
				return false;
		}

		//科室分配依据--辅助
		private static bool fpyj_in_K_FZ(string zrzx,string xm)
		{
			string sql;
			// zrzx is not part of this filter, so the answer depends only on the project and the
			// 科室 scope.
			sql = " select count(*) from " + str_t_fpyjbl + " where zc_lx='辅助' and fpfw='科室'" + " and xm_bm='" + EscapeSqlText(xm) + "'";
			if(GetSingValueInt(sql)>0)
				return true;
			else
				return false;
		}
		/// <summary>
		/// Department-level copy into str_rt_fpK_FZ using reader columns 0 basis, 3 centre, 6 tjzb
		/// and 8 amount. A row is copied only when fpyj_in_R_FZ finds personal auxiliary ratios for
		/// its centre, and its yssj starts at 0.
		/// </summary>
		private static void Copy_fpyj_K_FZ(string sql,string sqlSum,string xm)
		{
			OleDbConnection conn = null;

			OleDbDataReader arrRecorder = null;
			GetReaders(sql,ref conn,ref arrRecorder);
			try
			{
				while(arrRecorder.Read())
				{
					string fpyj,zrzx,tjzb;
					double ys_je,ys_sj;

					fpyj = arrRecorder.GetString(0);
					zrzx = arrRecorder.GetString(3);
					tjzb = arrRecorder.GetString(6);
					ys_je = arrRecorder.GetDouble(8);

					//检查辅助收入是否将产生
					if(fpyj_in_R_FZ(zrzx,xm))
					{
						ys_sj = 0;

						sql  =  " insert into " + str_rt_fpK_FZ  + " values('" + EscapeSqlText(xm) + "','" + EscapeSqlText(zrzx) + "','" + EscapeSqlText(fpyj) + "'," + ys_je + "," + ys_sj + ",1,'" + EscapeSqlText(tjzb) + "')" ;
						if(ExecuteSQL(sql) == -1)
						{
							sql  =  " update " + str_rt_fpK_FZ + " set yssj = yssj+(" + ys_je + ") where fpyj='" + EscapeSqlText(fpyj) + "' and zrzx='" + EscapeSqlText(zrzx) + "' and xmbm='" + EscapeSqlText(xm) + "'";
							ExecuteSQL(sql);
						}
					}
				}
			}
			catch(OleDbException e1)
			{
				ShowSqlError(e1);
			}
			finally
			{
				arrRecorder.Close();
			}
			conn.Close();
		}
		/// <summary>
		/// Department-level counterpart of Copy_fpyj_R with the same column layout as
		/// Copy_fpyj_K_FZ. It looks up ys_sj per tjzb and writes to str_rt_fpK.
		/// </summary>
		private static void Copy_fpyj_K(string sql,string sqlSum,string xm)
		{
			OleDbConnection conn = null;

			OleDbDataReader arrRecorder = null;
			GetReaders(sql,ref conn,ref arrRecorder);
			try
			{
				while(arrRecorder.Read())
				{
					string fpyj,zrzx,tjzb;
					double ys_je,ys_sj;

					fpyj = arrRecorder.GetString(0);
					zrzx = arrRecorder.GetString(3);
					tjzb = arrRecorder.GetString(6);
					ys_je = arrRecorder.GetDouble(8);

					sql = sqlSum + " BGLY = '" + EscapeSqlText(tjzb) + "'" ;
					ys_sj = GetSingValueDouble(sql);

					sql  =  " insert into " + str_rt_fpK + " values('" + EscapeSqlText(xm) + "','" + EscapeSqlText(zrzx) + "','" + EscapeSqlText(fpyj) + "'," + ys_je + "," + ys_sj + ",1,'" + EscapeSqlText(tjzb) + "')" ;
					if(ExecuteSQL(sql) == -1)
					{
						sql  =  " update " + str_rt_fpK + " set yssj = yssj+(" + ys_je + ") where fpyj='" + EscapeSqlText(fpyj) + "' and zrzx='" + EscapeSqlText(zrzx) + "' and xmbm='" + EscapeSqlText(xm) + "'";
						ExecuteSQL(sql);
					}
				}
			}
			catch(OleDbException e1)
			{
				ShowSqlError(e1);
			}
			finally
			{
				arrRecorder.Close();
			}
			conn.Close();
		}

		/// <summary>
		/// Server, user and password come from str_t_rwxx; the catalog is fixed to ac990zw.
		/// </summary>
		public static void CJZZAc990(FormProgressNew dPro)
		{
			dPro.Show();
			dPro.LoadData("连接数据库....");

			string sConnect = "Provider = SQLOLEDB; Data Source=" +
				GetSingValue("select sj from "+str_t_rwxx+" where mc = '服务器名称'") +
				";Initial Catalog=ac990zw;User ID=" +
				GetSingValue("select sj from "+str_t_rwxx+" where mc = '用户名'") +
				";Password=" +
				GetSingValue("select sj from "+str_t_rwxx+" where mc = '用户密码'");
		
			OleDbConnection conn = new OleDbConnection(sConnect);
			try
			{
				conn.Open();
			}
			catch
			{
				// If the connection fails, the method shows a message and returns with the
				// progress form still open.
				MessageBox.Show("不能连接数据库");
				return ;
			}
			dPro.LoadData("数据库已经连接上....");
			OleDbTransaction tran = null;
			try
			{
		
				string TaoMingCheng = GetSingValue("select sj from "+str_t_rwxx+" where mc = '账套名称'");
				TaoMingCheng = GetCodeFromText(TaoMingCheng);
				string ZhangTaoRiQi = GetSingValue("select sj from "+str_t_rwxx+" where mc = '账套日期'");
				// An empty date or operator throws; the outer catch takes it, and since tran is
				// still null nothing is rolled back and no message is shown.
				if(ZhangTaoRiQi == "") throw new ArgumentNullException();
				string kjcyy = GetSingValue("select sj from "+str_t_rwxx+" where mc = '操作员'");
				if(kjcyy == "") throw new ArgumentNullException();
				// Keeps the text after the first double space, so "code  name" becomes "name".
				// With no double space, IndexOf returns -1 and only the first character is
				// dropped.
				kjcyy = kjcyy.Substring(kjcyy.IndexOf("  ")+2);
				// The account date is read as four digits of year followed by the month.
				int kjn = Convert.ToInt32(ZhangTaoRiQi.Substring(0,4));
				int kjy = Convert.ToInt32(ZhangTaoRiQi.Substring(4));

				string sql = "select Cast(max(pzh) as varchar(100)) from "+TaoMingCheng+"_pzgl_m where kjn="+kjn+" and kjy = "+kjy;
				string mzh = GetSingValue(sql,conn);

				int nMzh = 0;
				try
				{
					// A null or non-numeric maximum leaves nMzh at 0, so the first voucher written
					// gets number 1.
					nMzh = Convert.ToInt32(mzh);
				}
				catch
				{
				}
				dPro.LoadData("最大凭证号：" + nMzh);

				int pzCount = GetSingValueInt(" select count(distinct pzno) from " + str_t_pzdg);
				if(!(pzCount > 0))
				{
					MessageBox.Show("凭证底稿中没有凭证");
					throw new ArgumentNullException();
				}
				dPro.progressBar.Maximum = pzCount;
				dPro.progressBar.Minimum = 0;
				dPro.progressBar.Step = 1;
				// Sorting by pzno keeps each voucher's details together; xmlb desc orders the
				// details within a voucher.
				sql = @" select * from "+str_t_pzdg+" order by pzno,xmlb desc" ;

				OleDbConnection conn1 = null;
				OleDbDataReader dr1 = null;
				GetReaders(sql,ref conn1,ref dr1);
				int pzno = -1;
				int bzCount = 0;
				int kjfl = 0;
				// The transaction is on conn, while the source rows are read through the separate
				// conn1.
				tran = conn.BeginTransaction();

				while(dr1.Read())
				{
					int pzno1 = dr1.GetInt32(0);

					// A new pzno takes the next voucher number, resets both counters and inserts a
					// header. Its date is column 4 reformatted from yyyymmdd to yyyy.mm.dd.
					if(pzno1 != pzno)
					{
						pzno = pzno1;
						nMzh++;
						bzCount = 0;
						kjfl=0;

						dPro.LoadData("正在处理凭证：" + nMzh);
						string sPZRQ = GetRecorderString(dr1,4);

						sql = @" insert into " + TaoMingCheng + @"_pzgl_m ([PZLX], [PZH], [PZRQ], [KJN], [KJY], [YSPZZS], [PZZT], [ZZR], [SHR], [ZGR], [DZR], [PZBZ]) values('',"+nMzh+",'"
							+sPZRQ.Substring(0,4)+@"."+ sPZRQ.Substring(4,2)+"."+sPZRQ.Substring(6)+"',"+kjn+","+kjy+",0,0,'"+EscapeSqlText(kjcyy)+"','','','',0)";
						ExecuteSQL(sql ,conn ,tran);
					}

					// Six details fill a page: details 0–5 get kjfl 1 with bzCount 0–5, and the
					// seventh detail gets kjfl 2 with bzCount 0.
					if(bzCount % 6 == 0)//每凭证6条明细
					{
						kjfl++;
						bzCount = 0;
					}


					string kmdm = GetRecorderString(dr1,11);
					// The account code is taken from column 11, falling back to column 3 when
					// column 11 is empty.
					if(kmdm == "") kmdm = GetRecorderString(dr1,3);
					string ywms = GetRecorderString(dr1,2);
					string xmlb = GetRecorderString(dr1,7);
					string xm = GetRecorderString(dr1,6);
					double jdje = dr1.GetDouble(9);
					int fx = 0;
					// fx is 1 for 收入 details and 0 for all others.
					if(xmlb == "收入")
						fx = 1;

					
					sql = " select dfkm from " + str_t_kmdz +	//用友科目定义
							@" where xmlb='" + EscapeSqlText(xmlb) + "' and kmdm = '" + EscapeSqlText(ywms) + "' and xm = '" + EscapeSqlText(xm) + "'";
					string kmmc = GetSingValue(sql);

					sql = @" insert into " + TaoMingCheng + @"_pzgl_d values('',"+nMzh+",'"+EscapeSqlText(kmdm)+"','"+EscapeSqlText(ywms)+"','"+EscapeSqlText(kmmc)+"',"+kjfl+","+bzCount+","+fx+",0,0,"+jdje+",0,0,'','','',"+kjn+","+kjy+")" ;
					ExecuteSQL(sql,conn ,tran);

					bzCount++;
				}
				conn1.Close();
			    // Commit happens only after every detail is written. Any exception in the loop
			    // rolls back all voucher headers and details written in this run.
			    tran.Commit();
				MessageBox.Show("凭证转账完成");
			}
			catch
			{
				if(tran != null)
					tran.Rollback();
			}
			conn.Close();
		}
	}
}
