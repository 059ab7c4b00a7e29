/*
 * Collects HIS charge data for one assessment item, xmbm, into the shared result table
 * m_str_tbResult. HISXM first builds a temp table of HIS item codes and types from the item's 'J'
 * formula lines. It then walks the rule list saGJGZ. Rules of the wanted type that target other
 * items remove their /H codes from that set. Each rule that targets xmbm loads data through
 * GetHISData, copies it once into a per-category working table, builds centre and person temp
 * tables from the left side of its formula, and sums the matching rows into the result. Counted
 * rows are zeroed in the working table so later rules sharing it cannot count them again, and
 * SqlStr escapes quotes in every literal spliced into the SQL text.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace VELRETRO
{
	public partial class ClassKHCacu
	{
		// stype=0 工作量   stype=1 分值
		// date 归集时间
		public static bool HISXM( string xmbm , string stype , FormProgressNew progress , System.Collections.ArrayList saGJGZ,string date)
		{
			string s;
			System.Collections.ArrayList sa;
			
			//--->1 项目数据从柜台归集  新增临时表 （xmbm varchar(50),lx varchar(10)）
			//---> 2 科室、个人表数据申请到临时表 ksname varchar(50)
			//---> 每个/H处理 
			//-->     1 源类型是：  
			//      原表创建临时表
			//--->      2 拆分整个/H
			//--->          1 拆分表达式，结果存入临时表
			//--->          2 提取个人数据 
			//         3 将规则结果插入到结果表中

			s=" select gs from "+Global.str_t_jxkhzb_gs+" where bm='"+SqlStr(xmbm)+"' and type='J' order by line" ;
			sa=new System.Collections.ArrayList();
			Global.FillArrayList1( sa,s ) ;
			// m_constr_his is kept on the class, so the HIS prefix is fetched only on the first
			// call; it is concatenated directly in front of his_srxm in the queries below.
			if( m_constr_his == null )m_constr_his=Global.GetHISConnstr();

			if( progress != null )progress.ShowText( "正在组织人员表...") ;
			Global.GetMZZYRY( "jxkh",m_strTT_zy,m_strTT_mz );
			string HISXM = Global.GetTempTableName()+"_hisxm";   // 创建 将要归集的his项目(人员为：his数据 or 同一所有yg)
			// The (xmbm,lx) primary key keeps each code/type pair once, so a set insert that
			// repeats an existing pair is rejected as a whole.
			s=" create table "+HISXM+" (xmbm varchar(50), lx varchar(10) primary key (xmbm,lx) )";
			Global.ExecuteSQL( s );
			for( int i=0;i<sa.Count;i++)
			{
				string v=sa[i].ToString();
				v=v.Trim();
				if( v=="" ) continue;
				// Full-width '！' is folded to '!' and everything from the first '!' on is dropped;
				// e.g. "/L药品/V01 ! x" becomes "/L药品/V01".
				v=v.Replace("！","!");
				if( v.IndexOf("!")!=-1)v=v.Substring(0,v.IndexOf("!"));
				v=v.Trim();
				if( v=="" ) continue;
				if( progress != null )progress.ShowText( "    处理:"+v);
				// Lower-case tags are upper-cased so the IndexOf checks below match either
				// spelling.
				v=v.Replace("/l","/L");
				v=v.Replace("/v","/V");
				if( v.IndexOf("/L") !=-1)
				{
					if( v.IndexOf("/V") ==-1)
					{
						if( progress != null )progress.ShowText( "    定义错误:"+v+" ---类型定义缺少 /V ");
						return false;
					}
					// Example: "/L医疗项目/V A,B" gives lx "医疗项目", which maps to "1", and the value
					// list "A,B".
					v=v.Substring( v.IndexOf("/L")+2 );
					string lx=v.Substring( 0,v.IndexOf("/V")).Trim() ;
					v=v.Substring( v.IndexOf("/V")+2 );
					if( lx == "药品" ) lx="0";
					else if( lx == "医疗项目" ) lx="1";
					else if( lx == "卫材" ) lx="2";
					else
					{
						if( progress != null )progress.ShowText( "    定义错误:"+lx+" ---"+lx+"类型定义不可识别 ");
						return false;
					}
					//多个:'hisxm1','hisxm2',... 
					v=v.Replace( "，",",");
					v=v.Replace( ";",",");
					v=v.Replace( "；",",");
					v=v.Trim();
					if( v=="" ) 
					{
						if( progress != null )progress.ShowText( "    定义错误:"+v+" ---类型定义缺少 /V值 ");
						return false;
					}
					string[] sc=v.Split( ',') ;
					for( int j=0;j<sc.GetLength( 0) ; j++)
					{
						v=sc[j].Trim();
						if( v=="")continue;
						// Pulls every code of type lx whose sub_flag equals the value.
						s=" insert into "+HISXM+" select distinct  code  ,flag from "+m_constr_his+"his_srxm where flag='"+lx+"' and sub_flag='"+SqlStr(v)+"'"; 
						// When the set insert returns -1, the same codes are read again and
						// inserted one at a time, so a pair that is already present only loses its
						// own row instead of the whole batch.
						if( -1 == Global.ExecuteSQL( s ) )
						{
							s=" select distinct   code    from "+m_constr_his+"his_srxm where flag='"+lx+"' and sub_flag='"+SqlStr(v)+"'"; 
							System.Collections.ArrayList sa2 =new System.Collections.ArrayList();
							Global.FillArrayList1( sa2 , s );
							foreach( string s2 in sa2 ) 
							{
								if( s2.Length>0)
								{
									s="insert into "+HISXM+" values('"+SqlStr(s2)+"','"+lx+"')";
									Global.ExecuteSQL( s );
								}
							}
						}
					}
				}
				else
				{
					v=v.Replace( "，",",");
					v=v.Replace( ";",",");
					v=v.Replace( "；",",");
					v=v.Trim();
					if( v=="" ) 
					{
						if( progress != null )progress.ShowText( "    定义错误:"+v+" ---类型定义缺少 /V值 ");
						return false;
					}
					string[] sc=v.Split( ',') ;
					for( int j=0;j<sc.GetLength( 0) ; j++)
					{
						v=sc[j].Trim();
						if( v=="")continue;
						string lx="1";
						// Plain entries default to type "1". GetHisVT may rewrite both the code
						// and the type, and an entry left with an empty code is skipped.
						Global.GetHisVT( v,ref  v,ref  lx );
						if( v=="")continue;
						s=" insert into "+HISXM+" values('"+SqlStr(v)+"' ,'"+SqlStr(lx)+"')";
						Global.ExecuteSQL( s );
					}
				}
			}

			// 创建临时表用于记录所有结果
			string str_tbKD = Global.GetTempTableName()+"_tbkd";
			string str_tbYJ = Global.GetTempTableName() +"_tbyj";
			string str_tbHL = Global.GetTempTableName() +"_tbhl";
			string str_tbYP = Global.GetTempTableName() +"_tbyp";
			string str_tbZX = Global.GetTempTableName() +"_tbzx";
			string str_tbEX = Global.GetTempTableName() +"_tbEX";
			string str_tbKJ = Global.GetTempTableName() +"_tbKJ";
			string str_tbQREX = Global.GetTempTableName() +"_tbQREX";
			string str_tbQRKJ = Global.GetTempTableName() +"_tbQRKJ";
			string str_tbYPEX = Global.GetTempTableName() +"_tbYPEX";
			string str_tbYPKJ = Global.GetTempTableName() +"_tbYPKJ";
			// These keep their values across rules, so a rule with none of the tags below reuses
			// the previous rule's tables, and empty names on the first rule.
			string m_str_tbCur="";
			string m_str_tbSrc="";
			for( int i=0;i<saGJGZ.Count;i++)	// 计件规则循环，每个规则创建一个临时表
			{
				// 提取规则公式:记账类型判断，以及定位表
				string v=saGJGZ[i].ToString();	//  ---> 是标准类型则毫无疑问，也可以不用判断(xmbm项目的归集) 
				System.Collections.ArrayList  sa2 =new System.Collections.ArrayList() ;
				// The /X part names the item the rule feeds; rules with zero or several /X parts
				// are ignored.
				Global.GetFormulaPart( v, "/X",";",sa2 );
				if( sa2.Count !=1)continue;
				s=" select zblx from "+Global.str_t_JXKHZB+" where bm='"+SqlStr(((string)sa2[ 0]).Trim())+"'";
				
				// Only rules whose target item has zblx equal to stype take part, both as
				// exclusions and as collectors.
				if( Global.GetSingValue(s)!=stype)continue;   // 需要的类型
				// The deletion is a prefix LIKE, so "12" also removes "123". It narrows only the
				// xmbm rules later in saGJGZ that have no /H list of their own.
				if( Global.IndexOfHList( v )!=-1 && ((string)sa2[ 0]).Trim()!=xmbm )
				{
					// 其他规则中 /H 指定的项目从本项目的归集范围中剔除
					v=v.Substring( Global.IndexOfHList( v )+2 );
					if( v.IndexOf(";")!=-1)v=v.Substring( 0,v.IndexOf(";"));
					v=v.Trim();if( v=="")continue;
					string[] sc=v.Split( ',');
					for( int j=0;j<sc.GetLength( 0) ; j++)
					{
						v=sc[j].Trim();
						if( v=="")continue;
						string lx ="";
						Global.GetHisVT( v,ref  v,ref  lx );
						if( v=="")continue;
						s=" delete from "+HISXM+" where xmbm like '"+SqlStr(v)+"%' ";
						if( lx !="")s=s+" and lx='"+SqlStr(lx)+"'";
						Global.ExecuteSQL( s );
					}
					continue;
				}
				if( ((string)sa2[ 0]).Trim()!=xmbm )continue;
				if( progress != null )progress.ShowText( "    正在归集HIS数据...");
				// GetHISData loads the rule's source data for date; a false result is reported as
				// a missing source description.
				if( !GetHISData( v,date )) // 按照规则归集数据
				{
					if( progress != null )progress.ShowText( "*****错误: 归集规则 "+v+" 中缺少数据来源的描述 ");
					return false;
				}
				// The order of tests matters: "/YPKJ" and "/YPEX" contain "/YP", so they must be
				// tried before the plain "/YP" branch.
				if( v.IndexOf( "/QRKJ")!=-1)
				{
					m_str_tbCur=str_tbQRKJ;
					m_str_tbSrc=m_str_tbQRKJ;
				}
				else if( v.IndexOf( "/QREX")!=-1)
				{
					m_str_tbCur=str_tbQREX;
					m_str_tbSrc=m_str_tbQREX;
				}
				else if( v.IndexOf( "/YPKJ")!=-1)
				{
					m_str_tbCur=str_tbYPKJ;
					m_str_tbSrc=m_str_tbYPKJ;
				}
				else if( v.IndexOf( "/YPEX")!=-1)
				{
					m_str_tbCur=str_tbYPEX;
					m_str_tbSrc=m_str_tbYPEX;
				}
				else if( v.IndexOf( "/KJ")!=-1)
				{
					m_str_tbCur=str_tbKJ;
					m_str_tbSrc=m_str_tbKJ;
				}
				else if( v.IndexOf( "/EX")!=-1)
				{
					m_str_tbCur =str_tbEX ;
					m_str_tbSrc=m_str_tbEX;
				}
				else if( v.IndexOf( "/KD" )!=-1)
				{
					m_str_tbCur =str_tbKD ;
					m_str_tbSrc=m_str_tbKD;
				}
				else if( v.IndexOf( "/YJ" )!=-1)
				{
					m_str_tbCur =str_tbYJ ;
					m_str_tbSrc=m_str_tbYJ;
				}
				else if( v.IndexOf( "/HL" )!=-1)
				{
					m_str_tbCur =str_tbHL ;
					m_str_tbSrc=m_str_tbHL;
				}
				else if( v.IndexOf( "/YP" )!=-1)
				{
					m_str_tbCur =str_tbYP ;
					m_str_tbSrc=m_str_tbYP;
				}
				else if( v.IndexOf( "/ZX" )!=-1)
				{
					m_str_tbCur =str_tbZX ;
					m_str_tbSrc=m_str_tbZX;
				}

				string tboc=v;
				// The working copy is made once per category and recorded in saTemptableCreated,
				// so amounts zeroed by one rule stay zero for later rules that read the same
				// category.
				if( !saTemptableCreated.Contains( m_str_tbCur ))
				{
					s=" select * into "+m_str_tbCur+" from "+m_str_tbSrc;
					Global.ExecuteSQL( s );
					saTemptableCreated.Add( m_str_tbCur);
				}
				
				// ==---->计算公式的分裂>-->

				if( progress != null )progress.ShowText( "    分解归集公式:"+v);
				if( v.IndexOf("=") ==-1)
				{
					if( progress != null )progress.ShowText( "*****错误:公式中必须有 = ");
					return false;
				}
				// The rule is upper-cased only after the table was chosen; the left side feeds the
				// /K and /R selectors, the right side the filters and the /H list.
				v=v.ToUpper();
				string[] Formula=v.Split( '=');
				// e.g. "a=b=c" splits into three parts and is rejected.
				if( Formula.GetLength( 0) !=2 )
				{
					if( progress != null )progress.ShowText( "*****错误:公式中只能有一个“＝”");
					return false;
				}
				string formulaLeft=Formula[ 0];
				string formulaRight=Formula[ 1];
				System.Collections.ArrayList  sa1 =new System.Collections.ArrayList() ;
				Global.GetFormulaPart( formulaLeft, "/K",";",sa1 );
				// A formula with no /K part is treated as one empty part, which selects every
				// centre.
				if( sa1.Count ==0)sa1.Add("");
				string ks = Global.GetTempTableName()+"_ks";
				// ks collects the centres (zrzx) the rule applies to; the /K parts are applied in
				// order, each on top of the previous result.
				s=" create table "+ks+" ( zrzx varchar(50))";
				Global.ExecuteSQL( s);
				for( int j=0;j<sa1.Count;j++)
				{
					string fals=sa1[ j].ToString().Trim();

					// An empty part resets ks to every bm of str_t_khdy.
					if( fals=="")
					{
						s=" delete from "+ks;
						Global.ExecuteSQL( s);

						s=" insert into "+ks+" select bm from "+Global.str_t_khdy;
						Global.ExecuteSQL( s);
					}
					else if( fals.IndexOf( "/L")!=-1)
					{
						string lx="" ;
						string line="";
						Global.GetLV( fals, ref lx, ref line );
						if( line=="")
						{
							if( progress != null )progress.ShowText( "*****错误:公式中缺少 /V");
							return false;
						}
						// A condition of exactly "(1=1" from GetSubSql marks an unsupported lx and
						// stops the run.
						s=Global.GetSubSql( "责任中心",lx, line, "" );
						if( s.Trim()=="(1=1" ) 
						{
							if( progress != null )progress.ShowText( "*****错误:该类型没有被支持,请与我联系");
							return false;
						}
						s=" select bm from "+Global.str_t_khdy+" where "+s;
						// Deleting the matches first keeps them from being doubled when they are
						// inserted again.
						Global.ExecuteSQL( " delete from "+ks+" where zrzx in ("+s+") " );
						s=" insert into "+ks+" "+s+" ";
						Global.ExecuteSQL( s );
					}
					else if( fals.IndexOf( "/E")!=-1 )
					{
						// 先将/E切除掉
						fals=fals.Substring( 2) ;
						s=" delete from "+ks ;
						Global.ExecuteSQL( s);

						s=" insert into "+ks+" select bm from "+Global.str_t_khdy;
						Global.ExecuteSQL( s);
						string[] sc=fals.Split( ',' );
						for( int k=0;k<sc.GetLength( 0) ; k++)
						{
							fals=sc[ k].Trim();
							if( fals=="")continue;
							s=" delete from "+ks+" where zrzx ='"+SqlStr(fals)+"'";
							Global.ExecuteSQL( s );
						}
					}
					else
					{
						// A plain list adds each named centre once, without clearing what earlier
						// parts selected.
						string[] sc=fals.Split( ',' );
						for( int k=0;k<sc.GetLength( 0) ; k++)
						{
							fals=sc[ k].Trim();
							if( fals=="")continue;
							s=" delete from "+ks+" where zrzx ='"+SqlStr(fals)+"'";
							Global.ExecuteSQL( s );
							s=" insert into "+ks+" values('"+SqlStr(fals)+"')";
							Global.ExecuteSQL( s);
						}
					}

				}
				// 临时个人表 
				System.Collections.ArrayList  sa3 =new System.Collections.ArrayList() ;
				Global.GetFormulaPart( formulaLeft, "/R",";",sa3 );
				// Persons follow the same pattern as centres, as zrzx/gh pairs taken from
				// str_t_khry.
				if( sa3.Count ==0)sa3.Add("");
				string ry = Global.GetTempTableName()+"_ry";
				s=" create table "+ry+" ( zrzx varchar(50),rygh varchar(50))";
				Global.ExecuteSQL( s);
				for( int j=0;j<sa3.Count;j++)
				{
					string fals=sa3[ j].ToString().Trim();

					if( fals=="")
					{
						s=" delete from "+ry;
						Global.ExecuteSQL( s);

						s=" insert into "+ry+" select zrzx,gh from "+Global.str_t_khry;
						Global.ExecuteSQL( s);
					}
					else if( fals.IndexOf( "/L")!=-1)
					{
						string lx="" ;
						string line="";
						Global.GetLV( fals, ref lx, ref line );
						if( line=="")
						{
							if( progress != null )progress.ShowText( "*****错误:公式中缺少 /V");
							return false;
						}
						s=Global.GetSubSql( "责任个人",lx, line, "" );
						if( s.Trim()=="(1=1" ) 
						{
							if( progress != null )progress.ShowText( "*****错误:该类型没有被支持,请与我联系");
							return false;
						}
						// Centre and gh are joined with a space so that the pair compares as one
						// string; existing matches are removed before they are inserted again.
						Global.ExecuteSQL( " delete from "+ry+" where zrzx+' '+rygh in (select zrzx+' '+gh from "+Global.str_t_khry+" where "+s+" )" );

						Global.ExecuteSQL( " insert into "+ry+" select zrzx,gh from "+Global.str_t_khry+" where "+s );
					}
					else
					{
						string[] sc=fals.Split( ',' );
						for( int k=0;k<sc.GetLength( 0) ; k++)
						{
							fals=sc[ k].Trim();
							if( fals=="")continue;
							// A gh listed directly brings in every centre row of that person in
							// str_t_khry.
							s=" delete from "+ry+" where rygh ='"+SqlStr(fals)+"'";
							Global.ExecuteSQL( s );
							s=" insert into "+ry+" select zrzx,gh from "+Global.str_t_khry+" where gh='"+SqlStr(fals)+"'";
							Global.ExecuteSQL( s );
						}
					}
				}
				// 排除不在责任中心表中的人员
				s=" delete from "+ry+" where zrzx not in (select zrzx from "+ks+" )";
				Global.ExecuteSQL( s );
				// Each remaining centre also gets rows with rygh of two spaces and of '$$$$', so
				// source rows carrying those rygh values for that centre pass the person filter;
				// distinct still yields one row per centre.
				s=" insert into "+ry+" select distinct zrzx ,'  ' from "+ry;
				Global.ExecuteSQL( s );
				s=" insert into "+ry+" select distinct zrzx ,'$$$$' from "+ry;
				Global.ExecuteSQL( s );

				// 分裂出，医疗类型、住院门诊、挂号项目
				// --->医疗类型
				string yblx=" 1=1 ";
				// "/FCB" is tested before "/CB" because it contains "/CB".
				if( formulaRight.IndexOf( "/FCB")!=-1)yblx=" yblx='F' ";
				else if( formulaRight.IndexOf( "/CB")!=-1)yblx=" yblx='T' ";
				// --->住院门诊
				string zymz=" 1=1 ";
				if( formulaRight.IndexOf( "/MZ")!=-1)zymz=" mzzy='0' ";
				// If both /MZ and /ZY appear, /ZY wins because it is assigned last.
				if( formulaRight.IndexOf( "/ZY")!=-1)zymz=" mzzy='1' ";
				string zxservice=" 1=1 ";
				if( formulaRight.IndexOf( "/ZHXM")!=-1)zxservice=" zhxm='1' ";
				zymz=zymz+" and "+zxservice;
				// --->his项目描述
				string xmbm_mshj="";
				string lv2=formulaRight;
				if( Global.IndexOfHList( lv2 )!=-1)
				{
					lv2=lv2.Substring( Global.IndexOfHList( lv2 )+2 );
					if( lv2.IndexOf(";")!=-1)lv2=lv2.Substring( 0,lv2.IndexOf(";"));
					lv2=lv2.Trim();
					if( lv2!="")
					{
						xmbm_mshj=" 1<>1 ";
						string[] sclv2=lv2.Split( ',');
						for( int j=0;j<sclv2.GetLength( 0) ; j++)
						{
							lv2=sclv2[ j].Trim();
							if( lv2=="")continue;
							string lx="" ;
							Global.GetHisVT( lv2,ref  lv2,ref  lx );
							if( lv2=="")continue;
							xmbm_mshj=xmbm_mshj+" or ( hisxm like '"+SqlStr(lv2)+"%' ";
							if( lx!="")xmbm_mshj=xmbm_mshj+" and flag='"+SqlStr(lx)+"' )";
							else  xmbm_mshj+= ") ";
						}
					}
				}
				// The result table is shared by all rules and calls and is created only on first
				// use.
				if( !saTemptableCreated.Contains( m_str_tbResult))
				{
					s=" create table "+m_str_tbResult+" ( xmbm varchar(50),zrzx varchar(50),rygh varchar(50),sj float ) ";
					Global.ExecuteSQL( s );
					saTemptableCreated.Add( m_str_tbResult);
				}
				// Amount column: je by default and sl with /SL; stype "1" forces fz and "7" forces
				// jj, which overrides /SL.
				string sumField="je";
				if( formulaRight.IndexOf("/SL")!=-1)sumField="sl";
				if( stype=="1")sumField="fz";
				else if( stype=="7")sumField="jj";
				// 更新实际情况表
				if( xmbm_mshj=="")
				{
					// KJ-style tables (/KJ, /QRKJ, /YPKJ) are filtered by zxks against ks and
					// ignore the person list; the other tables require the zrzx/rygh pair to be in
					// ry.
					if( tboc.IndexOf( "/KJ")!=-1||tboc.IndexOf( "/QRKJ")!=-1 || tboc.IndexOf( "/YPKJ")!=-1   )
					{
						// Sums are grouped per centre and person and tagged with xmbm; the update
						// that follows uses the same conditions to zero the counted amounts.
						s=" insert into "+m_str_tbResult+" select '"+SqlStr(xmbm)+"',zrzx,rygh,sum("+sumField+") from "+m_str_tbCur+" where "+yblx+" and "+zymz+" and zxks in (select zrzx  from "+ks+") and hisxm+' '+flag in ( select xmbm +' '+lx from "+HISXM+") group by zrzx,rygh ";
						Global.ExecuteSQL( s );
						s=" update "+m_str_tbCur+" set "+sumField+"=0  where "+yblx+" and "+zymz+" and zxks in (select zrzx   from "+ks+") and hisxm+' '+flag in ( select xmbm +' '+lx from "+HISXM+")  ";
						Global.ExecuteSQL( s );
					}
					else
					{
						s=" insert into "+m_str_tbResult+" select '"+SqlStr(xmbm)+"',zrzx,rygh,sum("+sumField+") from "+m_str_tbCur+" where "+yblx+" and "+zymz+" and zrzx + ' '+rygh in (select zrzx +' '+rygh from "+ry+") and hisxm+' '+flag in ( select xmbm +' '+lx from "+HISXM+") group by zrzx,rygh ";
						Global.ExecuteSQL( s );
						s=" update "+m_str_tbCur+" set "+sumField+"=0  where "+yblx+" and "+zymz+" and zrzx + ' '+rygh in (select zrzx +' '+rygh from "+ry+") and hisxm+' '+flag in ( select xmbm +' '+lx from "+HISXM+")  ";
						Global.ExecuteSQL( s );
					}

				}
				else
				{
					if( tboc.IndexOf( "/KJ")!=-1||tboc.IndexOf( "/QRKJ")!=-1 || tboc.IndexOf( "/YPKJ")!=-1  )
					{
						// Same insert-then-zero pair, but rows are chosen by the /H prefix
						// condition instead of the HISXM set.
						s=" insert into "+m_str_tbResult+" select '"+SqlStr(xmbm)+"',zrzx,rygh,sum("+sumField+") from "+m_str_tbCur+" where "+yblx+" and "+zymz+" and zxks in (select zrzx   from "+ks+") and ( "+xmbm_mshj+" ) group by zrzx,rygh ";
						Global.ExecuteSQL( s );
						s=" update "+m_str_tbCur+" set "+sumField+"=0  where "+yblx+" and "+zymz+" and zxks in (select zrzx   from "+ks+") and ( "+xmbm_mshj+" )   ";
						Global.ExecuteSQL( s );
					}
					else
					{
						s=" insert into "+m_str_tbResult+" select '"+SqlStr(xmbm)+"',zrzx,rygh,sum("+sumField+") from "+m_str_tbCur+" where "+yblx+" and "+zymz+" and zrzx + ' '+rygh in (select zrzx +' '+rygh from "+ry+") and ( "+xmbm_mshj+" ) group by zrzx,rygh ";
						Global.ExecuteSQL( s );
						s=" update "+m_str_tbCur+" set "+sumField+"=0  where "+yblx+" and "+zymz+" and zrzx + ' '+rygh in (select zrzx +' '+rygh from "+ry+") and ( "+xmbm_mshj+" )   ";
						Global.ExecuteSQL( s );
					}
				}

			}
			// true means every matching rule for xmbm was applied; each failure above returns
			// false at the point it is found.
			return true;
		}

		/// <summary>
		/// Doubles single quotes so a value can sit inside a '...' SQL literal, e.g. a'b becomes
		/// a''b; null comes back as null.
		/// </summary>
		private static string SqlStr( string value )
		{
			if( value == null ) return null;
			return value.Replace( "'", "''" );
		}
	}
}
