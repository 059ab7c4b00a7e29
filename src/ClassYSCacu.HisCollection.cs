/*
 * Gathers HIS charge totals for one budget item into the shared result table. HISXM reads the
 * item's definition lines and fills a temporary table with HIS charge codes and their kind ('0',
 * '1' or '2'). It then walks the collection rules in saGJGZ. Rules of the same statistic type that
 * Global.IndexOfHList matches, and that name another item, delete their listed codes from that
 * table. The rule naming this item loads data through GetHISData, copies the chosen source table
 * once into a working copy, builds unit and staff filter tables from /K and /R, and inserts
 * per-unit, per-staff sums. It then zeroes the summed rows so later rules cannot count them again.
 */
using System;
using System.Data.SqlClient ;
using System.Collections;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using System.Security.Cryptography;
using System.Management;


namespace VELRETRO
{
	public partial class ClassYSCacu
	{
		#region HIS项目数据归集

		//把文本值写入SQL字符串常量时转义单引号
		private static string SqlQuoteText(string value)
		{
			// A null value is returned unchanged; otherwise each quote is doubled, so a'b becomes
			// a''b.
			if(value==null)return value;
			return value.Replace("'","''");
		}
		
		/// <summary>
		/// 根据HIS收费项目，生成HIS提取数据。
		/// </summary>
		/// <param name="xmbm"></param>
		public static bool HISXM(string xmbm,string stype,FormProgressNew progress, ArrayList saGJGZ,string date)
		{
			string strsql;
			ArrayList saXM;
			string temptable;
			int i;
			string xm;
			string type;
			string[] sa;
			int j;
			ArrayList sa1 ;
			string tbkdname,tbeyname,tbhlname,tbypname,tbzxname,tbex,tbkj;
			string tbqrex,tbqrkj,tbypex,tbypkj;
			string gz,gzsrc,tbname,tbsource,tbks,tbry,gsleft,flag;
			//格式化处理一下收费项目
			strsql=" select gs from "+Global.str_ys_yszbdy+" where bm='"+SqlQuoteText(xmbm)+"' and type='Y' order by line";
			// Each gs line, in line order, is one definition of the item's charge codes.
			saXM=new ArrayList();
			Global.FillArrayList1(saXM,strsql);
	
			//根据数据库参数拼制HIS数据库连接字符串
			if(m_constr_his==null)
				m_constr_his=Global.GetHISConnstr();
			
			//处理临时收费项目表
			if(progress!=null)
				progress.ShowText("正在组织人员表..." ); //
			Global.GetMZZYRY("jxkh",m_strTT_zy,m_strTT_mz);
			temptable=Global.GetTempTableName()+"_hisxm";
			// The primary key on (xmbm,lx) lets the same code appear once per kind.
			strsql=" create table "+temptable+" (xmbm varchar(50), lx varchar(10) primary key (xmbm,lx) )";
			Global.ExecuteSQL(strsql);
			//for_    开始生成HIS项目列表
			for(i=0;i<saXM.Count;i++)
			{
				xm=saXM[i].ToString() ;
				xm=xm.Trim();
				if(xm=="")continue;
				// A full-width exclamation mark is treated like '!', and everything after the
				// first one is dropped, so "A01,A02 !note" becomes "A01,A02".
				xm=xm.Replace("！","!");
				if(xm.IndexOf("!")!=-1)xm=xm.Substring(0,xm.IndexOf("!"));
				xm=xm.Trim();
				if(xm=="")continue; 
				if(progress!=null)
					progress.ShowText("    处理:"+xm ); //
				// Lower-case /l and /v are accepted by upper-casing them before the markers are
				// searched.
				xm=xm.Replace("/l","/L");
				xm=xm.Replace("/v","/V");
				if(xm.IndexOf("/L")!=-1)
				{
					//说明是直接输入项目类别和项目代码的情况
					if(xm.IndexOf("/V")==-1)
					{
						if(progress!=null)
							progress.ShowText("    定义错误:"+xm +" ---类型定义缺少 /V "); //
						return false;
					}
					// Cuts the text at the markers, so "/L药品/V 01,02" gives type "药品" and codes "
					// 01,02".
					xm=xm.Substring(xm.IndexOf("/L")+2);
					type=xm.Substring(0,xm.IndexOf("/V")).Trim();
					xm=xm.Substring(xm.IndexOf("/V")+2);
					// The three category names map to the kind values '0', '1' and '2' that
					// his_srxm stores in flag; any other name stops the whole run.
					if(type=="药品")
						type="0";
					else if(type=="医疗项目")
						type="1";
					else if(type=="卫材")
						type="2";
					else
					{
						if(progress!=null)
							progress.ShowText("    定义错误:"+type +" ---"+type+"类型定义不可识别 "); //
						return false;
					}
					// Full-width commas and both kinds of semicolon become commas so that one
					// Split handles every separator.
					xm=xm.Replace("，",",");
					xm=xm.Replace(";",",");
					xm=xm.Replace("；",",");
					xm=xm.Trim();
					if(xm=="")
					{
						if(progress!=null)
							progress.ShowText("    定义错误:"+xm +" ---类型定义缺少 /V值 "); //
						return false;
					}
					sa=xm.Split(',');
					for(j=0;j<sa.GetLength(0);j++)
					{
						xm=sa[j].Trim();
						if(xm=="")continue;
						// Copies every code whose sub_flag equals the entry, together with its
						// flag, straight from his_srxm.
						strsql=" insert into "+temptable +" select distinct  code  ,flag from "+
							m_constr_his+"his_srxm where flag='"+type+"' and sub_flag='"+SqlQuoteText(xm)+"'";
						// Because of the primary key, one duplicate code would reject the whole
						// insert-select. When the set insert returns -1, the codes are re-read and
						// inserted one at a time, so only the duplicates are lost.
						if(-1 == Global.ExecuteSQL(strsql))
						{
							strsql=" select distinct   code    from "+
								m_constr_his+"his_srxm where flag='"+type+"' and sub_flag='"+SqlQuoteText(xm)+"'";
							sa1=new ArrayList();
							Global.FillArrayList1(sa1,strsql);
							//插入到临时表中
							foreach (string s in sa1)
							{
								if(s.Length>0)
								{
									strsql="insert into "+temptable +" values('"+SqlQuoteText(s)+"','"+type+"')";
									Global.ExecuteSQL(strsql);
								}
							} 
						}
					}
									 
				}
				else
				{
					//从His机器中获取项目信息。
					xm=xm.Replace("，",",");
					xm=xm.Replace(";",",");
					xm=xm.Replace("；",",");
					xm=xm.Trim();
					if(xm=="")
					{
						if(progress!=null)
							progress.ShowText("    定义错误:"+xm +" ---类型定义缺少 /V值 "); //
						return false;
					}
					sa=xm.Split(',');
					for(j=0;j<sa.GetLength(0);j++)
					{
						xm=sa[j].Trim();
						if(xm=="")continue;
						// The kind defaults to '1'. Global.GetHisVT may replace both code and kind
						// through its ref arguments, and an emptied code is skipped.
						type="1"; //默认是项目
						Global.GetHisVT(xm,ref xm,ref type);
						if(xm=="")continue;
						strsql=" insert into "+temptable +" values('"+SqlQuoteText(xm) +"' ,'"+SqlQuoteText(type)+"')";
						Global.ExecuteSQL(strsql);
					}					
				}
			}
			//for_    开始生成HIS项目列表
			//////////////////////////////////////////////////////////////////
			//初始化取值用表名
			tbkdname=Global.GetTempTableName()+"_tbkd";
			tbeyname=Global.GetTempTableName()+"_tbyj";
			tbhlname=Global.GetTempTableName()+"_tbhl";
			tbypname=Global.GetTempTableName()+"_tbyp";
			tbzxname=Global.GetTempTableName()+"_tbzx";
			tbex=Global.GetTempTableName()+"_tbEX";
    			tbkj=Global.GetTempTableName()+"_tbKJ";
			tbqrex=Global.GetTempTableName()+"_tbQREX";
			tbqrkj=Global.GetTempTableName()+"_tbQRKJ";
			tbypex=Global.GetTempTableName()+"_tbYPEX";
			tbypkj=Global.GetTempTableName()+"_tbYPKJ";
 
			// tbname and tbsource keep their last values when a rule carries none of the source
			// markers.
			tbname="";
			tbsource="";
			//开始生成临时取值表和实际取值表for
			for(i=0;i<saGJGZ.Count;i++)
			{
				gz=saGJGZ[i].ToString();
				sa1=new ArrayList();
				//If_ 如果已经选了这个项目的
				Global.GetFormulaPart(gz,"/X",";",sa1);
				// The /X part must hold exactly one value, the item code; rules with none or
				// several are ignored.
				if(sa1.Count!=1)continue;
				//if_ 筛选出符合统计类型的来
				strsql=" select zblx from "+Global.str_ys_yszb+" where bm='"+SqlQuoteText(sa1[0].ToString().Trim())+"'";
				// Only rules whose item has the requested zblx take part.
				if(Global.GetSingValue(strsql) != stype) continue;

				//if_  如果有人工干预的
				if(Global.IndexOfHList(gz)!=-1  && sa1[0].ToString().Trim()!=xmbm) 
				{
					//获得干预值
					gz=gz.Substring(Global.IndexOfHList(gz)+2);
					// Only the list up to the first ';' is used. Each entry removes every code
					// starting with it, and only that kind when GetHisVT yields one.
					if(gz.IndexOf(";")!=-1)gz=gz.Substring(0,gz.IndexOf(";"));
					gz=gz.Trim();
					if(gz=="")continue;
					sa=gz.Split(',');
					for(j=0;j<sa.GetLength(0);j++)
					{
						strsql=sa[j].Trim();
						if(strsql=="")continue;
						type="";
						Global.GetHisVT(strsql,ref strsql,ref type);
						if(strsql=="")continue;
						strsql=" delete from "+temptable+" where xmbm like '"+SqlQuoteText(strsql) +"%' ";
						if(type!="")strsql=strsql+" and lx='"+SqlQuoteText(type)+"'";
						Global.ExecuteSQL(strsql);
					}
				}
				else //if_  没有人工干预的
				{
					// Rules that are not for this item and are not matched by IndexOfHList have no
					// effect here.
					if(sa1[0].ToString().Trim()!=xmbm)continue;
					//开始分解公式
					if(progress!=null)
						progress.ShowText("    正在归集HIS数据..."  ); //
					//处理一下取值项目
					if(!GetHISData(gz,date))
					{
						if(progress!=null)
							progress.ShowText("*****错误: 归集规则 "+gz +" 中缺少数据来源的描述 "); //
						return false;
					}

					//确定数据取的表
					if(gz.IndexOf("/QRKJ")!=-1)
					{
						tbname=tbqrkj;
						tbsource=m_str_tbQRKJ;
					}
					else if(gz.IndexOf("/QREX")!=-1)
					{
						tbname=tbqrex;
						tbsource=m_str_tbQREX;
					}
					else if(gz.IndexOf("/YPKJ")!=-1)
					{
						tbname=tbypkj;
						tbsource=m_str_tbYPKJ;
					}
					else if(gz.IndexOf("/YPEX")!=-1)
					{
						tbname=tbypex;
						tbsource=m_str_tbYPEX;
					}
					else if(gz.IndexOf("/KJ")!=-1)
					{
						tbname=tbkj;
						tbsource=m_str_tbKJ;
					}
					else if(gz.IndexOf("/EX")!=-1)
					{
						tbname=tbex;
						tbsource=m_str_tbEX;
					}
					else if(gz.IndexOf("/KD")!=-1 )
					{
						tbname=tbkdname;
						tbsource=m_str_tbKD;
					}
					else if(gz.IndexOf("/YJ")!=-1 )
					{
						tbname=tbeyname;
						tbsource=m_str_tbYJ;
					}
					else if(gz.IndexOf("/HL")!=-1)
					{
						tbname=tbhlname;
						tbsource=m_str_tbHL;
					}
					else if(gz.IndexOf("/YP")!=-1)
					{
						tbname=tbypname;
						tbsource=m_str_tbYP;
					}
					else if(gz.IndexOf("/ZX")!=-1)
					{
						tbname=tbzxname;
						tbsource=m_str_tbZX;
					}
					// The rule is kept before it is upper-cased below. The later /KJ checks use
					// this copy and are case-sensitive.
					gzsrc=gz;
					//初始化为誊写表
					if(!saTemptableCreated.Contains(tbname))
					{
						// The source is copied only the first time a working table is used.
						// Zeroing happens in the copy, so consumed amounts stay consumed for later
						// rules while saTemptableCreated lists it.
						strsql=" select * into "+tbname +" from "+tbsource;
						Global.ExecuteSQL(strsql);
						saTemptableCreated.Add(tbname);
					}
						
						
					//分解公式
					if(progress!=null)
						progress.ShowText("    分解归集公式:"+gz ); //
					if(gz.IndexOf("=")==-1)
					{
						if(progress!=null)
							progress.ShowText("*****错误:公式中必须有 = "); //
						return false;
					}
					// After upper-casing, the left side of '=' holds the /K and /R selectors and
					// the right side holds the filters. "/K01;/R;=/ZY/SL" gives left "/K01;/R;"
					// and right "/ZY/SL".
					gz=gz.ToUpper();
					sa=gz.Split('=');
					if(sa.GetLength(0)!=2)
					{
						if(progress!=null)
							progress.ShowText("*****错误:公式中只能有一个“＝”"); //
						return false;
					}
					gsleft=sa[0];
					type=sa[1];
					sa1=new ArrayList();
					//参数 /K  考核单元
					Global.GetFormulaPart(gsleft,"/K",";",sa1);
					// A rule without /K gets a single empty entry, which selects every unit in
					// str_t_khdy.
					if(!(sa1.Count>0))sa1.Add("");
					tbks=Global.GetTempTableName()+"_ks";
					// The create fails harmlessly when the table already exists, and the following
					// delete then empties it for this rule.
					strsql=" create table "+tbks+" ( zrzx varchar(50))";
					Global.ExecuteSQL(strsql);
					Global.ExecuteSQL(" delete from "+tbks);
					//_for 开始处理考核单元
					for(j=0;j<sa1.Count;j++)
					{
						xm=sa1[j].ToString().Trim();
						//处理为空的情况
						if(xm=="")
						{
							strsql="  delete from "+tbks;
							Global.ExecuteSQL(strsql);
							strsql=" insert into "+tbks +" select bm from "+Global.str_t_khdy;
							Global.ExecuteSQL(strsql);
						}
							//if_ 处理按分类的情况
						else if(xm.IndexOf("/L")!=-1)
						{
							string vt="";
							string lx="";
							Global.GetLV(xm,ref vt,ref lx);
							if(lx=="")
							{
								if(progress!=null)
									progress.ShowText("*****错误:公式中缺少 /V"); //
								return false;
							}
							// GetSubSql turns the category and value into a where clause; the text
							// "(1=1" is its signal that the category is unsupported.
							strsql=Global.GetSubSql("责任中心",vt,lx,"");
							//未能得到正常取值时，退出
							if(strsql.Trim()=="(1=1")
							{
								if(progress!=null)
									progress.ShowText("*****错误:该类型没有被支持,请与我联系"); //
								return false;
							}
							strsql=" select bm from "+Global.str_t_khdy+" where "+strsql;
							// Deleting before inserting keeps each unit in the table once when
							// several entries select it.
							Global.ExecuteSQL(" delete from "+tbks +" where zrzx in ("+strsql+") ");
							Global.ExecuteSQL(" insert into "+tbks +" "+strsql +" ");
						}// 处理进定值的情况
						else
						{
							sa=xm.Split(',');
							for(int i1=0;i1<sa.GetLength(0);i1++)
							{
								xm=sa[i1].Trim();
								if(xm=="")continue;
								strsql=" delete from "+tbks +" where zrzx ='"+SqlQuoteText(xm) +"'";
								Global.ExecuteSQL(strsql);
								strsql=" insert into "+tbks+" values('"+SqlQuoteText(xm)+"')" ;
								Global.ExecuteSQL(strsql);
							}
						}

					} 
					//_for 开始处理科室人员单元
					Global.GetFormulaPart(gsleft,"/R",";",sa1);
					if(!(sa1.Count>0))sa1.Add("");
					//确定人员功能
					tbry=Global.GetTempTableName()+"_ry";
					strsql=" create table "+tbry +" ( zrzx varchar(50),rygh varchar(50))";
					Global.ExecuteSQL(strsql);
					Global.ExecuteSQL(" delete from "+tbry);
					//_for 处理计算中心人员表
					for(j=0;j<sa1.Count;j++)
					{
						xm=sa1[j].ToString().Trim();
						//处理为空的情况
						if(xm=="")
						{
							strsql="  delete from "+tbry;
							Global.ExecuteSQL(strsql);
							// An empty /R entry loads every staff member with their unit.
							strsql=" insert into "+tbry +" select zrzx,gh from "+Global.str_t_khry ;
							Global.ExecuteSQL(strsql);
						}
							//if_是多类进判断的
						else if(xm.IndexOf("/L")!=-1)
						{
							string vt="";
							string lx="";
							Global.GetLV(xm,ref vt,ref lx);
							if(lx=="")
							{
								if(progress!=null)
									progress.ShowText("*****错误:公式中缺少 /V"); //
								return false;
							}
							strsql=Global.GetSubSql("责任个人",vt,lx,"");
							//未能得到正常取值时，退出
							if(strsql.Trim()=="(1=1")
							{
								if(progress!=null)
									progress.ShowText("*****错误:该类型没有被支持,请与我联系"); //
								return false;
							}
							// Units and staff numbers are compared as one "unit number" string, so
							// a pair matches only when both parts match.
							Global.ExecuteSQL(" delete from "+tbry +" where zrzx+' '+rygh in (select zrzx+' '+gh from "+Global.str_t_khry+" where "+strsql+" )");
							Global.ExecuteSQL(" insert into "+tbry +" select zrzx,gh from "+Global.str_t_khry+" where "+strsql);
						}// if_是单值进判断的
						else
						{
							sa=xm.Split(',');
							for(int i1=0;i1<sa.GetLength(0);i1++)
							{
								xm=sa[i1].Trim();
								if(xm=="")continue;
								strsql=" delete from "+tbry +" where gh ='"+SqlQuoteText(xm) +"'";
								Global.ExecuteSQL(strsql);
								strsql=" insert into "+tbry +" select zrzx,gh from "+Global.str_t_khry +" where gh='"+SqlQuoteText(xm) +"'";
								Global.ExecuteSQL(strsql);
							}
						}

					}
					//if_清理不在科室范围内的人员求值
					strsql=" delete from "+tbry+ 
						" where zrzx not in (select zrzx from "+tbks+" )" ;
					Global.ExecuteSQL(strsql);
					//if_开始人员表处理
					strsql=" insert into "+tbry +" select distinct zrzx ,'  ' from "+tbry;
					Global.ExecuteSQL(strsql);
					strsql=" insert into "+tbry +" select distinct zrzx ,'$$$$' from "+tbry;
					Global.ExecuteSQL(strsql);

					//If_ 处理医保类型
					string strCB="	1=1	";
					// /FCB is tested before /CB because "/FCB" contains "/CB".
					if(type.IndexOf("/FCB")!=-1)
						strCB=" yblx='F' ";
					else if(type.IndexOf("/CB")!=-1)
						strCB=" yblx='T' ";
                
					//if_ 处理住院门诊条件
					string strMZZY="	1=1	";
					if(type.IndexOf("/MZ")!=-1)
						strMZZY=" mzzy='0' ";
					// When both /MZ and /ZY appear, /ZY wins because it is tested last.
					if(type.IndexOf("/ZY")!=-1)
						strMZZY=" mzzy='1' ";
				
					//if_ 处理组合项目条件
					string strZYMXFYJHSR=" 1=1 ";
					if(type.IndexOf("/ZHXM")!=-1)
						strZYMXFYJHSR=" zhxm='1' ";
				
					strMZZY = strMZZY + " and " + strZYMXFYJHSR;
					//处理收费项目条件
					xm="";
					gz=type;
					// A charge list on the right side replaces the code table as the filter.
					// "A1,B2" becomes " 1<>1 or ( hisxm like 'A1%' ...) or ( hisxm like 'B2%'
					// ...)"; the leading 1<>1 lets every term begin with "or".
					if(Global.IndexOfHList(gz)!=-1)
					{
						gz=gz.Substring(Global.IndexOfHList(gz)+2);
						if(gz.IndexOf(";")!=-1)gz=gz.Substring(0,gz.IndexOf(";"));
						gz=gz.Trim();
						if(gz!="")
						{
							xm=" 1<>1 ";
							sa=gz.Split(',');
							for(int i1=0;i1<sa.GetLength(0);i1++)
							{
								gz=sa[i1].Trim();
								if(gz!="")
								{
									flag="";
									Global.GetHisVT(gz,ref gz,ref flag);
									if(gz!="")
									{
										xm=xm+" or ( hisxm like '"+SqlQuoteText(gz) +"%' ";
										// When GetHisVT yields a kind, the term also requires that
										// flag.
										if(flag!="")xm=xm+" and flag='"+SqlQuoteText(flag) +"' )";
										else xm=xm+") ";
									}
								}
							}
						}
					}
				
					//if_ 建成绩库
					if(!saTemptableCreated.Contains(VELRETRO.ClassYSCacu.m_str_tbResult))
					{
						// The result table is created once and then shared by every item processed
						// while saTemptableCreated lists it.
						strsql=" create table "+VELRETRO.ClassYSCacu.m_str_tbResult+" ( xmbm varchar(50),zrzx varchar(50),rygh varchar(50),sj float ) ";
						Global.ExecuteSQL(strsql);
						saTemptableCreated.Add(VELRETRO.ClassYSCacu.m_str_tbResult);
					}
					//if_  结果插入成绩库
					string strcaculateitem="je";
					if(type.IndexOf("/SL")!=-1)strcaculateitem="sl";
					if(stype=="1")
						strcaculateitem="fz";
					else if(stype=="7")
						strcaculateitem="jj";
					//cal1 如果进行简单计算
					if(xm=="")
					{
						// For the KJ family of sources, rows are chosen by executing unit zxks in
						// the unit table instead of by unit-and-staff pairs.
						if(gzsrc.IndexOf("/KJ")!=-1 || gzsrc.IndexOf("/QRKJ")!=-1 || gzsrc.IndexOf("/YPKJ")!=-1 )
						{
							// The item code is a constant column, and amounts are summed per unit
							// and staff number. Codes are matched as "code kind" strings against
							// the code table.
							strsql=" insert into "+VELRETRO.ClassYSCacu.m_str_tbResult+" select '"+SqlQuoteText(xmbm)+"',zrzx,rygh,sum("+strcaculateitem +") from "+
								tbname+" where "+strCB+" and "+strMZZY+" and zxks in (select zrzx  from "+tbks+") and hisxm+' '+flag in ( select xmbm +' '+lx from "+temptable +") group by zrzx,rygh ";
							Global.ExecuteSQL(strsql);
							//清除掉已经计算过的数据
							strsql=" update "+tbname+" set "+strcaculateitem+"=0  where "+strCB+" and "+strMZZY+" and zxks in (select zrzx   from "+tbks+") and hisxm+' '+flag in ( select xmbm +' '+lx from "+temptable +")  ";
							Global.ExecuteSQL(strsql);
						}
						else
						{
							strsql=" insert into "+VELRETRO.ClassYSCacu.m_str_tbResult+" select '"+SqlQuoteText(xmbm)+"',zrzx,rygh,sum("+strcaculateitem +") from "+
								tbname+" where "+strCB+" and "+strMZZY+" and zrzx + ' '+rygh in (select zrzx +' '+rygh from "+tbry +") and hisxm+' '+flag in ( select xmbm +' '+lx from "+temptable +") group by zrzx,rygh ";
							Global.ExecuteSQL(strsql);
							//清除掉已经计算过的数据
							strsql=" update "+tbname+" set "+strcaculateitem+"=0  where "+strCB+" and "+strMZZY+" and zrzx + ' '+rygh in (select zrzx +' '+rygh from "+tbry +") and hisxm+' '+flag in ( select xmbm +' '+lx from "+temptable +")  ";
							Global.ExecuteSQL(strsql);
						}
					}
					else //cal2 如果进行条件计算
					{
						if(gzsrc.IndexOf("/KJ")!=-1 || gzsrc.IndexOf("/QRKJ")!=-1 || gzsrc.IndexOf("/YPKJ")!=-1 )
						{
							strsql=" insert into "+VELRETRO.ClassYSCacu.m_str_tbResult+" select '"+SqlQuoteText(xmbm)+"',zrzx,rygh,sum("+strcaculateitem +") from "+
								tbname+" where "+strCB+" and "+strMZZY+" and zxks in (select zrzx   from "+tbks+") and ( "+xm +" ) group by zrzx,rygh ";
							Global.ExecuteSQL(strsql);
							strsql=" update "+tbname+" set "+strcaculateitem+"=0  where "+strCB+" and "+strMZZY+" and zxks in (select zrzx   from "+tbks+") and ( "+xm +" )   ";
							Global.ExecuteSQL(strsql);

						}
						else
						{
							strsql=" insert into "+VELRETRO.ClassYSCacu.m_str_tbResult+" select '"+SqlQuoteText(xmbm)+"',zrzx,rygh,sum("+strcaculateitem +") from "+
								tbname+" where "+strCB+" and "+strMZZY+" and zrzx + ' '+rygh in (select zrzx +' '+rygh from "+tbry +") and ( "+xm +" ) group by zrzx,rygh ";
							Global.ExecuteSQL(strsql);
							strsql=" update "+tbname+" set "+strcaculateitem+"=0  where "+strCB+" and "+strMZZY+" and zrzx + ' '+rygh in (select zrzx +' '+rygh from "+tbry +") and ( "+xm +" )   ";
							Global.ExecuteSQL(strsql);
						}
					} 

				}//if_  没有人工干预的结束
			}//for_  开始生成临时取值表和实际取值表
			// True is also returned when no rule for this item was found, in which case nothing is
			// inserted.
			return true;
		}
		#endregion

	}
}
