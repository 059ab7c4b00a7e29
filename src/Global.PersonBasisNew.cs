/*
 * Builds per-person allocation-basis rows and runs the department-level auxiliary cost allocation
 * by composing SQL text that ExecuteSQL, GetSingValue and GetReaders run against the database. The
 * three Get_fpyj_special_* methods read one basis's lx, ryfl and tj settings from str_t_fpyj and
 * turn ryfl into a CBFL filter. They then append (basis, project, centre, person, amount) rows to
 * str_rt_fpR_gzl: the sr variant sums income per person, and the rs variants count heads or weight
 * them by sfcy*jsxs. ProcessZC_FZCB_K gathers per-project, per-centre basis values in
 * str_rt_fpK_FZ, turns them into ratios, writes those back to str_rt_K_FZ and multiplies them into
 * sj. The shared flag m_bKNZY switches every basis query to participation data filtered on knzy =
 * 1.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections;
using DevExpress.Data;
using DevExpress.XtraEditors;
using DevExpress.XtraBars;
using DevExpress.XtraGrid;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;
using Microsoft.Office.Interop.Owc11;
using System.Text;
using System.Net.NetworkInformation;
using System.Management;


namespace VELRETRO
{
	public partial class Global
	{
		/// <summary>
		/// Doubles each single quote so a value can sit inside a '...' SQL literal, for example
		/// O'Neil becomes O''Neil. A null passes through unchanged.
		/// </summary>
		static string EscapeSqlLiteral(string value)
		{
			return value == null ? value : value.Replace("'", "''");
		}

		/// <summary>
		/// Appends income-based amounts per person for basis fpyj to str_rt_fpR_gzl, but only when
		/// the basis lx is "个人分配依据". Other types write nothing. The method returns true on every
		/// path.
		/// </summary>
		static bool Get_fpyj_special_sr_R_NEW(string fpyj)
		{
			bool flag = true;
			string strSql = null;
		
			// All three settings come from the same str_t_fpyj row, each fetched with its own
			// lookup keyed by bm.
			string lx = GetSingValue(" select lx from "+ str_t_fpyj +" where bm='" + EscapeSqlLiteral(fpyj) + "'");
			string ryfl = GetSingValue(" select ryfl from " + str_t_fpyj + " where bm='" + EscapeSqlLiteral(fpyj) + "'");
			string tj=GetSingValue(" select tj from " + str_t_fpyj + " where bm='" + EscapeSqlLiteral(fpyj) + "'");

			// The filter starts from the always-false 1=2, so each ryfl code only adds an OR
			// branch. An empty ryfl leaves " where ( 1=2 ) ", which matches no rows and so inserts
			// nothing.
			string strWhere = " where ( 1=2 ";
			string strItem ;

			// ryfl is a comma-separated list of codes. GetCodeFromTextTruncat is passed ryfl by
			// ref and is expected to cut one item off per pass until the string is empty. Each
			// code is then mapped through str_t_sxdy to the CBFL name that the rows are compared
			// against.
			while (ryfl.Length>0)
			{
				strItem = GetCodeFromTextTruncat(ref ryfl, ",");
				strWhere += " or CBFL ='" + GetSingValue(" Select mc from " + str_t_sxdy  + " where dxlx='员工角色' and sxlx='成本分类' and dm='" + EscapeSqlLiteral(strItem) + "'") + "'";
			}
			strWhere += ") ";



			System.Data.OleDb.OleDbConnection cn;
		
			cn = ConnectDB();

			// The branches pick a source based on whether tj contains the "总收入" text, the "净收入"
			// text, or neither. Any tj other than those two texts is read as a project-code list.
			if ( lx == "个人分配依据")
			{
				// Without m_bKNZY, the total and item-list cases take the summed income as it is.
				// Only the net case weights it by the participation table.
				if ( !m_bKNZY )
				{
					if ( tj.IndexOf("参与分配的总收入") !=-1)
					{
						

						// Gives each person's centre code (bm, matched from the centre name) and
						// CBFL, so income rows keyed by centre code and employee number can be
						// filtered on CBFL.
						string sql1 =" select bm ,gh,a.cbfl from " + str_t_rydy +  " a left outer join " + str_t_zrzx + " b on a.zrzx=b.mc " ;
						
						strSql = " select zrzx,rygh, sum(sj) as sumsj from " + str_t_sr_R + " group by zrzx,rygh ";

						// Income is summed per (zrzx, rygh) before the join. Each person therefore
						// contributes one row, and people without a personnel match get a null
						// cbfl and drop out of the CBFL filter.
						strSql = "select zrzx,rygh,sumsj,cbfl from (" + strSql + ") as c left outer join (" + sql1 + ") as d  on d.bm =c.zrzx and d.gh = c.rygh " ;
						strSql = "select rygh, sumsj,'' xm_bm,zrzx from (" + strSql  + ") as e  " + strWhere;
					}
					else if ( tj.IndexOf("参与分配的净收入")  != -1 )
					{
					
						string sql1 =" select bm ,gh,a.cbfl from " + str_t_rydy +  " a left outer join " + str_t_zrzx + " b on a.zrzx=b.mc " ;
						

						strSql = " select zrzx,rygh, sum(sj) as sumsj from " + str_t_sr_R + " group by zrzx,rygh ";

						string sql3 = " select * from " + str_t_cyry_zc;
						// The left join to str_t_cyry_zc supplies sfcy, jsxs and the project code
						// xm_bm for each person in a centre. A person with no row there gets null
						// factors.
						strSql = "select zrzx,rygh,sumsj,cbfl,sfcy,jsxs,xm_bm from (" + strSql + ") as c left outer join (" + sql1 + ") as d  on d.bm =c.zrzx and d.gh = c.rygh " 
							+ "left join (" + sql3 + ") as cc on cc.zrzx_bm =c.zrzx and cc.ry_gh = c.rygh ";
	
						// Net income is income × sfcy × jsxs. For example, 5000 with sfcy 1 and
						// jsxs 0.8 gives 4000. Null factors make the amount null.
						strSql = "select rygh,sumsj*sfcy*jsxs as sumsj,xm_bm,zrzx from (" + strSql + ") as e " + strWhere;
					}
					else
					{
						// tj is taken as a ';'-separated item list ending in one trailing
						// character that is cut off, e.g. "A;B;" gives 'A','B'. An empty tj gives
						// no item.
						string t1 = tj.Length > 0 ? tj.Substring (0, tj.Length-1) : tj;
						string[] tjItem = t1.Split(';');
						string tt = " (" ;
						for ( int i = 0; i < tjItem.Length; i++ )
						{
							tt = tt + "'" + EscapeSqlLiteral(tjItem[i]) + "'," ;
						}
						// The closing '' keeps the IN list valid even when tj yields no items. For
						// "A;B;" the list is ('A','B','').
						tt += "'')";


						string sql1 =" select bm ,gh,a.cbfl from " + str_t_rydy +  " a left outer join " + str_t_zrzx + " b on a.zrzx=b.mc " ;
						
						// In the item-list case income is read from str_t_hssj_R instead: only
						// rows of type '收入' whose xmbm is in the list are summed.
						strSql = " select zrzx,rygh, sum(sj) as sumsj from " + str_t_hssj_R + " where xmbm in " + tt + " and type='收入' group by zrzx,rygh ";

						strSql = "select zrzx,rygh,sumsj,cbfl from (" + strSql + ") as c left outer join (" + sql1 + ") as d  on d.bm =c.zrzx and d.gh = c.rygh " ;
						strSql = "select rygh, sumsj,'' xm_bm,zrzx from (" + strSql  + ") as e  " + strWhere;
					}
				}
				else
				{
					if ( tj.IndexOf("参与分配的总收入") != -1 )
					{
						

						string sql1 =" select bm ,gh,a.cbfl from " + str_t_rydy +  " a left outer join " + str_t_zrzx + " b on a.zrzx=b.mc " ;
						
						strSql = " select zrzx,rygh, sum(sj) as sumsj from " + str_t_sr_R + " group by zrzx,rygh ";

						string sql3 = " select * from " + str_t_cyry_zc;
						strSql = "select zrzx,rygh,sumsj,cbfl,sfcy,jsxs,knzy,xm_bm from (" + strSql + ") as c left outer join (" + sql1 + ") as d  on d.bm =c.zrzx and d.gh = c.rygh " 
							+ "left join (" + sql3 + ") as cc on cc.zrzx_bm =c.zrzx and cc.ry_gh = c.rygh ";
	
						// With m_bKNZY set, even the total-income case is weighted by sfcy*jsxs,
						// and only participation rows with knzy = 1 are kept.
						strSql = "select rygh,sumsj*sfcy*jsxs as sumsj,xm_bm,zrzx from (" + strSql + ") as e " + strWhere
							+ "   and knzy =1"  ;
					}
					else if ( tj.IndexOf("参与分配的净收入") != -1  )
					{
						

						string sql1 =" select bm ,gh,a.cbfl from " + str_t_rydy +  " a left outer join " + str_t_zrzx + " b on a.zrzx=b.mc " ;
						
						strSql = " select zrzx,rygh, sum(sj) as sumsj from " + str_t_sr_R + " group by zrzx,rygh ";

						string sql3 = " select * from " + str_t_cyry_zc;
						strSql = "select zrzx,rygh,sumsj,cbfl,sfcy,jsxs,knzy,xm_bm from (" + strSql + ") as c left outer join (" + sql1 + ") as d  on d.bm =c.zrzx and d.gh = c.rygh " 
							+ "left join (" + sql3 + ") as cc on cc.zrzx_bm =c.zrzx and cc.ry_gh = c.rygh ";
	
						strSql = "select rygh,sumsj*sfcy*jsxs as sumsj,xm_bm,zrzx from (" + strSql + ") as e " + strWhere
							+ "   and knzy =1"  ;
					}
					else
					{
						string t1 = tj.Length > 0 ? tj.Substring (0, tj.Length-1) : tj;
						string[] tjItem = t1.Split(';');
						string tt = " (" ;
						for ( int i = 0; i < tjItem.Length; i++ )
						{
							tt = tt + "'" + EscapeSqlLiteral(tjItem[i]) + "'," ;
						}
						tt += "'')";


						string sql1 =" select bm ,gh,a.cbfl from " + str_t_rydy +  " a left outer join " + str_t_zrzx + " b on a.zrzx=b.mc " ;
						
						strSql = " select zrzx,rygh, sum(sj) as sumsj from " + str_t_hssj_R + " where xmbm in " + tt + " and type='收入' group by zrzx,rygh ";
						string sql3 = " select * from " + str_t_cyry_zc;
						strSql = "select zrzx,rygh,sumsj,cbfl,sfcy,jsxs,knzy,xm_bm from (" + strSql + ") as c left outer join (" + sql1 + ") as d  on d.bm =c.zrzx and d.gh = c.rygh " 
							+ "left join (" + sql3 + ") as cc on cc.zrzx_bm =c.zrzx and cc.ry_gh = c.rygh ";
	
						strSql = "select rygh,sumsj*sfcy*jsxs as sumsj,xm_bm,zrzx from (" + strSql + ") as e " + strWhere
							+ "   and knzy =1"  ;
					}
				}

			
				// The columns are inserted in the order basis code, project code, centre, person,
				// amount. The in-query aliases (fpyj, sl) do not matter, because the insert is
				// positional.
				strSql = " insert into " + str_rt_fpR_gzl + " select '" + EscapeSqlLiteral(fpyj) +
					"',xm_bm fpyj,zrzx,rygh, sumsj sl from (" + strSql + ") as a " ;

				ExecuteSQL(strSql );
			}

			cn.Close();
			
			return flag;
		
		}

		/// <summary>
		/// Headcount version of the income method. For a "个人分配依据" basis it appends a per-person
		/// weight rs to str_rt_fpR_gzl.
		/// </summary>
		static bool Get_fpyj_special_rs_R_NEW(string fpyj)
		{
		
			bool flag = true;
			string strSql = null;

			
			string lx = GetSingValue(" select lx from "+ str_t_fpyj +" where bm='" + EscapeSqlLiteral(fpyj) + "'");
			string ryfl = GetSingValue(" select ryfl from " + str_t_fpyj + " where bm='" + EscapeSqlLiteral(fpyj) + "'");
			string tj=GetSingValue(" select tj from " + str_t_fpyj + " where bm='" + EscapeSqlLiteral(fpyj) + "'");

			string strWhere = " where ( 1=2 ";
			string strItem ;

			while (ryfl.Length>0)
			{
				strItem = GetCodeFromTextTruncat(ref ryfl, ",");
				strWhere += " or CBFL ='" + GetSingValue(" Select mc from " + str_t_sxdy + " where dxlx='员工角色' and sxlx='成本分类' and dm='" + EscapeSqlLiteral(strItem) + "'") + "'";
			}
			strWhere += ") ";


			System.Data.OleDb.OleDbConnection cn;
			cn = ConnectDB();

			if ( lx == "个人分配依据")
			{
				if (!m_bKNZY )
				{
					// The "总" test runs before the "净" test, so a tj containing both characters
					// takes the total branch.
					if ( tj.IndexOf("总") != -1 )
					{
						// In the total case without m_bKNZY, every person in str_t_rydy who passes
						// the CBFL filter counts as 1.0 with an empty project code. The centre
						// name is then turned into its code through str_t_zrzx.
						strSql =" ( select zrzx , gh  from " + str_t_rydy +  strWhere + "  ) as b "  ;
						
						strSql = " select gh ry_gh, cast(1.0 as float)as rs,'' xm_bm,a.bm zrzx from " + strSql + " left outer join " 
							+ str_t_zrzx + " a on b.zrzx=a.mc  " ;
					}
					else if ( tj.IndexOf("净") != -1 )
					{
						string sql1 =" select bm ,gh,a.cbfl from " + str_t_rydy +  " a left outer join " + str_t_zrzx + " b on a.zrzx=b.mc " ;
						// In the net case, weights come from str_t_cyry_zc as sfcy × jsxs. sfcy is
						// cast to float so the product does not use integer arithmetic. For
						// example, sfcy 1 and jsxs 0.5 give rs 0.5.
						strSql =" ( select zrzx_bm as zrzx,ry_gh,xm_bm, cast(sfcy as float) *jsxs as rs from " 
							+ str_t_cyry_zc + " aa left outer join (" + sql1 + ") as bb on aa.zrzx_bm=bb.bm and aa.ry_gh=bb.gh " 
							+ strWhere + "   ) as b "  ;							
						
						strSql = " select ry_gh, b.rs as rs, xm_bm ,zrzx from " + strSql + " left outer join " 
							+ str_t_zrzx + " a on b.zrzx=a.bm  " ;
					}
				}
				else
				{
					if ( tj.IndexOf("总") != -1 )
					{

						
						string sql1 =" select bm ,gh,a.cbfl from " + str_t_rydy +  " a left outer join " + str_t_zrzx + " b on a.zrzx=b.mc " ;
						// With m_bKNZY set, both the total and net cases read the participation
						// table and keep only knzy = 1 rows, so the two branches build the same
						// query.
						strSql =" ( select zrzx_bm as zrzx,ry_gh,xm_bm, cast(sfcy as float) *jsxs as rs,knzy from " 
							+ str_t_cyry_zc + " aa left outer join (" + sql1 + ") as bb on aa.zrzx_bm=bb.bm and aa.ry_gh=bb.gh " 
							+ strWhere + "    ) as b "  ;							
						
						strSql = " select ry_gh, b.rs as rs , xm_bm,zrzx from " + strSql + " left outer join " 
							+ str_t_zrzx + " a on b.zrzx=a.bm where knzy =1"  ;
					}
					else if ( tj.IndexOf("净") != -1 )
					{
						string sql1 =" select bm ,gh,a.cbfl from " + str_t_rydy +  " a left outer join " + str_t_zrzx + " b on a.zrzx=b.mc " ;
						strSql =" ( select zrzx_bm as zrzx,ry_gh,xm_bm, cast(sfcy as float) *jsxs as rs,knzy from " 
							+ str_t_cyry_zc + " aa left outer join (" + sql1 + ") as bb on aa.zrzx_bm=bb.bm and aa.ry_gh=bb.gh " 
							+ strWhere + "    ) as b "  ;							
						
						strSql = " select ry_gh, b.rs as rs, xm_bm,zrzx from " + strSql + " left outer join " 
							+ str_t_zrzx + " a on b.zrzx=a.bm where knzy =1" ;
					}
				}
			
				// Rows whose centre code is null are dropped here; in the total case that happens
				// when the person's centre name has no match in str_t_zrzx.
				strSql = " insert into " + str_rt_fpR_gzl + " select '" + EscapeSqlLiteral(fpyj) +
					"',xm_bm, zrzx ,ry_gh,rs from (" + strSql + ")as a where zrzx is not null" ;

				
				ExecuteSQL(strSql );
			}

			cn.Close();
			
			return flag;
		}

		/// <summary>
		/// Same as Get_fpyj_special_rs_R_NEW, except the participation rows come from the table
		/// named by cyry_fz and the project code is taken from fzks_bm.
		/// </summary>
		static bool Get_fpyj_special_rs_R_FZ_NEW(string fpyj, string cyry_fz )
		{

			bool flag = true;
			string strSql = null;


			string lx = GetSingValue(" select lx from "+ str_t_fpyj +" where bm='" + EscapeSqlLiteral(fpyj) + "'");
			string ryfl = GetSingValue(" select ryfl from " + str_t_fpyj + " where bm='" + EscapeSqlLiteral(fpyj) + "'");
			string tj=GetSingValue(" select tj from " + str_t_fpyj + " where bm='" + EscapeSqlLiteral(fpyj) + "'");

			string strWhere = " where ( 1=2 ";
			string strItem ;

			while (ryfl.Length>0)
			{
				strItem = GetCodeFromTextTruncat(ref ryfl, ",");
				strWhere += " or CBFL ='" + GetSingValue(" Select mc from " + str_t_sxdy + " where dxlx='员工角色' and sxlx='成本分类' and dm='" + EscapeSqlLiteral(strItem) + "'") + "'";
			}
			strWhere += ") ";


			System.Data.OleDb.OleDbConnection cn;
			cn = ConnectDB();

			if ( lx == "个人分配依据")
			{
				if (!m_bKNZY )
				{
					if ( tj.IndexOf("总") != -1 )
					{
						strSql =" ( select zrzx , gh  from " + str_t_rydy +  strWhere + "  ) as b "  ;
						
						strSql = " select gh ry_gh, cast(1.0 as float)as rs,'' xm_bm,a.bm zrzx from " + strSql + " left outer join " 
							+ str_t_zrzx + " a on b.zrzx=a.mc  " ;
					}
					else if ( tj.IndexOf("净") != -1 )
					{
						string sql1 =" select bm ,gh,a.cbfl from " + str_t_rydy +  " a left outer join " + str_t_zrzx + " b on a.zrzx=b.mc " ;
						// cyry_fz is concatenated into the SQL as a table name, so it must name a
						// table that has zrzx_bm, ry_gh, fzks_bm, sfcy, jsxs and, when m_bKNZY is
						// set, knzy.
						strSql =" ( select zrzx_bm as zrzx,ry_gh,fzks_bm xm_bm, cast(sfcy as float) *jsxs as rs from " 
							+ cyry_fz + " aa left outer join (" + sql1 + ") as bb on aa.zrzx_bm=bb.bm and aa.ry_gh=bb.gh " 
							+ strWhere + "   ) as b "  ;							
						
						strSql = " select ry_gh, b.rs as rs, xm_bm ,zrzx from " + strSql + " left outer join " 
							+ str_t_zrzx + " a on b.zrzx=a.bm  " ;
					}
				}
				else
				{
					if ( tj.IndexOf("总") != -1 )
					{

						
						string sql1 =" select bm ,gh,a.cbfl from " + str_t_rydy +  " a left outer join " + str_t_zrzx + " b on a.zrzx=b.mc " ;
						strSql =" ( select zrzx_bm as zrzx,ry_gh,fzks_bm xm_bm, cast(sfcy as float) *jsxs as rs,knzy from " 
							+ cyry_fz + " aa left outer join (" + sql1 + ") as bb on aa.zrzx_bm=bb.bm and aa.ry_gh=bb.gh " 
							+ strWhere + "    ) as b "  ;							
						
						strSql = " select ry_gh, b.rs as rs , xm_bm,zrzx from " + strSql + " left outer join " 
							+ str_t_zrzx + " a on b.zrzx=a.bm where knzy =1"  ;
					}
					else if ( tj.IndexOf("净") != -1 )
					{
						string sql1 =" select bm ,gh,a.cbfl from " + str_t_rydy +  " a left outer join " + str_t_zrzx + " b on a.zrzx=b.mc " ;
						strSql =" ( select zrzx_bm as zrzx,ry_gh,fzks_bm xm_bm, cast(sfcy as float) *jsxs as rs,knzy from " 
							+ cyry_fz + " aa left outer join (" + sql1 + ") as bb on aa.zrzx_bm=bb.bm and aa.ry_gh=bb.gh " 
							+ strWhere + "    ) as b "  ;							
						
						strSql = " select ry_gh, b.rs as rs, xm_bm,zrzx from " + strSql + " left outer join " 
							+ str_t_zrzx + " a on b.zrzx=a.bm where knzy =1" ;
					}
				}
			
				// Unlike the non-FZ variant, this insert has no zrzx filter, so rows with a null
				// centre code are inserted too.
				strSql = " insert into " + str_rt_fpR_gzl + " select '" + EscapeSqlLiteral(fpyj) +
					"',xm_bm, zrzx ,ry_gh,rs from (" + strSql + ")as a " ;

				ExecuteSQL(strSql );
			}

			cn.Close();
			
			return flag;
		}












		/// <summary>
		/// Allocates the department-level auxiliary costs held in str_rt_K_FZ and reports progress
		/// through dPro. It returns false, after listing the projects, when some project has source
		/// data but no basis ratio; otherwise it returns true.
		/// </summary>
		static bool ProcessZC_FZCB_K(FormProgressNew dPro )
		{
			//1.根据分配依据明细表的XMBM，ZRZX，fpyj 以及FPYJBL，
			//	求出项目在各个责任中心上的FPYJBL，并保存在中间表中
			//2.求出各个责任中心上的分配依据数据
				//2.1工作量
				//2.2金额数
			//3.按照项目，按照比例，将"数"摊派到每一个责任中心
		
			string log = "";
			string strSql = "";

			// m_strFpyjZCLX is shared state set before the basis helpers run; "辅助" marks this run
			// as auxiliary cost.
			m_strFpyjZCLX = "辅助";

			System.Data.OleDb.OleDbConnection cn;
			cn = ConnectDB();

			//**************************
			// 已单独处理的分配依据在此处理
			// 个人分配依据
			// 算数分配依据
			//**************************
			GetFPYJLX("科室分配依据");

			// The department-level basis rows are built first, with str_t_cyry_fz as the
			// participation table. They land in the tables read below, for example str_rt_fpK_gzl.
			Get_fpyj_special_NEW("科室",  str_t_cyry_fz);

			log  = "正在处理【科级】辅助成本\n";
			log += "处理分配依据......";
			dPro.ShowText (log );

			
			// *****************************************
			// 求出项目在各个职能部门上的分配依据，保存在临时表中
			// *****************************************

			string tmpFPYJ_XM = GetTempTableName() + "_fpyj " ;
			
			// Collects each project's basis codes and ratios for this run (zc_bh = str_zc, type
			// '辅助', scope '科室'). bl is stored as a percentage, so 25 becomes 0.25. DISTINCT keeps
			// each project/basis pair once even though str_rt_K_FZ has one row per centre.
			strSql = "SELECT distinct  " + str_rt_K_FZ + ".XMBM, "
					+ str_t_fpyjbl + ".FPYJ_BM, bl/100 fpyjbl into " + tmpFPYJ_XM
					+ " FROM " + str_rt_K_FZ + " LEFT OUTER JOIN " + str_t_fpyjbl
					+ " ON " + str_rt_K_FZ + ".XMBM = " + str_t_fpyjbl + ".xm_BM   WHERE ("
					+ str_t_fpyjbl + ".BL IS NOT NULL and zc_bh='" + str_zc + "' and ZC_LX='辅助' and fpfw ='科室' )";

			ExecuteSQL(strSql );
			
			// *****************************************
			// 求出项目在每个责任中心的分配依据值，存放到临时表中tempgzl
			// *****************************************
			string tmpGZL;
			tmpGZL = GetTempTableName() + "_gzl " ;
			// Sums the '支出分配依据' values per basis code, centre and bgly. These become the raw
			// values yssj that the ratios are later scaled by.
			strSql = " select xmbm fpyj,zrzx,bgly,sum(sj) yssj into " + tmpGZL  
				+ " from " + str_t_hssj_K 
				+ " where  type = '支出分配依据'" + " group by xmbm,zrzx,bgly ";
			ExecuteSQL(strSql );

			
			// Pairs every project with every centre that has a value for one of its bases, and
			// starts zs at 0 for CalcuZS to fill.
			strSql = " insert into " + str_rt_fpK_FZ 
				+ " select  a.xmbm,b.zrzx,a.fpyj_bm fpyj, yssj,0.0 as zs, fpyjbl,bgly from " 
				+ tmpFPYJ_XM + " a , " + tmpGZL + " b where a.fpyj_bm=b.fpyj " ;
			ExecuteSQL(strSql );


			// **********************************
			// 分配依据是科级非工作量/受益量分配依据时，处理源数
			// **********************************

		
			string fpyj_bm;
			string xmbm;
			double fpyjbl;

			strSql = "select * from " + tmpFPYJ_XM ;

			System.Data.OleDb.OleDbDataReader dr=null;
			GetReaders(strSql, ref cn, ref dr);
			
			try
			{
				while (dr.Read())
				{
					xmbm = dr.GetString(0);
					fpyj_bm = dr.GetString(1);
					fpyjbl = GetRecorderDouble(dr, 2);

					string lx;
					// Every basis code in the temp table must have an entry in m_htFPYJ_lx. A
					// missing key gives null, and ToString then throws, which the OleDbException
					// handler does not catch.
					lx = m_htFPYJ_lx[fpyj_bm].ToString();
					if ( lx != "按工作(受益)量分配")
					{
						// For bases not measured by workload, values come from the rows just built
						// in str_rt_fpK_gzl. A row with an empty xmbm applies to every project;
						// otherwise it must match this project. '##' fills bgly.
						strSql = " insert into " + str_rt_fpK_FZ
							+ " select '" + EscapeSqlLiteral(xmbm) + "',zrzx,'" + EscapeSqlLiteral(fpyj_bm) + "',sl yssj,0.0 zs," + fpyjbl.ToString()
							+ ",'##' from " + str_rt_fpK_gzl 
							+ " where fpyj='" + EscapeSqlLiteral(fpyj_bm) + "' and (xmbm='' or xmbm='" + EscapeSqlLiteral(xmbm) + "')";
						ExecuteSQL(strSql );

					}
				}
			}
			catch (System.Data.OleDb.OleDbException ex)
			{
				ShowSqlError(ex);
			}
			finally
			{
				dr.Close();
			}
			// ***********************************
			// 删除临时表
			// ***********************************
			strSql = " drop table " + tmpFPYJ_XM;
			// Both temp tables must be dropped here because tmpFPYJ_XM is recreated with SELECT
			// INTO further down, and that would fail if the table still existed.
			ExecuteSQL(strSql );
			strSql = " drop table " + tmpGZL;
			ExecuteSQL(strSql );

			
			//*******************
			//删除非本责任中心参与项目
			//*******************
			strSql = " delete from " + str_rt_fpK_FZ + " where xmbm+zrzx not in ( select xm+zrzx from tb" 
				+ m_strZT + m_strDate + "_cyks where lx='间接成本')" ;

			// Keeps only project/centre pairs listed as '间接成本' in the period's _cyks table. The
			// pair is matched on the concatenated text xmbm+zrzx.
			ExecuteSQL(strSql);


			log  = "正在处理【科级】辅助成本\n";
			log += "计算分配系数......";
			dPro.ShowText (log );

			// CalcuZS fills zs in str_rt_fpK_FZ, which is used as the divisor next.
			CalcuZS(str_rt_fpK_FZ, "K");


			// Scales each ratio by the centre's share: yssj 30, zs 120 and fpyjbl 0.5 give 0.125.
			// Rows with zs null or near zero keep their unscaled fpyjbl instead of dividing by
			// zero.
			strSql = " update " + str_rt_fpK_FZ + " set fpyjbl = yssj / zs*fpyjbl where zs is not null and zs > 1e-10 ";
			ExecuteSQL(strSql );


			// **********************************************
			// 将分配依据比例存放到RT_FPK_FZ，作为返回结果依据
			// 因为存放到RT_FPK_FZ中的项目名是二级项目名，因此需要将分配依据比例还原成一级
			// **********************************************
			strSql = " select xmbm,zrzx,sum(fpyjbl) fpyjbl into " + tmpFPYJ_XM 
				+ " from " + str_rt_fpK_FZ
				+ " group by xmbm,zrzx ";
			// Adds the ratios of all bases of a project per centre, for example 0.125 + 0.1 =
			// 0.225. This gives one ratio per project and centre for str_rt_K_FZ.
			ExecuteSQL(strSql );

			// Centres with no matching row keep their old fpyjbl; the next update then turns any
			// null into 0.
			strSql = " update " + str_rt_K_FZ + " set fpyjbl= b.fpyjbl from " + str_rt_K_FZ + " a, " + tmpFPYJ_XM +
				" b where a.zrzx=b.zrzx and a.xmbm=b.xmbm " ;
			ExecuteSQL(strSql );

			strSql = strSql = " update " + str_rt_K_FZ + " set fpyjbl =0 where fpyjbl is null " ;
			ExecuteSQL(strSql );

			//检查项目是否有分配依据数据
			ArrayList alError = new ArrayList();

			strSql = " select xmbm, sum(yssj) as sumyssj,sum( fpyjbl) as sumbl from " + str_rt_K_FZ + " group by xmbm ";

			// Flags a project whose source amount exceeds 1e-5 while its ratios sum to less than
			// 1e-10, because its cost would be allocated to nobody.
			strSql = " select xmbm from (" + strSql + ") as b where sumyssj > 1e-5 and sumbl <1e-10 ";

			dr = null;
			GetReaders(strSql, ref cn, ref dr);
			
			try
			{
				while (dr.Read())
				{
					xmbm = dr.GetString(0);
					alError.Add(xmbm);
				}
			}
			catch (System.Data.OleDb.OleDbException ex)
			{
				ShowSqlError(ex);
			}
			finally
			{
				dr.Close();
			}

			// When any project is flagged, the method stops before sj is written and returns false
			// after listing the projects.
			if ( alError.Count>0 )
			{
				dPro.ShowText("下列项目:没有责任中心分配依据,数据不能分配:\n" );
				for ( int i=0; i<alError.Count; i++ )
				{
					dPro.ShowText (alError[i].ToString() );
				}

				cn.Close();
				return false;
			}



			log  = "正在处理【科级】辅助成本\n";
			log += "计算分配数据......";
			dPro.ShowText (log );

			// Each centre's amount is the project's source amount times its ratio: yssj 1000 with
			// fpyjbl 0.225 gives sj 225.
			strSql = " update " + str_rt_K_FZ + " set sj = yssj *1*fpyjbl ";
			ExecuteSQL(strSql );

			log  = "正在处理【科级】辅助成本\n";
			log += "调整数据小数精度......";
			dPro.ShowText (log );
		
			// Runs only after sj has been written, so the adjustment the progress text announces
			// works on the final amounts.
			Process_XSJD_K(str_rt_K_FZ );

			cn.Close();
			
			return true;
		}



	}
}
