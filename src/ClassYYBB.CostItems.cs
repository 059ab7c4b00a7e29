/*
 * Builds the cost amounts for one budget item. It works out which source item codes and which
 * departments or persons the item covers, sums the matching monthly source data into a scratch
 * table, and writes per-department or per-person totals into the shared result table. The item's
 * own formula lines give the code set, and the rule list decides which departments and persons
 * take the amounts. Temporary tables are tracked in saTemptableCreated, so the scratch table of
 * source months and the result table are created once and then reused. Rows a rule consumes are
 * zeroed so a later rule cannot take them again. Setup and formula errors are reported through
 * progress, when given, and make the method return false.
 */
using System;
using System.Collections;


namespace VELRETRO
{
	public partial class ClassYYBB 
	{
		private static bool CBXM( string xmbm , string stype , FormProgressNew progress , ArrayList saGJGZ ,string m_strFPFS, string date)
		{
			// A trailing "_Z" marker is split off so the bare code is used for lookups in the
			// definition tables, while xmbm + strZF (e.g. "A01_Z") stays the key used in rules and
			// result rows.
			string strZF = "";
			if (xmbm.IndexOf("_Z") != -1)
			{
				strZF = "_Z";
				xmbm = xmbm.Substring(0,xmbm.IndexOf("_Z"));
			}

			// The setting names the data source segment that is embedded in every monthly table
			// name built further down; without it no source table can be found, so the method
			// stops here.
			string tb = Global.GetSingValue(" select sj from tbyyjbxx_zt where zt = '" + Global.m_strZT + "' and  mc = '预算经营数据来源'");
			if (tb == "")
			{
				if ( progress != null )progress.ShowText("#########错误: 没有设置预算经营数据来源");
				return false;
			}


			string str , s , s1 ;
			ArrayList saLine;
			string[] saTmp;
			int i , j ;

			string lv , vt ;



			// Reads the item's type 'Y' formula lines in line order; each line either selects
			// codes by a /L.../V level expression or lists codes separated by commas.
			str = " select gs from " + Global.str_ys_yszbdy + " where bm='" + xmbm.Replace("'", "''") + "' and type='Y' order by line";
			saLine = new ArrayList();
			Global.FillArrayList1( saLine , str);
			// tb_cbxm holds the set of source item codes this item draws from; its primary key
			// keeps each code at most once.
			string tb_cbxm = Global.GetTempTableName() + "_cbxm";
			str = " create table " + tb_cbxm + " (xmbm varchar(50) primary key (xmbm) )";
			Global.ExecuteSQL( str );
			// With no formula lines the item takes every code of the list matching its data type:
			// the income list for types starting with 0 or 1, the expense list for 2, and the
			// allocation basis list for "5".
			if ( saLine.Count == 0 ) 
			{
				if ( stype[0] == '0' || stype[0] == '1')str = " insert into " + tb_cbxm + " select dm from " + Global.str_t_sr_xm;
				else if ( stype[0] == '2')str = " insert into " + tb_cbxm + " select dm from " + Global.str_t_zc_xm;
				else if (stype == "5") str = " insert into " + tb_cbxm + " select dm from " + Global.str_t_fpyj;
				Global.ExecuteSQL( str );
			}
			else
			{
				for( i = 0 ; i<saLine.Count ; i++ )
				{	
					s = saLine[i].ToString();
					s = s.Trim();
					if ( s == "" )continue;
					// A full-width exclamation mark is normalised first so text after either form
					// of "!" is cut off as a remark, e.g. "101,102 !old" becomes "101,102".
					s = s.Replace("！","!");
					if (s.IndexOf("!")!= -1 )s = s.Substring(0,s.IndexOf("!"));
					s = s.Trim();
					if ( s == "" )continue;
					if ( progress != null )progress.ShowText( "    处理:" + s );
					// Lower-case switches are upper-cased so the /L test and GetLV see one form.
					s = s.Replace("/l","/L");
					s = s.Replace("/v","/V");
					if ( s.IndexOf("/L")!= -1 )
					{
						
						lv = "" ;	vt = "";
						// GetLV splits the expression into its level and value parts; a /L without
						// a /V part cannot form a condition.
						Global.GetLV( s , ref lv , ref vt );
						if ( vt == "" )
						{
							if ( progress != null )progress.ShowText("*****错误:公式中缺少 /V");
							return false ;
						}
						if ( stype[0]=='2' ) str = Global.GetSubSql( "支出项目" , lv , vt , "" );
						else if ( stype[0]=='0' || stype[0]=='1' ) str = Global.GetSubSql( "收入项目" , lv , vt , "" );
						else if ( stype == "5") str = Global.GetSubSql( "分配依据" , lv , vt , "" );
						else continue;
						
						// A condition equal to "(1=1" is treated as GetSubSql not supporting this
						// category, and processing stops rather than taking every code.
						if ( str.Trim() == "(1=1" )
						{
							if ( progress != null )progress.ShowText("*****错误:该类型没有被支持,请与我联系");
							return false ;
						}
						if ( stype[0]=='0' || stype[0]=='1')
							str  =" insert into " + tb_cbxm + " select dm from " + Global.str_t_sr_xm +" where  " + str ;
						else if ( stype[0]=='2' )
							str  =" insert into " + tb_cbxm + " select dm from " + Global.str_t_zc_xm +" where  " + str ;
						else if ( stype == "5")
							str = " insert into " + tb_cbxm + " select dm from " + Global.str_t_fpyj +" where  " + str ;

						Global.ExecuteSQL( str );
					}
					else 
					{
						saTmp = s.Split( ',' );
						{
							for ( j = 0 ; j<saTmp.Length ; j++ )
							{
								s1 = saTmp[j].ToString();
								s1 = s1.Trim();
								if ( s1 == "")continue ;
								// Each listed code is deleted before it is inserted, so a code
								// named on two lines, or already added by a /L line, does not
								// violate the primary key.
								str = " delete from " + tb_cbxm + " where xmbm ='" + s1.Replace("'", "''") + "'";
								Global.ExecuteSQL( str );
								str = " insert into " + tb_cbxm + " values('" + s1.Replace("'", "''") + "')";
								Global.ExecuteSQL( str );
							}
						}
					}
				}
			}
			
			string tb_tbkd = Global.GetTempTableName() + "_tbkd";
			bool boo = false ;
			bool resultCleared = false ;
			// Checks whether any rule in the list already targets this item, suffix included.
			for( i = 0 ; i<saGJGZ.Count ; i++ )
			{
				s = saGJGZ[i].ToString();
				if ( Global.IsRuleFor( s , xmbm +strZF ) )boo = true;
			}
			// Without one, a bare rule for this item is appended to the caller's list, so the loop
			// below always has a rule to run for it.
			if (!boo) saGJGZ.Add("/X" + xmbm +strZF +";=");
			// Every rule is visited, not just this item's: rules of other items of the same data
			// type remove codes from tb_cbxm through /H as they are met in list order.
			for( i = 0 ; i<saGJGZ.Count ; i++ )
			{
				s = saGJGZ[i].ToString();
				#region 处理子目公式
				ArrayList saBM = new ArrayList() ; 
				// A rule must name exactly one target item in its /X part; other entries are
				// skipped.
				Global.GetFormulaPart( s , "/X" ,";" , saBM );
				if (saBM.Count  != 1 ) continue ;
				string bm = saBM[0].ToString().Trim();
				if ( bm.IndexOf("_Z")!= -1 )bm = bm.Substring(0,bm.IndexOf("_Z"));
				str = " select sjlx from " + Global.str_ys_yszb + " where bm='" + bm.Replace("'", "''") +"'";
				// Only rules whose target has the same data type (sjlx) as stype are considered,
				// so /H claims of items of another type never touch this code set.
				if ( Global.GetSingValue( str )!= stype ) continue ;
				// For another item's rule, each code prefix listed after /H (up to the next ";")
				// is removed from tb_cbxm with LIKE, e.g. "/H 501,6;" drops every code starting
				// with 501 or with 6, leaving those codes to the other item.
				if ( s.IndexOf("/H") != -1 && bm != xmbm )
				{
					s = s.Substring( s.IndexOf("/H") + 2);
					if ( s.IndexOf(";") != -1)s = s.Substring(0,s.IndexOf(";"));
					s = s.Trim();
					if ( s == "" )continue ;
					string[] ss = s.Split(',');
					for ( j = 0 ; j<ss.GetLength(0) ; j++ )
					{
						s = ss[j].Trim();
						if ( s == "" )continue;
						string s2 = "";
						// GetHisVT reduces each entry to its code part; entries that yield an
						// empty code are skipped.
						Global.GetHisVT(s , ref s , ref s2 );
						if ( s == "" )continue;
						str = " delete from " + tb_cbxm + " where xmbm like '" + s.Replace("'", "''") + "%' " ;
						Global.ExecuteSQL( str );
					}
				}
				// The comparison uses the full code with suffix, so "A01" and "A01_Z" run separate
				// rules although both look up the same formula lines.
				if ( saBM[0].ToString().Trim() != xmbm + strZF )continue;

				string strBGLY = " 1=1 " ;
				// /B restricts source rows by change source; e.g. "/B 1,3;" gives " bgly in
				// ('','1','3')", the leading empty string keeping the list non-empty. Without /B
				// the filter stays " 1=1 ".
				if ( s.IndexOf("/B") != -1 )
				{
					ArrayList sa4 = new ArrayList();
					Global.GetFormulaPart( s , "/B" ,";" , sa4 );
					if ( sa4.Count == 1 )
					{
						//有变更来源
						string bgly = sa4[0].ToString();
						string [] str2 = bgly.Split(',');
						strBGLY = " bgly in (''";
						for ( j = 0 ; j<str2.GetLength(0) ; j++ )strBGLY += ",'" + str2[j].Replace("'", "''") + "'";
						strBGLY += ")";
					}
				}
				// For a four-digit year, d2 is built by appending 1231, so the loop below walks
				// month by month to the year's end; for a single month both bounds are equal and
				// one month is loaded.
				DateTime d1 = Global.s2t(date ) , d2 = Global.s2t( date );
				if (date.Length == 4) d2 = Global.s2t( date + "1231" );
				string yf, tb_hssj_r , tb_hssj_k , tb_sr_r , tb_sr_k , tb_zc_r;
				// The source months are loaded once per call, by the first rule of this item, so
				// later rules draw only on the amounts that earlier rules left.
				bool tbkdLoaded = saTemptableCreated.Contains( tb_tbkd );
				for( DateTime t  = d1 ; t <= d2 && !tbkdLoaded ; t = t.AddMonths(1) )
				{
					yf = t.ToString("yyyyMM");
					string strZB = " 1=1 " ;
					// Monthly tables are named "tb" + data source + yyyyMM + suffix; rows of the
					// _k tables carry no person and get two spaces as rygh.
					tb_hssj_r  = "tb" + tb+ yf + "_hssj_r";
					tb_hssj_k  = "tb" + tb+ yf + "_hssj_k";
					tb_sr_r  = "tb" + tb+ yf + "_sr_r";
					tb_sr_k  = "tb" + tb+ yf + "_sr_k";
					tb_zc_r  = "tb" + tb+ yf + "_zc_r";

					// A month with no _hssj_r table is skipped for every data type, including
					// those that read other tables.
					if (!Global.IsTableExist( tb_hssj_r ) )continue;
					#region 准备数据
					bool boo2 = true;
					// tb_tbkd is created with SELECT INTO the first time it is used, and appended
					// to for the later months.
					if ( !saTemptableCreated.Contains( tb_tbkd) )
					{
						boo2 = false ;
						saTemptableCreated.Add( tb_tbkd);
					}
					// Each data type reads its own source: 0 and 2 take income or expense rows
					// from both _hssj tables, 1 and 3 only _sr_r or _zc_r, 5 allocation-basis
					// types from both _hssj tables, and 8 sums quantity sl from _fycfs into column
					// sj.
					if ( stype=="0" )
					{
						if ( !boo2 )
							str = " select zrzx,rygh,xmbm,sum(sj) sj into " + tb_tbkd + " from " + tb_hssj_r 
								+" with(nolock) where type='收入' and " + strBGLY +" and " + strZB  + " group by zrzx,rygh,xmbm" ;
						else
							str = " insert into " + tb_tbkd + "  select zrzx,rygh,xmbm,sum(sj) sj from " + tb_hssj_r 
								+" with(nolock) where type='收入' and " + strBGLY +" and "+ strZB + " group by zrzx,rygh,xmbm" ;
						Global.ExecuteSQL( str );
						// The rygh value '  ' (two spaces) here matches the department rows added
						// to tb_ry further down.
						str = " insert into " + tb_tbkd + " select zrzx,'  ',xmbm,sum(sj) from " + tb_hssj_k 
							+" with(nolock) where type='收入' and " + strBGLY +"  and "+ strZB + " group by zrzx,xmbm" ;
						Global.ExecuteSQL( str );
					}
					else if ( stype=="2" )
					{
						if ( !boo2 )
							str = " select zrzx,rygh,xmbm,sum(sj) sj into " + tb_tbkd + " from " + tb_hssj_r 
								+" with(nolock) where type='支出' and " + strBGLY +"  and "+ strZB + " group by zrzx,rygh,xmbm";
						else
							str = " insert into " + tb_tbkd + " select zrzx,rygh,xmbm,sum(sj) sj from " + tb_hssj_r 
								+" with(nolock) where type='支出' and " + strBGLY +"  and "+ strZB + " group by zrzx,rygh,xmbm";
						Global.ExecuteSQL( str );
						str = " insert into " + tb_tbkd + " select zrzx,'  ',xmbm,sum(sj) from " + tb_hssj_k 
							+" with(nolock) where type='支出' and " + strBGLY +"  and "+ strZB + " group by zrzx,xmbm";
						Global.ExecuteSQL( str );
					}
					else if ( stype=="1" )
					{
						if ( !boo2 )
							str = " select zrzx,rygh,xmbm,sum(sj) sj into " + tb_tbkd + " from " + tb_sr_r 
								+" with(nolock)  where  " + strBGLY +"  and "+ strZB + "   group by zrzx,rygh,xmbm";
						else
							str = "insert into " + tb_tbkd + " select zrzx,rygh,xmbm,sum(sj) sj  from " + tb_sr_r 
								+" with(nolock)  where  " + strBGLY +"  and "+ strZB + "   group by zrzx,rygh,xmbm";
						Global.ExecuteSQL( str );

					}
					else if ( stype=="3" )
					{
						if ( !boo2 )
							str = " select zrzx,rygh,xmbm,sum(sj) sj into " + tb_tbkd + " from " + tb_zc_r 
								+" with(nolock)  where " + strBGLY +"  and "+ strZB + " group by zrzx,rygh,xmbm";
						else
							str = "insert  into " + tb_tbkd + " select zrzx,rygh,xmbm,sum(sj) sj from " + tb_zc_r 
								+" with(nolock)  where " + strBGLY +"  and "+ strZB + " group by zrzx,rygh,xmbm";
						Global.ExecuteSQL( str );

					}
					else if ( stype == "5")
					{
						if (!boo2)
							str = " select zrzx,rygh,xmbm,sum(sj) sj into " + tb_tbkd + " from " + tb_hssj_r 
								+ " with(nolock) where type like '%分配依据' and " + strBGLY +"  and "+ strZB + " group by zrzx,rygh,xmbm";
						else
							str = " insert into " + tb_tbkd + " select zrzx,rygh,xmbm,sum(sj) sj  from " + tb_hssj_r 
								+ " with(nolock) where type like '%分配依据' and " + strBGLY +"  and "+ strZB + " group by zrzx,rygh,xmbm";
						Global.ExecuteSQL( str );
						str = " insert into " + tb_tbkd + " select zrzx,'  ',xmbm,sum(sj) from " + tb_hssj_k 
							+ " with(nolock) where type like '%分配依据' and " + strBGLY +"   and " + strZB + " group by zrzx,xmbm";
						Global.ExecuteSQL( str );
					}
					else if ( stype == "8")
					{
						if (!boo2)
							str = " select zrzx,rygh,xmbm,sum(sl) sj into " + tb_tbkd + " from tb" + tb +yf + "_fycfs "
								+ " with(nolock)  where " + strZB  + " group by zrzx,rygh,xmbm";
						else
							str = "insert into " + tb_tbkd + "  select zrzx,rygh,xmbm,sum(sl) sj from tb" + tb +yf + "_fycfs "
								+ " with(nolock)  where " + strZB  + " group by zrzx,rygh,xmbm";
						Global.ExecuteSQL( str );
					}
					// The month's mapping tables translate source person and department codes into
					// the codes used in cost accounting; unmatched rows keep their source codes.
					str = "update "+ tb_tbkd +" set rygh=b.ryjs_cbhs from "+ tb_tbkd +" a, tb"+tb+ yf +"_KHRYBMDZ b where a.rygh=b.ryjs_his";
					Global.ExecuteSQL( str );
					str = "update "+ tb_tbkd +" set zrzx=b.zrzx_cbhs from "+ tb_tbkd +" a, tb"+tb+ yf +"_KHDYBMDZ b where a.zrzx=b.zrzx_his" ;
					Global.ExecuteSQL( str );
					

					#endregion
				}
				if ( progress != null )progress.ShowText( "    分解归集公式:" + s );
				// Formula checks come after the source load, so a failure here leaves tb_tbkd
				// filled and registered in saTemptableCreated.
				if ( s.IndexOf("=")==-1)
				{
					if ( progress != null )progress.ShowText("*****错误:公式中必须有 = ");
					return false;
				}
				// Upper-casing lets lower-case switches match; the single "=" then splits the rule
				// into the selector side and the right side that may hold /H.
				s = s.ToUpper();
				string[] s4 = s.Split('=');
				if ( s4.GetLength(0) != 2)
				{
					if ( progress != null )progress.ShowText("*****错误:公式中只能有一个“＝”");
					return false;
				}

				string sleft = s4[0];
				string sjs = s4[1];

				#region  计算左边的公式
				ArrayList  saLeft = new ArrayList();
				// Left side: /K entries select departments into tb_ks. An empty entry resets tb_ks
				// to all departments, a /L entry adds a level-based selection, and other entries
				// are comma lists of department codes.
				Global.GetFormulaPart( sleft , "/K" ,";" , saLeft );
				if ( saLeft.Count == 0) saLeft.Add("");

				string tb_ks = Global.GetTempTableName() + "_ks";
				str = " create table " + tb_ks + " ( zrzx varchar(50))";
				Global.ExecuteSQL( str );
				for ( j = 0 ; j<saLeft.Count ; j++ )
				{
					s1 = saLeft[j].ToString().Trim();
					if (s1 == "")
					{
						str = " delete from " + tb_ks;
						Global.ExecuteSQL( str );
						str = " insert into " + tb_ks + " select bm from " + Global.str_ys_zrzx;
						Global.ExecuteSQL( str );
					}
					else if ( s1.IndexOf("/L") != -1 )
					{
						lv = "" ;	vt = "";
						Global.GetLV( s1 , ref lv , ref vt );
						if ( vt == "" )
						{
							if ( progress != null )progress.ShowText("*****错误:公式中缺少 /V");
							return false ;
						}
						str = Global.GetSubSql( "责任中心" , lv , vt , "" );
						if ( str.Trim() == "(1=1" )
						{
							if ( progress != null )progress.ShowText("*****错误:该类型没有被支持,请与我联系");
							return false ;
						}
						str  =" select bm from " + Global.str_ys_zrzx +" where " + str;
						// Matching codes are deleted before insertion so overlapping /K entries
						// leave each department once.
						Global.ExecuteSQL( " delete from " + tb_ks + " where zrzx in (" + str + ") " );
						Global.ExecuteSQL( " insert into " + tb_ks + " " + str + " " );

					}
					else 
					{
						saTmp = s1.Split( ',' );
						{
							for ( int k = 0 ; k<saTmp.Length ; k++ )
							{
								s1 = saTmp[k].ToString();
								s1 = s1.Trim();
								if ( s1 == "") continue;
								str = " delete from " + tb_ks + " where zrzx ='" + s1.Replace("'", "''") + "'";
								Global.ExecuteSQL( str );
								str = " insert into " + tb_ks + " values('" + s1.Replace("'", "''") + "')";
								Global.ExecuteSQL( str );
							}
						}
					}
				}
				// /R entries select persons into tb_ry as department and person pairs, in the same
				// three forms as /K.
				Global.GetFormulaPart( sleft , "/R" ,";" , saLeft );
				if ( saLeft.Count == 0) saLeft.Add("");

				string tb_ry = Global.GetTempTableName() + "_ry";
				str = " create table " + tb_ry + " ( zrzx varchar(50),rygh varchar(50))";
				Global.ExecuteSQL( str );
				for ( j = 0 ; j<saLeft.Count ; j++ )
				{
					s1 = saLeft[j].ToString().Trim();
					if (s1 == "")
					{
						str = " delete from " + tb_ry;
						Global.ExecuteSQL( str );
						str = " insert into " + tb_ry + " select zrzx,gh from " + Global.str_t_khry;
						Global.ExecuteSQL( str );
					}
					else if ( s1.IndexOf("/L") != -1 )
					{
						lv = "" ;	vt = "";
						Global.GetLV( s1 , ref lv , ref vt );
						if ( vt == "" )
						{
							if ( progress != null )progress.ShowText("*****错误:公式中缺少 /V");
							return false ;
						}
						str = Global.GetSubSql( "责任个人" , lv , vt , "" );
						if ( str.Trim() == "(1=1" )
						{
							if ( progress != null )progress.ShowText("*****错误:该类型没有被支持,请与我联系");
							return false ;
						}
						// Pairs are compared as zrzx + ' ' + rygh strings, here and in the final
						// matching.
						Global.ExecuteSQL( " delete from " + tb_ry + " where zrzx+' '+rygh in (select zrzx+' '+gh from " + Global.str_t_khry +" where " + str + " )" );
						Global.ExecuteSQL( " insert into " + tb_ry + " select zrzx,gh from " + Global.str_t_khry +" where " + str );
					}
					else 
					{
						saTmp = s1.Split( ',' );
						{
							for ( int k = 0 ; k<saTmp.Length ; k++ )
							{
								s1 = saTmp[k].ToString();
								s1 = s1.Trim();
								if ( s1 == "") continue;
								
								str = " delete from " + tb_ry + " where gh ='" + s1.Replace("'", "''") + "'";
								Global.ExecuteSQL( str );
								str = " insert into " + tb_ry + " select zrzx,gh from " + Global.str_t_khry +" where gh='" + s1.Replace("'", "''") + "'" ;
								Global.ExecuteSQL( str );
							}
						}
					}
				}
				// Persons outside the selected departments are dropped.
				str = " delete from " + tb_ry + " where zrzx not in (select zrzx from " + tb_ks + " )";
				Global.ExecuteSQL( str );
				// Each department still having a person gets one row with rygh '  ', so its
				// department-level rows in tb_tbkd also match: for department D1 the key is "D1" +
				// ' ' + "  ".
				str = " insert into " + tb_ry + " select distinct zrzx ,'  ' from " + tb_ry + "";
				Global.ExecuteSQL( str );
				#endregion

				
				#region 找出需取消的子目
				string strExceptXMBM = "";
				s = sjs;
				// With /H on the right side, the rule takes rows whose xmbm starts with a listed
				// prefix instead of the code set in tb_cbxm; e.g. "/H 501,502" gives " 1<>1  or (
				// xmbm like '501%' ) or ( xmbm like '502%' ) ", where the leading 1<>1 lets each
				// term start with "or".
				if ( s.IndexOf("/H") != -1 )
				{
					s = s.Substring( s.IndexOf("/H") + 2);
					if ( s.IndexOf(";") != -1)s = s.Substring(0,s.IndexOf(";"));
					s = s.Trim();
					if ( s != "" )
					{
						strExceptXMBM = " 1<>1 ";
						string[] ss1 = s.Split(',');
						for ( j = 0 ; j<ss1.GetLength(0) ; j++ )
						{
							s = ss1[j].Trim();
							if ( s == "" )continue;
							string s2 = "";
							Global.GetHisVT(s , ref s , ref s2 );
							if ( s == "" )continue;
							strExceptXMBM += " or ( xmbm like '" + s.Replace("'", "''") + "%' " ;
							strExceptXMBM += ") " ;
						}
					}
				}

				#endregion 

				#region 向表中插数据
				// m_str_tbResult is created on first use; on a later call this item's earlier rows
				// are deleted once, before its first rule writes, so several rules of one item add
				// up instead of wiping each other.
				if (!saTemptableCreated.Contains( m_str_tbResult))
				{
					str = " create table " + m_str_tbResult + " ( xmbm varchar(50),zrzx varchar(50),rygh varchar(50),sj float ) ";
					Global.ExecuteSQL( str );
					saTemptableCreated.Add( m_str_tbResult);
				}
				else if ( !resultCleared )
				{
					str = " delete from " + m_str_tbResult + " where xmbm ='" + (xmbm + strZF).Replace("'", "''") +"'" ;
					Global.ExecuteSQL( str );
				}
				resultCleared = true;

				// The quoted item code with suffix becomes the constant xmbm column of every
				// inserted row.
				string ss2 = "'" + (xmbm + strZF).Replace("'", "''") +"'";
				if ( strExceptXMBM == "" )
				{
					// When m_strFPFS contains "个人", totals are kept per department and person over
					// the pairs in tb_ry; otherwise per department over tb_ks, with rygh written
					// as '' but grouping still by rygh, so a department can get one row per source
					// person.
					if ( m_strFPFS.IndexOf("个人") != -1 )
					{
						str = " insert into " + m_str_tbResult + " select "  + ss2 + ",zrzx,rygh,sum(sj) from " + tb_tbkd 
							+ " where   zrzx + ' '+rygh in (select zrzx +' '+rygh from " + tb_ry 
							+ ") and xmbm in ( select xmbm   from " + tb_cbxm + ") group by zrzx,rygh ";
						Global.ExecuteSQL( str );
						// The rows just summed are set to zero, not deleted, so later rules of the
						// same item that match them add nothing.
						str = " update " + tb_tbkd + " set sj=0  where   zrzx + ' '+rygh in (select zrzx +' '+rygh from " + tb_ry 
							+ ") and xmbm in ( select xmbm   from " + tb_cbxm + ")  "; 
						Global.ExecuteSQL( str );
					}
					else 
					{
						str = " insert into " + m_str_tbResult + " select "  + ss2 + ",zrzx,'',sum(sj) from " + tb_tbkd 
							+ " where   zrzx  in (select zrzx  from " + tb_ks 
							+ ") and xmbm in ( select xmbm   from " + tb_cbxm + ") group by zrzx,rygh ";
						Global.ExecuteSQL( str );
						str = " update " + tb_tbkd + " set sj=0  where   zrzx  in (select zrzx   from " + tb_ks 
							+ ") and xmbm in ( select xmbm   from " + tb_cbxm + ")  "; 
						Global.ExecuteSQL( str );
					}
				}
				else 
				{
					// The same two modes, with the /H prefix condition in place of the tb_cbxm
					// code set.
					if ( m_strFPFS.IndexOf("个人") != -1 )
					{
						str = " insert into " + m_str_tbResult + " select "  + ss2 + ",zrzx,rygh,sum(sj) from " + tb_tbkd 
							+ " where   zrzx + ' '+rygh in (select zrzx +' '+rygh from " + tb_ry 
							+ ") and ( " + strExceptXMBM + " ) group by zrzx,rygh ";
						Global.ExecuteSQL( str );
						str = " update " + tb_tbkd + " set sj=0  where  zrzx + ' '+rygh in (select zrzx +' '+rygh from " + tb_ry 
							+ ") and ( " + strExceptXMBM + " )   " ; 
						Global.ExecuteSQL( str );
					}
					else 
					{
						str = " insert into " + m_str_tbResult + " select "  + ss2+ ",zrzx,'',sum(sj) from " + tb_tbkd 
							+ " where   zrzx   in (select zrzx   from " + tb_ks 
							+ ") and ( " + strExceptXMBM + " ) group by zrzx,rygh ";
						Global.ExecuteSQL( str );
						str = " update " + tb_tbkd + " set sj=0  where  zrzx   in (select zrzx   from " + tb_ks 
							+ ") and ( " + strExceptXMBM + " )   " ; 
						Global.ExecuteSQL( str );
					}
				}
				#endregion	
				#endregion
			}

			// Reaching here means every applicable rule ran; the totals stay in m_str_tbResult for
			// the caller.
			return true;
		}
	}
}
