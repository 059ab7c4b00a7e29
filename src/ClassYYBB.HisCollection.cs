/*
 * Builds one HIS-derived indicator value per department and person and appends it to a shared
 * result table. HISXM first turns the indicator's 'Y' formula lines into a temporary list of HIS
 * item codes with type flags. It then walks the collection rules for the indicator type: rules for
 * other indicators that carry an item list remove those items from the list. The rule for this
 * indicator picks a copied source table, narrows departments and persons, sums the chosen column
 * into m_str_tbResult and zeroes the rows it summed. The list saTemptableCreated holds which work
 * tables already exist across calls.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Data.SqlClient;
using Microsoft.Win32;
using System.Drawing.Imaging;
using Microsoft.Office.Interop.Owc11;

using DevExpress.XtraEditors;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking; 
using System.Management;

using ICSharpCode.SharpZipLib;

namespace VELRETRO
{
	public partial class ClassYYBB
	{
        /// <summary>
        /// Returns false, with a message on progress when given, as soon as a definition or rule is
        /// malformed; true once every rule in saGJGZ has been handled. Rows already inserted or
        /// zeroed before a false return stay in the work tables.
        /// </summary>
        public static bool HISXM(string xmbm, string stype, FormProgressNew progress, ArrayList saGJGZ, string date)
        {
			string sql="";
			ArrayList ary=new ArrayList ();
			
			// Only the indicator's 'Y' definition lines are read, in their stored line order; each
			// line is one item definition.
			sql=" select gs from "+Global.str_ys_yszbdy+" where bm='"+SqlLiteral(xmbm)+"' and type='Y' order by line";		
            Global.FillArrayList1(ary , sql);
            // The HIS prefix is looked up once and cached; it is prepended to his_srxm in the
            // queries below.
            if (m_constr_his == null) m_constr_his = Global.GetHISConnstr(); 
            if (progress != null) progress.ShowText("正在组织人员表...");

            Global.GetMZZYRY("jxkh", m_strTT_zy, m_strTT_mz);
			 
			 
			string  tbhisxm;
			tbhisxm=Global.GetTempTableName() +"_hisxm";
			// Dropped first so a table left by an earlier run does not block the create; the
			// return value is not checked.
			Global.ExecuteSQL(" drop table "+tbhisxm);
			sql=" create table "+tbhisxm+" (xmbm varchar(50), lx varchar(10) primary key (xmbm,lx) )";
            Global.ExecuteSQL(sql);
			
			for(int i=0;i<ary.Count ;i++)
			{
				string strsrxmmc=ary[i].ToString();
				strsrxmmc=strsrxmmc.Trim ();
				if (strsrxmmc=="")continue;
				
				// The full-width '！' is treated like '!', and everything from the first '!' on is
				// dropped, so "A01,A02!x" keeps only "A01,A02".
				strsrxmmc=strsrxmmc.Replace ("！","!"); 
				if (strsrxmmc.IndexOf("!")!=-1)
					strsrxmmc=strsrxmmc.Substring (0,strsrxmmc.IndexOf("!"));	
				strsrxmmc=strsrxmmc.Trim ();
				if (strsrxmmc=="")continue;
				if (progress!=null) progress.ShowText ("    处理:"+strsrxmmc);
				
				string lx;
				
                // Lower-case markers are upper-cased so one search finds "/L" and "/V" in either
                // case.
                strsrxmmc = strsrxmmc.Replace("/l", "/L");
                strsrxmmc = strsrxmmc.Replace("/v", "/V");

				// A line of the form "/L<type>/V<list>" names HIS categories by type; e.g. "/L药品/V
				// A,B" gives lx "0" and list " A,B", whose sub_flag values are expanded into item
				// codes.
				if (strsrxmmc.IndexOf("/L")!=-1)
				{
                    if (strsrxmmc.IndexOf("/V") == -1)
					{
                        if (progress != null) progress.ShowText("    定义错误:" + strsrxmmc + " ---类型定义缺少 /V ");
						return false;
					}
                    strsrxmmc = strsrxmmc.Substring(strsrxmmc.IndexOf("/L")+2);
                    lx = strsrxmmc.Substring(0, strsrxmmc.IndexOf("/V")).Trim ();
                    strsrxmmc = strsrxmmc.Substring(strsrxmmc.IndexOf("/V") + 2);

					if	(lx=="药品")
						lx="0";
					else if	(lx=="医疗项目")
						lx="1";
					else if	(lx=="卫材")
						lx="2";
					else
					{
                        if (progress != null) progress.ShowText("    定义错误:" + lx + " ---" + lx + "类型定义不可识别 ");
						return false;
					}

                    // Full-width commas and both kinds of semicolon become ',' so the list can be
                    // split on one separator.
                    strsrxmmc = strsrxmmc.Replace("，", ",");
                    strsrxmmc = strsrxmmc.Replace(";", ",");
                    strsrxmmc = strsrxmmc.Replace("；", ",");
                    strsrxmmc = strsrxmmc.Trim();
					
					if (strsrxmmc=="")
					{
                        if (progress != null) progress.ShowText("    定义错误:" + strsrxmmc + " ---类型定义缺少 /V值 ");
						return false;
					}
                    string[] saXMHIS = strsrxmmc.Split(','); 
	
					for (int j=0;j<saXMHIS.GetLength(0);j++)
					{
						strsrxmmc=saXMHIS[j].Trim ();
						if (strsrxmmc=="")continue;
						
						sql=" insert into "+tbhisxm+" select distinct  code  ,flag from "+m_constr_his+"his_srxm where flag='"+SqlLiteral(lx)+"' and sub_flag='"+SqlLiteral(strsrxmmc)+"'"; 	
						// If the insert-select returns -1, the same codes are read into memory and
						// inserted one row at a time; empty codes are skipped there.
						if (-1==Global.ExecuteSQL(sql))
						{
							sql=" select distinct   code    from "+m_constr_his+"his_srxm where flag='"+SqlLiteral(lx)+"' and sub_flag='"+SqlLiteral(strsrxmmc)+"'"; 	
                            ArrayList S2 = new ArrayList();
                            Global.FillArrayList1(S2, sql);
                            foreach (string s in S2)
							{
                                if (s.Length > 0)
								{
                                    sql = "insert into " +tbhisxm+ " values('" +SqlLiteral(s)+ "','" +SqlLiteral(lx)+ "')";
									Global.ExecuteSQL(sql);
								}
							}
						}
					}
				}
				else
				{
                    // A line without "/L" lists item codes directly; each gets type "1" unless
                    // GetHisVT changes it.
                    strsrxmmc = strsrxmmc.Replace("，", ",");
                    strsrxmmc = strsrxmmc.Replace(";", ",");
                    strsrxmmc = strsrxmmc.Replace("；", ",");
                    strsrxmmc = strsrxmmc.Trim();
					
					if (strsrxmmc=="")
					{
                        if (progress != null) progress.ShowText("    定义错误:" + strsrxmmc + " ---类型定义缺少 /V值 ");
						return false;						 
					}
                    string[] saXMHIS = strsrxmmc.Split(','); 
	
					for (int j=0;j<saXMHIS.GetLength(0);j++)
					{
						strsrxmmc=saXMHIS[j].Trim ();
						if (strsrxmmc=="")continue;
						
						lx="1";
                        // GetHisVT may rewrite both the code and its type; a code it leaves empty
                        // is skipped.
                        Global.GetHisVT(strsrxmmc, ref strsrxmmc, ref lx);
						if (strsrxmmc=="")continue;

                        sql = " insert into " +tbhisxm+ " values('" +SqlLiteral(strsrxmmc)+ "' ,'" +SqlLiteral(lx)+ "')";
						Global.ExecuteSQL(sql);
					}
				}
			}
			
			
			
			string tbkd,tbyj,tbhl,tbyp,tbzx,tbex,tbkj;
            string tbqrex,tbqrkj,tbypex,tbypkj;
            string tb,tbst;
            tbkd = Global.GetTempTableName() + "_tbkd";
            tbyj = Global.GetTempTableName() + "_tbyj";
            tbhl = Global.GetTempTableName() + "_tbhl";
            tbyp = Global.GetTempTableName() + "_tbyp";
            tbzx = Global.GetTempTableName() + "_tbzx";
            tbex = Global.GetTempTableName() + "_tbEX";
            tbkj = Global.GetTempTableName() + "_tbKJ";
            tbqrex = Global.GetTempTableName() + "_tbQREX";
            tbqrkj = Global.GetTempTableName() + "_tbQRKJ";
            tbypex = Global.GetTempTableName() + "_tbYPEX";
            tbypkj = Global.GetTempTableName() + "_tbYPKJ";

			tb="";
			tbst="";
			// Each entry of saGJGZ is a rule; only rules with exactly one "/X" target whose
			// indicator type equals stype take part.
			for (int i=0;i<saGJGZ.Count;i++)
			{
				string strgs=saGJGZ[i].ToString ();
				ArrayList arys=new ArrayList ();
				Global.GetFormulaPart(strgs,"/X",";",arys);
                if (arys.Count != 1) continue;

                sql = " select zblx from " + Global.str_ys_yszb + " where bm='" + SqlLiteral(arys[0].ToString().Trim()) + "'";
				if (Global.GetSingValue(sql)!=stype)continue;
		
                // A rule for another indicator that has an item list removes those items, by code
                // prefix and by type when one is given, from this indicator's list. Only rules
                // that come before this indicator's own rule in saGJGZ affect its sum.
                if (Global.IndexOfHList(strgs) != -1 && arys[0].ToString().Trim() != xmbm)
                {
                    strgs = strgs.Substring(Global.IndexOfHList(strgs) + 2);
					if (strgs.IndexOf(";")!=-1)
						strgs=strgs.Substring(0,strgs.IndexOf(";"));	
					strgs=strgs.Trim ();
					if (strgs=="")continue;
					
					string[] saXMHIS=strgs.Split(',');
					for (int j=0;j<saXMHIS.GetLength(0);j++)
					{
						strgs=saXMHIS[j].Trim ();
						if (strgs=="")continue;
						
                        string lx = "";
                        Global.GetHisVT(strgs, ref strgs, ref lx);
                        if (strgs=="")continue;

                        sql = " delete from " + tbhisxm + " where xmbm like '" + SqlLiteral(strgs) + "%' ";
                        if (lx != "")
                            sql += " and lx='" + SqlLiteral(lx) + "'";

						Global.ExecuteSQL(sql);
					}
					continue;						
				}
                else if (arys[0].ToString().Trim() != xmbm)
                {
                    continue;
                }
                
  
				if (progress!=null) progress.ShowText ("    正在归集HIS数据...");			

                // GetHISData loads the source data named in the rule; false means the rule has no
                // source marker.
                if (!GetHISData(strgs, date))
                {
                    if (progress != null) progress.ShowText("*****错误: 归集规则 " + strgs + " 中缺少数据来源的描述 ");
                    return false;
                }
                // The longer markers are tested first because "/YPKJ" and "/YPEX" both contain
                // "/YP". If no marker matches, tb and tbst keep their values from an earlier rule,
                // or stay empty for the first one.
                if (strgs.IndexOf("/QRKJ") != -1)
                {
                    tb = tbqrkj;
                    tbst = m_str_tbQRKJ;
                }
                else if (strgs.IndexOf("/QREX") != -1)
                {
                    tb = tbqrex;
                    tbst = m_str_tbQREX;
                }
                else if (strgs.IndexOf("/YPKJ") != -1)
                {
                    tb = tbypkj;
                    tbst = m_str_tbYPKJ;
                }
                else if (strgs.IndexOf("/YPEX") != -1)
                {
                    tb = tbypex;
                    tbst = m_str_tbYPEX;
                }
                else if (strgs.IndexOf("/KJ") != -1)
                {
                    tb = tbkj;
                    tbst = m_str_tbKJ;
                }
                else if (strgs.IndexOf("/EX") != -1)
                {
                    tb = tbex;
                    tbst = m_str_tbEX;
                }
                else if (strgs.IndexOf("/KD") != -1)
                {
                    tb = tbkd;
                    tbst = m_str_tbKD;
                }
                else if (strgs.IndexOf("/YJ") != -1)
                {
                    tb = tbyj;
                    tbst = m_str_tbYJ;
                }
                else if (strgs.IndexOf("/HL") != -1)
                {
                    tb = tbhl;
                    tbst = m_str_tbHL;
                }
                else if (strgs.IndexOf("/YP") != -1)
                {
                    tb = tbyp;
                    tbst = m_str_tbYP;
                }
                else if (strgs.IndexOf("/ZX") != -1)
                {
                    tb = tbzx;
                    tbst = m_str_tbZX;
                }			 

				// The original-case rule is kept for the "/KJ" checks later, since strgs is
				// upper-cased and split below.
				string strgscopy=strgs;

				// Each source table is copied once per saTemptableCreated lifetime; later calls
				// reuse the copy, including values already zeroed.
				if (!saTemptableCreated.Contains (tb))
				{
					sql=" select * into "+tb+" from "+tbst;
					Global.ExecuteSQL(sql);
					saTemptableCreated.Add (tb);
				}
				
                if (progress != null) progress.ShowText("    分解归集公式:" + strgs);
				
				// The rule must have exactly one '='; the left side selects departments and
				// persons, the right side holds filters and item lists.
				if (strgs.IndexOf("=")==-1)
				{
                    if (progress != null) progress.ShowText("*****错误:公式中必须有 = ");
					return false;
				}
				
				strgs=strgs.ToUpper ();
				string[] gs=strgs.Split('=');
				if (gs.GetLength(0)!=2)
				{
                    if (progress != null) progress.ShowText("*****错误:公式中只能有一个“＝”");
					return false;
				}
				
				string leftgs=gs[0];
				string rightgs=gs[1];
				
				///////////////////////科室/////////////
				
				ArrayList arysks=new ArrayList ();
				Global.GetFormulaPart(leftgs,"/K",";",arysks);
				// With no "/K" part, one empty entry stands for every department in str_t_khdy.
				if (arysks.Count==0)arysks.Add ("");
				string  tbks=Global.GetTempTableName() +"_ks";
				Global.ExecuteSQL(" drop table "+tbks);
				sql=" create table "+tbks+" ( zrzx varchar(50))";
				Global.ExecuteSQL(sql);
				
				for (int j=0;j<arysks.Count ;j++)
				{
					string ks=arysks[j].ToString ().Trim ();
					// An empty entry replaces the whole list with all departments, dropping any
					// entries handled before it.
					if (ks=="")
					{
						sql=" delete from "+tbks;
						Global.ExecuteSQL(sql);

						sql=" insert into "+tbks+" select bm from "+Global.str_t_khdy;
						Global.ExecuteSQL(sql);
					}
					else if (ks.IndexOf("/L")!=-1)
					{
						string lx="",zd="";
						Global.GetLV(ks,ref lx,ref zd);
						if (zd=="" )
						{
                            if (progress != null) progress.ShowText("*****错误:公式中缺少 /V");
							return false;
						}
						
						sql=Global.GetSubSql("责任中心",lx,zd,"");
						// GetSubSql returning "(1=1" is treated as an unsupported type and stops
						// the run.
						if (sql.Trim ()=="(1=1")
						{
                            if (progress != null) progress.ShowText("*****错误:该类型没有被支持,请与我联系");
							return false;
						}
						
						sql=" select bm from "+Global.str_t_khdy +" where "+sql;
						// Matching departments are deleted before they are inserted, so repeated
						// entries leave no duplicates.
						Global.ExecuteSQL(" delete from "+tbks+" where zrzx in ("+sql+") ");

						Global.ExecuteSQL(" insert into "+tbks+" "+sql+" ");
					}
					else
					{
						string[] sz=ks.Split(',');
						for(int k=0;k<sz.GetLength(0);k++)
						{
							ks=sz[k].Trim();
							if(ks=="")continue;
							sql=" delete from "+tbks+" where zrzx ='"+SqlLiteral(ks)+"'";
							Global.ExecuteSQL(sql);

							sql=" insert into "+tbks+" values('"+SqlLiteral(ks)+"')";
							Global.ExecuteSQL(sql);
						}
					}
				}
				
				
				///////////////////////人员/////////////
				
				Global.GetFormulaPart(leftgs,"/R",";",arysks);
				if (arysks.Count==0)arysks.Add ("");
				string  tbry=Global.GetTempTableName() +"_ry";
				Global.ExecuteSQL(" drop table "+tbry);
				sql=" create table "+tbry+" ( zrzx varchar(50),rygh varchar(50))";
				Global.ExecuteSQL(sql);
				
				for (int j=0;j<arysks.Count ;j++)
				{
					string ry=arysks[j].ToString ().Trim ();
					if (ry=="")
					{
						sql=" delete from "+tbry;
						Global.ExecuteSQL(sql);
						
						sql=" insert into "+tbry+" select zrzx,gh from "+Global.str_t_khry;
						Global.ExecuteSQL(sql);
					}
					else if (ry.IndexOf("/L")!=-1)
					{
						string lx="",zd="";
						Global.GetLV(ry,ref lx,ref zd);
						if (zd=="" )
						{
                            if (progress != null) progress.ShowText("*****错误:公式中缺少 /V");
							return false;
						}
						
						sql=Global.GetSubSql("责任个人",lx,zd,"");
						if (sql.Trim ()=="(1=1")
						{
                            if (progress != null) progress.ShowText("*****错误:该类型没有被支持,请与我联系");
							return false;
						}
						
						// The person key is department and staff number joined by a space, so one
						// person in two departments counts as two rows.
						Global.ExecuteSQL(" delete from "+tbry+" where zrzx+' '+rygh in (select zrzx+' '+gh from "+Global.str_t_khry+" where "+sql+" )");
						
						Global.ExecuteSQL(" insert into "+tbry+" select zrzx,gh from "+Global.str_t_khry+" where "+sql);
						
					}
					else
					{
						string[] sz=ry.Split(',');
						for(int k=0;k<sz.GetLength(0);k++)
						{
							ry=sz[k].Trim();
							if(ry=="")continue;
							// A listed staff number is removed first and then re-added with every
							// department it has in str_t_khry.
							sql=" delete from "+tbry+" where rygh ='"+SqlLiteral(ry)+"'";
							Global.ExecuteSQL(sql);
	
							sql=" insert into "+tbry+" select zrzx,gh from "+Global.str_t_khry+" where gh='"+SqlLiteral(ry)+"'";
							Global.ExecuteSQL(sql);
						}
					}
				}
				 
				// Persons are limited to the selected departments, so "/R" can only narrow what
				// "/K" allowed.
				sql=" delete from "+tbry+" where zrzx not in (select zrzx from "+tbks+" )";
				Global.ExecuteSQL(sql);
				
				// Two placeholder persons, '  ' and '$$$$', are added for every kept department,
				// so source rows carrying those values in rygh also pass the person filter.
				sql=" insert into "+tbry+" select distinct zrzx ,'  ' from "+tbry;
				Global.ExecuteSQL(sql);
				sql=" insert into "+tbry+" select distinct zrzx ,'$$$$' from "+tbry;
				Global.ExecuteSQL(sql);
				
				
				//////////////////////计算///////////////////////

				string yblx=" 1=1 ";
				// The right side chooses filters: /FCB or /CB on yblx, /MZ or /ZY on mzzy with /ZY
				// winning when both appear, and /ZHXM on zhxm.
				if(rightgs.IndexOf("/FCB")!=-1)
					yblx=" yblx='F' ";
				else if(rightgs.IndexOf("/CB")!=-1)
					yblx=" yblx='T' ";
				
				string mzzy=" 1=1 ";
				if(rightgs.IndexOf("/MZ")!=-1)
					mzzy=" mzzy='0' ";
				if(rightgs.IndexOf("/ZY")!=-1)
					mzzy=" mzzy='1' ";

                string zhxmstr=" 1=1 ";
				if(rightgs.IndexOf("/ZHXM")!=-1)
					zhxmstr=" zhxm='1' ";
				 
				
				mzzy=mzzy +" and "+zhxmstr;
				
				string  crit="";
				strgs=rightgs;
				// An item list on the right side overrides the definition list: crit starts as "
				// 1<>1 " and gains one OR term per code, matching by prefix. E.g. codes A01 and
				// B02 with no type give " 1<>1 or ( hisxm like 'A01%' ) or ( hisxm like 'B02%' )
				// ".
				if (Global.IndexOfHList(strgs)!=-1)
				{
					strgs=strgs.Substring(Global.IndexOfHList(strgs)+2);
					if (strgs.IndexOf(";")!=-1)
						strgs=strgs.Substring(0,strgs.IndexOf(";"));
					strgs=strgs.Trim ();
					if (strgs!="")
					{
						crit=" 1<>1 ";
						
						string[] s=strgs.Split(',');
						for (int j=0;j<s.GetLength(0);j++)
						{
							strgs = s[j].Trim();
							if (strgs != "")
							{
								string lx = "";
								Global.GetHisVT(strgs, ref strgs, ref lx);
								if (strgs!="")
								{
									crit +=" or ( hisxm like '"+SqlLiteral(strgs)+"%' ";
									if (lx != "") crit += " and flag='" + SqlLiteral(lx) + "' )";
									else crit += ") ";
								}
							}
						}
					}
				}
				
                // The result table is created once and then only appended to, so repeated calls
                // for the same indicator add more rows.
                if (!saTemptableCreated.Contains(m_str_tbResult))
				{
					sql=" create table "+m_str_tbResult+" ( xmbm varchar(50),zrzx varchar(50),rygh varchar(50),sj float ) ";
					Global.ExecuteSQL(sql);
                    saTemptableCreated.Add(m_str_tbResult);
				}
				
				// The summed column is je by default, sl with /SL; stype "1" forces fz and stype
				// "7" forces jj, overriding /SL.
				string shengliehst="je";
				if(rightgs.IndexOf("/SL")!=-1)
					shengliehst="sl";
				
                if (stype == "1")
                    shengliehst = "fz";
                else if (stype == "7")
                    shengliehst = "jj";
				
                // With no right-side list, rows must match a code and type pair in the indicator's
                // list exactly.
                if (crit == "")
				{
                    // For the /KJ kinds the executing department zxks is checked against the
                    // department list and the person list is not used; the sum is still grouped by
                    // zrzx and rygh.
                    if (strgscopy.IndexOf("/KJ") != -1 || strgscopy.IndexOf("/QRKJ") != -1 || strgscopy.IndexOf("/YPKJ") != -1)
					{
						sql=" insert into "+m_str_tbResult+" select '"+SqlLiteral(xmbm)+"',zrzx,rygh,sum("+shengliehst+") from "+tb+" where "+yblx+" and "+mzzy+" and zxks in (select zrzx  from "+tbks+") and hisxm+' '+flag in ( select xmbm +' '+lx from "+tbhisxm+") group by zrzx,rygh ";
						Global.ExecuteSQL(sql);
						// After each insert the same rows are set to 0 in the summed column, so
						// later rules and later calls sharing this copy cannot count them again.
						sql=" update "+tb+" set "+shengliehst+"=0  where "+yblx+" and "+mzzy+" and zxks in (select zrzx   from "+tbks+") and hisxm+' '+flag in ( select xmbm +' '+lx from "+tbhisxm+")  ";
						Global.ExecuteSQL(sql);
					}
					else
					{
						sql=" insert into "+m_str_tbResult+" select '"+SqlLiteral(xmbm)+"',zrzx,rygh,sum("+shengliehst+") from "+tb+" where "+yblx+" and "+mzzy+" and zrzx + ' '+rygh in (select zrzx +' '+rygh from "+tbry+") and hisxm+' '+flag in ( select xmbm +' '+lx from "+tbhisxm+") group by zrzx,rygh ";
						Global.ExecuteSQL(sql);
						sql=" update "+tb+" set "+shengliehst+"=0  where "+yblx+" and "+mzzy+" and zrzx + ' '+rygh in (select zrzx +' '+rygh from "+tbry+") and hisxm+' '+flag in ( select xmbm +' '+lx from "+tbhisxm+")  ";
						Global.ExecuteSQL(sql);
					}
				}
				else
				{
                    // The same two paths as above, with the right-side prefix criteria in place of
                    // the code list.
                    if (strgscopy.IndexOf("/KJ") != -1 || strgscopy.IndexOf("/QRKJ") != -1 || strgscopy.IndexOf("/YPKJ") != -1)
					{
						sql=" insert into "+m_str_tbResult+" select '"+SqlLiteral(xmbm)+"',zrzx,rygh,sum("+shengliehst+") from "+tb+" where "+yblx+" and "+mzzy+" and zxks in (select zrzx   from "+tbks+") and ( "+crit+" ) group by zrzx,rygh ";
						Global.ExecuteSQL(sql);
						sql=" update "+tb+" set "+shengliehst+"=0  where "+yblx+" and "+mzzy+" and zxks in (select zrzx   from "+tbks+") and ( "+crit+" )   ";
						Global.ExecuteSQL(sql);
					}
					else
					{
						sql=" insert into "+m_str_tbResult+" select '"+SqlLiteral(xmbm)+"',zrzx,rygh,sum("+shengliehst+") from "+tb+" where "+yblx+" and "+mzzy+" and zrzx + ' '+rygh in (select zrzx +' '+rygh from "+tbry+") and ( "+crit+" ) group by zrzx,rygh ";
						Global.ExecuteSQL(sql);
						sql=" update "+tb+" set "+shengliehst+"=0  where "+yblx+" and "+mzzy+" and zrzx + ' '+rygh in (select zrzx +' '+rygh from "+tbry+") and ( "+crit+" )   ";
						Global.ExecuteSQL(sql);
					}
				}
				
			}	
			
			return true;
		}

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; null gives
        /// an empty string.
        /// </summary>
        private static string SqlLiteral(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }
	
	}
}
