/*
 * Builds a grouped temporary table of HIS charge rows for one statistics flag in gs and one month
 * in date. It records the table in saTemptableCreated so that later calls for the same table
 * return at once. The flag picks the target table (an m_str_tb* field) and the HIS source table.
 * /ZX instead merges the KD, YJ, HL and YP tables after calling GetHISData for each. Other flags
 * load rows into a scratch table named target+"1", value drug quantities into jj, remap staff and
 * centre codes, fold FeeTypeCode into 'T'/'F' from tbyyjbxx_zt settings, then regroup into the
 * target.
 */
using System;
using System.Data.OleDb;
using System.Windows.Forms;
using Microsoft.Win32;

namespace VELRETRO 
{
	public partial class ClassYYBB
	{
		/// <summary>
		/// Returns false only when gs contains none of the known flags. Otherwise it returns true,
		/// whether the table was just filled or already existed.
		/// </summary>
		private static bool GetHISData_date(string gs,string date)
		{
			// m_constr_his is fetched once and then glued directly in front of every HIS table
			// name below.
			if(m_constr_his == null )
				m_constr_his = Global.GetHISConnstr();				
			string m_str_tb ="";
			string m_str_tbname ="";
			// The first matching flag wins. "/YPKJ" and "/YPEX" both contain "/YP", so they must
			// be tested before "/YP", or they would land on m_str_tbYP.
			if( gs.IndexOf("/QRKJ") != -1) 
			{
				m_str_tb = m_str_tbQRKJ;
				m_str_tbname = "InsIncomeInterFace_Doc";
			}
			else if( gs.IndexOf("/QREX") != -1) 
			{
				m_str_tb = m_str_tbQREX;
				m_str_tbname = "InsIncomeInterFace_Doc";
			}
			else if( gs.IndexOf("/YPKJ") != -1) 
			{
				m_str_tb = m_str_tbYPKJ;
				m_str_tbname = "InsMedCountInterFace";
			}
			else if( gs.IndexOf("/YPEX") != -1) 
			{
				m_str_tb = m_str_tbYPEX;
				m_str_tbname = "InsMedCountInterFace";
			}
			else if( gs.IndexOf("/KJ") != -1) 
			{
				m_str_tb = m_str_tbKJ;
				m_str_tbname = "InsIncomeInterFace_Doc";
			}
			else if( gs.IndexOf("/EX") != -1) 
			{
				m_str_tb = m_str_tbEX;
				m_str_tbname = "InsIncomeInterFace_Doc";
			}
			else if( gs.IndexOf("/KD") != -1) 
			{
				m_str_tb = m_str_tbKD;
				m_str_tbname = "InsIncomeInterFace_Doc";
			}
			else if( gs.IndexOf("/YJ") != -1) 
			{
				m_str_tb = m_str_tbYJ;
				m_str_tbname = "InsIncomeInterFace_Tech";
			}
			else if( gs.IndexOf("/HL") != -1) 
			{
				m_str_tb = m_str_tbHL;
				m_str_tbname = "InsIncomeInterFace_Nur";
			}
			else if( gs.IndexOf("/YP") != -1) 
			{
				m_str_tb = m_str_tbYP;
				m_str_tbname = "InsIncomeInterFace_Med";
			}
			else if( gs.IndexOf("/ZX") != -1) 
			{
				// /ZX names no HIS source table, because it reads only the four temporary tables
				// filled by the calls below.
				m_str_tb = m_str_tbZX;
			}
			// An already created table is reused as is, so a second call with another date gets
			// the rows loaded by the first call.
			if( m_str_tb =="" )
				return false;
			else if( saTemptableCreated.Contains(m_str_tb))
				return true;

			//建tb数据表
			string SQL =" create table "+m_str_tb+" (date varchar(50),hisxm varchar(50),flag varchar (50),mzzy varchar(50),yblx varchar(50),rygh varchar(50),zrzx varchar(50),je float default 0, sl float default 0,fz float default 0,jj float default 0 )";
			Global.ExecuteSQL(SQL);
			// The name is recorded right after the create and before any rows are inserted.
			saTemptableCreated.Add(m_str_tb);
			//导入到tb表中
			if( gs.IndexOf("/ZX") != -1) 
			{
				// These calls come first because the inserts below read m_str_tbKD, m_str_tbYJ,
				// m_str_tbHL and m_str_tbYP.
				GetHISData("/KD",date );
				GetHISData("/YJ", date);
				GetHISData("/HL",date);
				GetHISData("/YP",date);	
				string tbtmep =m_str_tb+"1";
				SQL =" create table "+tbtmep+" (date varchar (50),hisxm varchar(50),flag varchar (50),mzzy varchar(50),yblx varchar(50),rygh varchar(50),zrzx varchar(50),je float default 0, sl float default 0,fz float default 0,jj float default 0)";
				Global.ExecuteSQL(SQL);
				SQL =" insert into "+tbtmep+" select date ,hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) from "+m_str_tbKD+" group by date ,hisxm,flag,mzzy,yblx,rygh,zrzx";
				Global.ExecuteSQL(SQL);
				SQL =" insert into "+tbtmep+" select date ,hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) from "+m_str_tbYJ+" group by date ,hisxm,flag,mzzy,yblx,rygh,zrzx";
				Global.ExecuteSQL(SQL);
				SQL =" insert into "+tbtmep+" select date ,hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) from "+m_str_tbHL+" group by date , hisxm,flag,mzzy,yblx,rygh,zrzx";
				Global.ExecuteSQL(SQL);
				SQL =" insert into "+tbtmep+" select date ,hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) from "+m_str_tbYP+" group by date ,hisxm,flag,mzzy,yblx,rygh,zrzx";
				Global.ExecuteSQL(SQL);
				// Regrouping merges keys found in several sources into one row. For example, je 10
				// from KD and je 5 from YP under the same key give one row with je 15.
				SQL =" insert into "+m_str_tb+" select date ,hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) from "+tbtmep+" group by date , hisxm,flag,mzzy,yblx,rygh,zrzx";
				Global.ExecuteSQL(SQL);
			}
			else
			{
				// The scratch table holds raw grouped rows while codes are rewritten, before the
				// final regroup into m_str_tb.
				string tbtmep =m_str_tb+"1";
				SQL =" create table "+tbtmep+" (date varchar(50),hisxm varchar(50),flag varchar (50),mzzy varchar(50),yblx varchar(50),rygh varchar(50),zrzx varchar(50),je float default 0, sl float default 0,fz float default 0,jj float default 0)";
				Global.ExecuteSQL(SQL);
				// Only the first six characters of date are used, so date must have at least six.
				// For example, "yyyyMMdd" gives CountDate from 'yyyyMM01' to 'yyyyMM31', compared
				// as strings.
				string StrDate =" CountDate >='"+date.Substring(0,6)+"01' and CountDate <='"+date.Substring(0,6)+"31' ";
				bool bhasfz =false;
				// A return other than -1 from the probe is taken to mean the source table has a
				// checknumber column. Its sum then fills fz, and otherwise fz is 0.
				if( Global.ExecuteSQL(" select top 1 checknumber from "+m_constr_his +m_str_tbname )!= -1)
					bhasfz = true;
				// Every branch maps CountDate to date, itemcode to hisxm, MedItemFlag to flag,
				// InnerOuterFlag to mzzy and FeeTypeCode to yblx. Amount goes to je and OutQuan to
				// sl. The branches differ only in which operator column becomes rygh and which
				// department column becomes zrzx. jj always starts at 0.
				if( gs.IndexOf("/EX") != -1) 
				{
					// /EX takes zrzx from ZXKS and drops rows whose ZXKS is null or empty.
					if(bhasfz )
						SQL =" insert into "+tbtmep+" select CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,DocOprCode ,ZXKS ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0 from "+m_constr_his+m_str_tbname+" where "+StrDate+" and zxks is not null and zxks <>'' group by  CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,DocOprCode ,ZXKS ";
					else
						SQL =" insert into "+tbtmep+" select CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,DocOprCode ,ZXKS ,sum(Amount  ),sum(OutQuan ),0,0 from "+m_constr_his+m_str_tbname+" where "+StrDate+" and zxks is not null and zxks <>''  group by  CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,DocOprCode ,ZXKS ";
				}
				else if( gs.IndexOf("/KD") != -1) 
				{
					if(bhasfz )
						SQL =" insert into "+tbtmep+" select CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,DocOprCode ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0 from "+m_constr_his+m_str_tbname+" where "+StrDate+" group by  CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,DocOprCode ,CheckDepCode ";
					else
						SQL =" insert into "+tbtmep+" select CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,DocOprCode ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),0,0 from "+m_constr_his+m_str_tbname+" where "+StrDate+" group by  CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,DocOprCode ,CheckDepCode ";
				}
				else if( gs.IndexOf("/YJ") != -1) 
				{
					if(bhasfz )
						SQL =" insert into "+tbtmep+" select CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,CheckOprCode  ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0 from "+m_constr_his+m_str_tbname+" where "+StrDate+" group by  CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,CheckOprCode  ,CheckDepCode ";
					else
						SQL =" insert into "+tbtmep+" select CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,CheckOprCode  ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),0,0 from "+m_constr_his+m_str_tbname+" where "+StrDate+" group by CountDate, itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,CheckOprCode  ,CheckDepCode ";
				}
				else if( gs.IndexOf("/HL") != -1) 
				{
					if(bhasfz )
						SQL =" insert into "+tbtmep+" select CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,NurOprCode    ,CheckDepCode ,sum(Amount  ),sum(OutQuan ) ,sum(checknumber),0 from "+m_constr_his+m_str_tbname+" where "+StrDate+" group by  CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,NurOprCode    ,CheckDepCode ";
					else
						SQL =" insert into "+tbtmep+" select CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,NurOprCode    ,CheckDepCode ,sum(Amount  ),sum(OutQuan ) ,0,0 from "+m_constr_his+m_str_tbname+" where "+StrDate+" group by  CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,NurOprCode    ,CheckDepCode ";
				}
				else if( gs.IndexOf("/YP") != -1) 
				{
					if(bhasfz )
						SQL =" insert into "+tbtmep+" select CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,MedOprCode     ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0 from "+m_constr_his+m_str_tbname+" where "+StrDate+" group by CountDate, itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,MedOprCode     ,CheckDepCode ";
					else
						SQL =" insert into "+tbtmep+" select CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,MedOprCode     ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),0,0 from "+m_constr_his+m_str_tbname+" where "+StrDate+" group by  CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,MedOprCode     ,CheckDepCode ";
				}
				Global.ExecuteSQL(SQL);				
				string tbjj = Global.GetTempTableName()+"jj";
				// Per date and medicode, je sums ActualAmount and sl sums ActualAmount/price, with
				// rows priced 0 or less adding 0 to sl.
				SQL =" select CountDate,medicode , sum(ActualAmount) je ,sum(case when price >0 then ActualAmount /price else 0 end ) sl into "+tbjj+" from "+m_constr_his+"InsMedCountInterFace where "+StrDate+" group by CountDate,medicode";
				Global.ExecuteSQL(SQL);	
  				// je becomes a unit value, so je 100 over sl 4 turns into 25. If sl is 0, je is
  				// set to 0.
  				SQL =" update "+tbjj+" set je=case when sl>0 then je /sl else 0 end ";
				Global.ExecuteSQL(SQL);	
				// Only rows with flag '0' that match on item and date get jj. For example, sl 3 at
				// unit value 25 gives jj 75, and unmatched rows keep 0.
				SQL =" update "+tbtmep+" set jj=a.sl*b.je from "+tbtmep+" a, "+tbjj+" b where a.flag='0' and a.hisxm=b.medicode and a.date=b.CountDate ";
				Global.ExecuteSQL(SQL);	
				// HIS staff codes are swapped for the codes in the _KHRYBMDZ mapping; rows without
				// a mapping keep their HIS code.
				SQL ="update "+tbtmep+" set rygh=b.ryjs_cbhs from "+tbtmep+" a, tb"+Global.m_strZT+Global.m_strDate+"_KHRYBMDZ b where a.rygh=b.ryjs_his";
				Global.ExecuteSQL(SQL);	
				// Department codes are remapped the same way through _KHDYBMDZ.
				SQL ="update "+tbtmep+" set zrzx=b.zrzx_cbhs from "+tbtmep+" a, tb"+Global.m_strZT+Global.m_strDate+"_KHDYBMDZ b where a.zrzx=b.zrzx_his";
				Global.ExecuteSQL(SQL);	
				
				// 根据设置的原交由医保中心归属的条件来修改‘门诊参保标志’和‘住院参保标志’
				string sbmz ="yblx in (";
				string sbzy ="yblx in (";
				// The account code has its single quotes doubled because it is placed inside a
				// quoted SQL literal.
				string strZT = Global.m_strZT == null ? null : Global.m_strZT.Replace("'","''");
				string strT = Global.GetSingValue("select sj from tbyyjbxx_zt where zt = '"+strZT+"' and  mc='参保标志区分'");
				// An empty setting is treated as "0", which uses one shared list for every row.
				if( strT =="" ) strT ="0";
				string strcbbz = Global.GetSingValue("select sj from tbyyjbxx_zt where zt = '"+strZT+"' and  mc='参保标志'");
				if( strT == "1" )
				{
					strcbbz = Global.GetSingValue("select sj from tbyyjbxx_zt where zt = '"+strZT+"' and  mc='门诊参保标志'");
					// The comma list becomes an IN clause with quotes doubled. For example,
					// "A,B'C" gives yblx in ('A','B''C').
					string[] strkn = strcbbz.Split(',');
					for(int k=0;k<strkn.Length;k++)
					{
						if( k == 0 ) 
							sbmz = sbmz +"'"+strkn[k].Replace("'","''")+"'";
						else
							sbmz = sbmz +",'"+strkn[k].Replace("'","''")+"'";
					}
					sbmz +=")";
					// Rows in the list are marked 'T' first, so the next statement can set every
					// other outpatient row to 'F' by excluding 'T'.
					SQL =" update "+tbtmep+" set yblx='T' where "+sbmz+" and mzzy='0'";//门诊	
					Global.ExecuteSQL(SQL);	
					SQL =" update "+tbtmep+" set yblx='F' where yblx <>'T'  and mzzy='0'";//门诊
					Global.ExecuteSQL(SQL);	

					strcbbz = Global.GetSingValue("select sj from tbyyjbxx_zt where zt = '"+strZT+"' and  mc='住院参保标志'");
					strkn = strcbbz.Split(',');
					for(int k=0;k<strkn.Length;k++)
					{
						if( k == 0 ) 
							sbzy = sbzy +"'"+strkn[k].Replace("'","''")+"'";
						else
							sbzy = sbzy +",'"+strkn[k].Replace("'","''")+"'";
					}
					sbzy +=")";
					// Inpatient rows (mzzy='1') use their own list. Rows with any other mzzy value
					// keep their FeeTypeCode in this mode.
					SQL =" update "+tbtmep+" set yblx='T' where "+sbzy+" and mzzy='1'";
					Global.ExecuteSQL(SQL);	
					SQL =" update "+tbtmep+" set yblx='F' where yblx <>'T'  and mzzy='1'";
					Global.ExecuteSQL(SQL);	
				}
				else
				{
					// This mode applies the single setting to all rows regardless of mzzy.
					string[] strkn = strcbbz.Split(',');
					for(int k=0;k<strkn.Length;k++)
					{
						if( k == 0 ) 
							sbmz = sbmz +"'"+strkn[k].Replace("'","''")+"'";
						else
							sbmz = sbmz +",'"+strkn[k].Replace("'","''")+"'";
					}
					sbmz +=")";
					SQL =" update "+tbtmep+" set yblx='T' where "+sbmz;
					Global.ExecuteSQL(SQL);	
					SQL =" update "+tbtmep+" set yblx='F' where yblx <>'T'   ";
					Global.ExecuteSQL(SQL);	
				}
				// The remaps above can make several rows share a key, for example two fee types
				// both turned into 'T'. Grouping again sums them into one row.
				SQL =" insert into "+m_str_tb+" select date,hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) from "+tbtmep+" group by date,hisxm,flag,mzzy,yblx,rygh,zrzx";
				Global.ExecuteSQL(SQL);
				// /EX rows keep the ZXKS department. Other rows get a centre from the staff
				// mapping, unless their rygh+zrzx pair already appears in _khrydy.
				if( gs.IndexOf("/EX") == -1)
				{
					// /MZ and /ZY take zrzx_code from the m_strTT_mz or m_strTT_zy table. Any
					// other flag takes zrzx from _khrydy itself.
					if( gs.IndexOf("/MZ") != -1) 
						SQL =" update "+m_str_tb+" set zrzx=b.zrzx_code from "+m_str_tb+" a, "+m_strTT_mz+" b where a.rygh=b.gh and a.rygh+a.zrzx not in ( select gh+zrzx from tb"+Global.m_strZT+Global.m_strDate+"_khrydy)";
					else if( gs.IndexOf("/ZY") != -1)
						SQL =" update "+m_str_tb+" set zrzx=b.zrzx_code from "+m_str_tb+" a, "+m_strTT_zy+" b where a.rygh=b.gh and a.rygh+a.zrzx not in ( select gh+zrzx from tb"+Global.m_strZT+Global.m_strDate+"_khrydy)";
					else
						SQL =" update "+m_str_tb+" set zrzx=b.zrzx from "+m_str_tb+" a, tb"+Global.m_strZT+Global.m_strDate+"_khrydy b where a.rygh=b.gh and a.rygh+a.zrzx not in ( select gh+zrzx from tb"+Global.m_strZT+Global.m_strDate+"_khrydy)";
					Global.ExecuteSQL(SQL);	
				}
			}
			return true;
		}
	}
}
