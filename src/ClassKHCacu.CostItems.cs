/*
 * Builds per-department or per-person totals for one cost item from accounting data and writes
 * them to the shared result table. CBXM first fills a temp table with the item codes the item
 * covers. It then walks the rules in saGJGZ whose item type matches stype: rules of other items
 * remove codes they claim through /H, and each rule of this item chooses departments (/K) and
 * people (/R), sums the matching source rows into m_str_tbResult and zeroes them.
 * saTemptableCreated records which temp tables already exist, so the source and result tables are
 * built only once. A formula error is shown through the optional progress window and makes the
 * call return false.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VELRETRO
{
	public partial class ClassKHCacu
	{
        /// <summary>
        /// The first character of stype selects the code catalog and the full stype selects the
        /// source table. date needs at least six characters: Substring(0,6) throws on anything
        /// shorter. saGJGZ is the caller's own list and can be extended here.
        /// </summary>
        static bool CBXM(string xmbm,string stype,FormProgressNew progress,ArrayList saGJGZ,string m_strFPFS,string date) 
		{
			//校验公式并导入成本项目
			string cmdText = "";
			string sj = "";
			// Formula lines of type 'J' are read in line order. Each line is either a /L.../V
			// class selector or a comma list of item codes.
			cmdText=" select gs from "+Global.str_t_jxkhzb_gs+" where bm='"+EscapeSqlLiteral(xmbm) +"' and type='J' order by line" ;
			ArrayList saFormula=new ArrayList();
			Global.FillArrayList1(saFormula,cmdText);
			string tbcbxm=Global.GetTempTableName()+"_cbxm";
			// xmbm is the primary key, so inserting an existing code would fail; the explicit-list
			// branch below deletes each code before inserting it.
			cmdText=" create table "+tbcbxm +" (xmbm varchar(50) primary key (xmbm) )";
			Global.ExecuteSQL(cmdText);
			// With no formula lines the item covers the whole catalog for its type: first
			// character 2 or 8 reads income items, 4 reads expense items, and exactly "5" reads
			// allocation basis entries.
			if (saFormula.Count<=0) 
			{
				if (stype[0]=='2' || stype[0]=='8') 
					cmdText=" insert into "+tbcbxm +" select dm from "+Global.str_t_sr_xm ;
				else if (stype[0]=='4') 
					cmdText=" insert into "+tbcbxm +" select dm from "+Global.str_t_zc_xm ;
				else if (stype=="5")
					cmdText=" insert into "+tbcbxm +" select dm from "+Global.str_t_fpyj;
				Global.ExecuteSQL(cmdText);
			}
			else 
			{
				for (int i=0;i<saFormula.Count;i++ )  
				{
					sj=saFormula[i].ToString();
					sj=sj.Trim();
					if (sj=="") 
						continue;
					// Full-width and half-width exclamation marks both end the usable text, e.g.
					// "101,102 ！x" becomes "101,102".
					sj=sj.Replace("！","!");
					if (sj.IndexOf("!")!=-1)
						sj=sj.Substring(0,sj.IndexOf("!"));
					sj=sj.Trim();
					if (sj=="") 
						continue;
					if (progress!=null) 
						progress.ShowText("    处理:"+sj);
					// Lowercase switches are raised so that the IndexOf checks and GetLV find /L
					// and /V.
					sj=sj.Replace("/l","/L");
					sj=sj.Replace("/v","/V");
					if (sj.IndexOf("/L")!=-1)
					{
						string classtype="";
						string classvalue="";
						Global.GetLV(sj,ref classtype,ref classvalue);
						if (classvalue=="")  
						{
							if (progress!=null) 
								progress.ShowText("*****错误:公式中缺少 /V");
							return false;
						}
						// Only the three catalog types can resolve a class selector; a line for
						// any other type is skipped.
						if (stype[0]=='4') 
							cmdText=Global.GetSubSql("支出项目",classtype,classvalue,"");
						else if (stype[0]=='2' || stype[0]=='8') 
							cmdText=Global.GetSubSql("收入项目",classtype,classvalue,"");
						else if (stype=="5")
							cmdText=Global.GetSubSql("分配依据",classtype,classvalue,"");
						else continue;
						// A GetSubSql result of "(1=1" is treated as an unsupported class type and
						// stops the whole call.
						if (cmdText.Trim()=="(1=1") 
						{
							if (progress!=null) 
								progress.ShowText("*****错误:该类型没有被支持,请与我联系");
							return false;
						}
						if (stype[0]=='2' || stype[0]=='8') 
							cmdText=" insert into "+tbcbxm +" select dm from "+Global.str_t_sr_xm +
								" where  "+cmdText ;
						else if (stype[0]=='4') 
							cmdText=" insert into "+tbcbxm +" select dm from "+Global.str_t_zc_xm +
								" where  "+cmdText ;
						else if (stype=="5")
							cmdText=" insert into "+tbcbxm +" select dm from "+Global.str_t_fpyj +
								" where  "+cmdText ;
						Global.ExecuteSQL(cmdText);
					}
					else 
					{
						// An explicit list such as "101, 102," adds 101 and 102; blank entries are
						// ignored.
						string[] ssj=sj.Split(',');
						for (int j=0;j<ssj.GetLength(0);j++) 
						{
							sj=ssj[j].Trim();
							if (sj=="") 
								continue;
							cmdText=" delete from "+tbcbxm +" where xmbm ='"+EscapeSqlLiteral(sj)+"'";
							Global.ExecuteSQL(cmdText);
							cmdText=" insert into "+tbcbxm +" values('"+EscapeSqlLiteral(sj)+"')";
							Global.ExecuteSQL(cmdText);
						}
						
					}
				}
			}
			string tbkd=Global.GetTempTableName()+"_tbkd";
			bool resultCleared=false;
			
			//校验公式行
			bool existXM=false;
			// If no rule exists for this item, the default "/X<code>;=" is appended. Its empty
			// sides select every department and person and the code table built above. The entry
			// stays in the caller's list.
			for (int i=0;i<saGJGZ.Count;i++) 
			{
				sj=saGJGZ[i].ToString();
				if (Global.IsRuleFor(sj,xmbm)) 
					existXM=true;
			}
			if (!existXM) 
				saGJGZ.Add("/X"+xmbm+";=");
			for (int i=0;i<saGJGZ.Count;i++) 
			{
				sj=saGJGZ[i].ToString();
				ArrayList saClass=new ArrayList();
				Global.GetFormulaPart(sj,"/X",";",saClass);
				// A rule without exactly one /X part is skipped.
				if (saClass.Count!=1) 
					continue;
				//检查成本项目类型是否与传入的类型一致
				cmdText=" select zblx from "+Global.str_t_JXKHZB +" where bm='"+EscapeSqlLiteral(saClass[0].ToString().Trim())+"'";
				// The rule's item type from the indicator table must equal stype as a string;
				// otherwise the rule is ignored.
				if (Global.GetSingValue(cmdText)!=stype) 
					continue;
				// A rule of another item that has /H removes from this item's code table every
				// code starting with a listed prefix. The removal happens when that rule is
				// reached, so it affects only this item's rules that come later in saGJGZ.
				if (sj.IndexOf("/H")!=-1 && saClass[0].ToString().Trim()!=xmbm) 
				{
					sj=sj.Substring(sj.IndexOf("/H")+2);
					if (sj.IndexOf(";")!=-1) 
						sj=sj.Substring(0,sj.IndexOf(";"));
					sj=sj.Trim();
					if (sj=="") 
						continue;
					string[] ssj=sj.Split(',');
					for (int j=0;j<ssj.GetLength(0);j++) 
					{
						sj=ssj[j].Trim();
						if (sj=="") 
							continue;
						string viewtype="";
						Global.GetHisVT(sj,ref sj,ref viewtype);
						if (sj=="") 
							continue;
						cmdText=" delete from "+tbcbxm +" where xmbm like '"+EscapeSqlLiteral(sj)+"%' ";
						Global.ExecuteSQL(cmdText);
					}
				}
				if (saClass[0].ToString().Trim()!=xmbm) 
					continue;
				// For example /BA,B; gives bgly in ('','A','B'); the leading '' keeps the list
				// valid.
				string bgly=" 1=1 ";
				if (sj.IndexOf("/B")!=-1) 
				{
					ArrayList listClass=new ArrayList();
					Global.GetFormulaPart(sj,"/B",";",listClass);
					if (listClass.Count==1) 
					{
						string[] s=listClass[0].ToString().Split(',');
						bgly=" bgly in (''";
						for (int k=0;k<s.GetLength(0);k++) 
							bgly=bgly+",'"+EscapeSqlLiteral(s[k])+"'";
						bgly=bgly+")";
					}
				}
				// With date "202403" all months from 202403 on match. With an eight-character date
				// only that exact datetime matches.
				string datetime="  substring(datetime,1,6)>='"+EscapeSqlLiteral(date.Substring(0,6))+"'  ";
				if (date.Length==8) 
					datetime=" datetime ='"+EscapeSqlLiteral(date)+"' ";
				// The source table is built once per name. The bgly and datetime filters of the
				// first rule that builds it apply to every later rule. Types 20, 40 and 5 add
				// department totals from the _K table with a rygh of two spaces. Types 21, 41 and
				// 8 hold only person rows, and type 8 sums the sl column.
				if (!saTemptableCreated.Contains(tbkd)) 
				{
					if (stype=="20") 
					{
						//收入表
						cmdText=" select zrzx,rygh,xmbm,sum(sj) sj into "+tbkd +
							" from "+Global.str_t_hssj_R +" where type='收入' and "+bgly +
							" and "+datetime +
							" group by zrzx,rygh,xmbm";
						Global.ExecuteSQL(cmdText);
						cmdText=" insert into "+tbkd+" select zrzx,'  ',xmbm,sum(sj) from "+Global.str_t_hssj_K+
							" where type='收入' and "+bgly +
							"  and "+datetime +
							" group by zrzx,xmbm";
						Global.ExecuteSQL(cmdText);
					}
					else if (stype=="40") 
					{
						//支出表
						cmdText=" select zrzx,rygh,xmbm,sum(sj) sj into "+tbkd +
							" from "+Global.str_t_hssj_R +" where type='支出' and "+bgly +
							"  and "+datetime +
							" group by zrzx,rygh,xmbm";
						Global.ExecuteSQL(cmdText);
						cmdText=" insert into "+tbkd+" select zrzx,'  ',xmbm,sum(sj) from "+Global.str_t_hssj_K+
							" where type='支出' and "+bgly +
							"  and "+datetime +
							" group by zrzx,xmbm";
						Global.ExecuteSQL(cmdText);
					}
					else if (stype=="21") 
					{
						//收入计提表
						cmdText=" select zrzx,rygh,xmbm,sum(sj) sj into "+tbkd +
							" from "+Global.str_t_sr_R +"  where  "+bgly +
							"  and "+datetime +
							"   group by zrzx,rygh,xmbm";
						Global.ExecuteSQL(cmdText);
					}
					else if (stype=="41") 
					{
						//支出计提表
						cmdText=" select zrzx,rygh,xmbm,sum(sj) sj into "+tbkd +" from "+Global.str_t_zc_R +"  where "+bgly +
							"  and "+datetime +
							" group by zrzx,rygh,xmbm";
						Global.ExecuteSQL(cmdText);
					}
					else if (stype=="5") 
					{
						//分配依据
						cmdText=" select zrzx,rygh,xmbm,sum(sj) sj into "+tbkd +
							" from "+Global.str_t_hssj_R +" where type like '%分配依据' and "+bgly +
							"  and "+datetime +
							" group by zrzx,rygh,xmbm";
						Global.ExecuteSQL(cmdText);
						cmdText=" insert into "+tbkd+" select zrzx,'  ',xmbm,sum(sj) from "+Global.str_t_hssj_K+
							" where type like '%分配依据' and "+bgly +
							"   and "+datetime +
							" group by zrzx,xmbm";
						Global.ExecuteSQL(cmdText);
					}
                    else if (stype == "8")
                    {
                        //劳务性收入
                        cmdText = " select zrzx,rygh,xmbm,sum(sl) sj into " + tbkd +
                            " from tb" + Global.m_strZT + Global.m_strDate + "_fycfs   where "+datetime +
                            " group by zrzx,rygh,xmbm";
                        Global.ExecuteSQL(cmdText);
                    }
					saTemptableCreated.Add(tbkd);
				}
                //面向重新分配历史数据的处理，增加了人姓名对重新分配的人的归属过度;
                cmdText = @"update " + tbkd + " set rygh=b.ryjs_cbhs from "+tbkd+" a, tb"+Global.m_strZT+Global.m_strDate+"_KHRYBMDZ b" +
                    " where a.rygh=b.ryjs_his";
                Global.ExecuteSQL(cmdText);
                cmdText = @"update " + tbkd + " set zrzx=b.zrzx_cbhs from " + tbkd + " a, tb" + Global.m_strZT + Global.m_strDate + "_KHDYBMDZ b" +
                    " where a.zrzx=b.zrzx_his";
                Global.ExecuteSQL(cmdText);
                //处理
				if (progress!=null) 
					progress.ShowText("    分解归集公式:"+sj);
				// A rule needs exactly one '='. The left side chooses who receives the amounts,
				// and the right side chooses which codes are summed.
				if (sj.IndexOf("=")==-1) 
				{
					if (progress!=null) 
						progress.ShowText("*****错误:公式中必须有 = ");
					return false;
				}
				// Upper-casing lets lowercase switches such as /k and /r match.
				sj=sj.ToUpper();//可能会有 /r /k 大小写
				string[] ssj1=sj.Split('=');
				if (ssj1.GetLength(0)!=2) 
				{
					if (progress!=null) 
						progress.ShowText("*****错误:公式中只能有一个“＝”");
					return false;
				}
				string sleft=ssj1[0];
				string sright=ssj1[1];
				ArrayList saArr=new ArrayList();

				// No /K part becomes a single empty entry, which means all departments.
				Global.GetFormulaPart(sleft,"/K",";",saArr);
				if (saArr.Count<=0) 
					saArr.Add("");
				string tbks=Global.GetTempTableName()+"_ks";
				cmdText=" create table "+tbks +" ( zrzx varchar(50))" ;
				Global.ExecuteSQL(cmdText);
				// Entries are applied in order. An empty entry or /E rebuilds the full department
				// list. /L and explicit lists add departments, deleting each first so none appears
				// twice. For example "/ED1,D2" gives every department except D1 and D2.
				for (int j=0;j<saArr.Count;j++) 
				{
					sj=saArr[j].ToString().Trim();
					if (sj=="") 
					{
						cmdText=" delete from "+tbks ;
						Global.ExecuteSQL(cmdText);
						cmdText=" insert into "+tbks + " select bm from "+Global.str_t_khdy;
						Global.ExecuteSQL(cmdText);
					}
					else if (sj.IndexOf("/L")!=-1)
					{
						string classtype="";
						string classvalue="";
						Global.GetLV(sj,ref classtype,ref classvalue);
						if (classvalue=="")  
						{
							if (progress!=null) 
								progress.ShowText("*****错误:公式中缺少 /V");
							return false;
						}
						cmdText=Global.GetSubSql("责任中心",classtype,classvalue,"");
						if (cmdText.Trim()=="(1=1") 
						{
							if (progress!=null) 
								progress.ShowText("*****错误:该类型没有被支持,请与我联系");
							return false;
						}
						cmdText=" select bm from "+Global.str_t_khdy+" where "+cmdText;
						Global.ExecuteSQL(" delete from "+tbks +" where zrzx in ("+cmdText+") ");
						Global.ExecuteSQL(" insert into "+tbks +" "+cmdText+" ");
					}		
					else if (sj.IndexOf("/E")!=-1) 
					{
						//去除
						sj=sj.Substring(2);
						cmdText=" delete from "+tbks ;
						Global.ExecuteSQL(cmdText);
						cmdText=" insert into "+tbks + " select bm from "+Global.str_t_khdy;
						Global.ExecuteSQL(cmdText);
						string[] ssj=sj.Split(',');
						for (int k=0;k<ssj.GetLength(0);k++) 
						{
							sj=ssj[k].Trim();
							if (sj=="") 
								continue;
							cmdText=" delete from "+tbks +" where zrzx ='"+EscapeSqlLiteral(sj)+"'";
							Global.ExecuteSQL(cmdText);
						}
					}		
					else 
					{
						string[] ssj=sj.Split(',');
						for (int k=0;k<ssj.GetLength(0);k++) 
						{
							sj=ssj[k].Trim();
							if (sj=="") 
								continue;
							cmdText=" delete from "+tbks +" where zrzx ='"+EscapeSqlLiteral(sj)+"'";
							Global.ExecuteSQL(cmdText);
							cmdText=" insert into "+tbks +" values('"+EscapeSqlLiteral(sj)+"')";
							Global.ExecuteSQL(cmdText);
						}
						
					}
				}
				// /R works like /K, but on person and department pairs taken from the staff table.
				Global.GetFormulaPart(sleft,"/R",";",saArr);
				if (saArr.Count<=0) 
					saArr.Add("");
				string tbry=Global.GetTempTableName()+"_ry";
				cmdText=" create table "+tbry +" ( zrzx varchar(50),rygh varchar(50))" ;
				Global.ExecuteSQL(cmdText);
				for (int j=0;j<saArr.Count;j++) 
				{
					sj=saArr[j].ToString().Trim();
					if (sj=="") 
					{
						cmdText=" delete from "+tbry;
						Global.ExecuteSQL(cmdText);
						cmdText=" insert into "+tbry+" select zrzx,gh from "+Global.str_t_khry;
						Global.ExecuteSQL(cmdText);
					}
					else if (sj.IndexOf("/L")!=-1)
					{
						string classtype="";
						string classvalue="";
						Global.GetLV(sj,ref classtype,ref classvalue);
						if (classvalue=="")  
						{
							if (progress!=null) 
								progress.ShowText("*****错误:公式中缺少 /V");
							return false;
						}
						cmdText=Global.GetSubSql("责任个人",classtype,classvalue,"");
						if (cmdText.Trim()=="(1=1") 
						{
							if (progress!=null) 
								progress.ShowText("*****错误:该类型没有被支持,请与我联系");
							return false;
						}
						// The key zrzx+' '+rygh identifies one person within one department.
						Global.ExecuteSQL(" delete from "+tbry +" where zrzx+' '+rygh in (select zrzx+' '+gh from "+Global.str_t_khry+" where "+cmdText+" )");
						Global.ExecuteSQL(" insert into "+tbry +" select zrzx,gh from "+Global.str_t_khry+" where "+cmdText);
					}
					else 
					{
						string[] ssj=sj.Split(',');
						for (int k=0;k<ssj.GetLength(0);k++) 
						{
							sj=ssj[k].Trim();
							if (sj=="") 
								continue;
							cmdText=" delete from "+tbry +" where rygh ='"+EscapeSqlLiteral(sj)+"'";
							Global.ExecuteSQL(cmdText);
							cmdText=" insert into "+tbry +" select zrzx,gh from "+Global.str_t_khry +" where gh='"+EscapeSqlLiteral(sj)+"'";
							Global.ExecuteSQL(cmdText);
						}
						
					}
				}
				//保证所涉及皆有效
				cmdText=" delete from "+tbry + " where zrzx not in (select zrzx from "+tbks+" )";
				Global.ExecuteSQL(cmdText);
				cmdText=" insert into "+tbry + " select distinct zrzx ,'  ' from "+tbry ;
				Global.ExecuteSQL(cmdText);
				//处理右边
				string hisfrom="";
				// A /H on the right side replaces the code table filter with prefix matches, e.g.
				// /H51,52 gives 1<>1 or (xmbm like '51%') or (xmbm like '52%'). If every entry is
				// blank, the filter matches nothing.
				sj=sright;
				if (sj.IndexOf("/H")!=-1) 
				{
					sj=sj.Substring(sj.IndexOf("/H")+2);
					if (sj.IndexOf(";")!=-1) 
						sj=sj.Substring(0,sj.IndexOf(";"));
					sj=sj.Trim();
					if (sj!="") 
					{
						hisfrom=" 1<>1 ";
						string[] ss=sj.Split(',');
						for (int j=0;j<ss.GetLength(0);j++) 
						{
							sj=ss[j].Trim();
							if (sj!="") 
							{
								string viewtype="";
								Global.GetHisVT(sj,ref sj,ref viewtype);
								if (sj!="") 
								{
									hisfrom=hisfrom+" or ( xmbm like '"+EscapeSqlLiteral(sj)+"%' ";
									hisfrom=hisfrom+") ";
								}
							}
						}
					}
				}
				// The result table is created on first use. In later calls, this item's earlier
				// rows are removed once, before its first rule.
				if (!saTemptableCreated.Contains(m_str_tbResult)) 
				{
					cmdText=" create table "+m_str_tbResult+" ( xmbm varchar(50),zrzx varchar(50),rygh varchar(50),sj float ) " ;
					Global.ExecuteSQL(cmdText);
					saTemptableCreated.Add(m_str_tbResult);
				}
				else 
				{
					// The result table is shared across items, so only this item's earlier rows
					// are cleared, once before the item's first formula line.
					if (!resultCleared) 
					{
						cmdText=" delete from "+m_str_tbResult+" where xmbm ='"+EscapeSqlLiteral(xmbm)+"'";
						Global.ExecuteSQL(cmdText);
					}
				}
				resultCleared=true;
				if (hisfrom=="") 
				{
					// An allocation mode containing 个人 splits by person; any other mode splits by
					// department.
					if (m_strFPFS.IndexOf("个人")!=-1) 
					{
						//去掉离职的
						cmdText=" delete from "+tbkd + " where zrzx+' '+rygh in ( select zrzx+' '+gh from "+Global.str_t_khry +")" +
							" and zrzx+' '+rygh not in (select zrzx +' '+rygh from "+tbry+") " ;
						Global.ExecuteSQL(cmdText);
						//收款不变，月份变,分到现在的归属，以部门为主
						cmdText=" update "+tbkd +" set zrzx=b.zrzx from "+tbkd+" a, "+tbry +" b where a.rygh=b.rygh and a.rygh<>'  ' ";
						Global.ExecuteSQL(cmdText);
						//按部门，人员的主线拆分
						cmdText=" insert into "+m_str_tbResult+
							" select '"+EscapeSqlLiteral(xmbm)+"',zrzx,rygh,sum(sj) from "+tbkd +
							" where   zrzx + ' '+rygh in (select zrzx +' '+rygh from "+tbry+")" +
							" and xmbm in ( select xmbm   from "+tbcbxm+")"+
							" group by zrzx,rygh ";
						Global.ExecuteSQL(cmdText);
						//置0，只能用update，用后，进行下一个下匹配
						cmdText=" update "+tbkd +" set sj=0  where   zrzx + ' '+rygh in (select zrzx +' '+rygh from "+tbry+")" +
							" and xmbm in ( select xmbm   from "+tbcbxm+")  ";
						Global.ExecuteSQL(cmdText);
					}
					else 
					{
						//按部门，人员的主线拆分
						cmdText=" insert into "+m_str_tbResult+
							" select '"+EscapeSqlLiteral(xmbm)+"',zrzx,'',sum(sj) from "+tbkd +
							" where   zrzx  in (select zrzx  from "+tbks+")" +
							" and xmbm in ( select xmbm   from "+tbcbxm+")"+
							" group by zrzx,rygh ";
						Global.ExecuteSQL(cmdText);
						//置0，只能用update，用后，进行下一个下匹配
						cmdText=" update "+tbkd +" set sj=0  where   zrzx  in (select zrzx   from "+tbks+")" +
							" and xmbm in ( select xmbm   from "+tbcbxm+")  ";
						Global.ExecuteSQL(cmdText);
					}
				}
				else 
				{
					// This follows the same person and department steps, but selects source rows
					// by the /H prefixes instead of by the code table.
					if (m_strFPFS.IndexOf("个人")!=-1) 
					{
						//去掉离职的
						cmdText=" delete from "+tbkd + " where zrzx+' '+rygh in ( select zrzx+' '+gh from "+Global.str_t_khry +")" +
							" and zrzx+' '+rygh not in (select zrzx +' '+rygh from "+tbry+") " ;
						Global.ExecuteSQL(cmdText);
						//收款不变，月份变,分到现在的归属，以部门为主
						cmdText=" update "+tbkd +" set zrzx=b.zrzx from "+tbkd+" a, "+tbry +" b where a.rygh=b.rygh and a.rygh<>'  ' ";
						Global.ExecuteSQL(cmdText);
						//按部门，人员的主线拆分
						cmdText=" insert into "+m_str_tbResult+
							" select '"+EscapeSqlLiteral(xmbm)+"',zrzx,rygh,sum(sj) from "+tbkd +
							" where   zrzx + ' '+rygh in (select zrzx +' '+rygh from "+tbry+")" +
							" and ( "+hisfrom+" )"+
							" group by zrzx,rygh ";
						Global.ExecuteSQL(cmdText);
						//置0，只能用update，用后，进行下一个下匹配
						cmdText=" update "+tbkd +" set sj=0  where  zrzx + ' '+rygh in (select zrzx +' '+rygh from "+tbry+")"+
							" and ( "+hisfrom+" )   ";
						Global.ExecuteSQL(cmdText);
					}
					else 
					{
						//按部门，人员的主线拆分
						cmdText=" insert into "+m_str_tbResult+
							" select '"+EscapeSqlLiteral(xmbm)+"',zrzx,'',sum(sj) from "+tbkd +
							" where   zrzx   in (select zrzx   from "+tbks+")" +
							" and ( "+hisfrom+" )"+
							" group by zrzx,rygh ";
						Global.ExecuteSQL(cmdText);
						//置0，只能用update，用后，进行下一个下匹配
						cmdText=" update "+tbkd +" set sj=0  where  zrzx   in (select zrzx   from "+tbks+")" +
							" and ( "+hisfrom+" )   ";
						Global.ExecuteSQL(cmdText);
					}
				}
			}
			// Reached after every rule has been processed.
			return true;
		}

		/// <summary>
		/// Doubles single quotes, e.g. a'b becomes a''b, and turns null into an empty string. It
		/// only applies to values placed inside quotes; table names and GetSubSql fragments are
		/// joined into the SQL as they are.
		/// </summary>
		private static string EscapeSqlLiteral(string value)
		{
			return value == null ? "" : value.Replace("'", "''");
		}
    }
}
