/*
 * Builds a summary table of HIS charge data for one kind of flag string gs and one day or month,
 * by composing SQL text and running it through Global.ExecuteSQL. The flag string picks a target
 * table and a HIS source table. Rows are first grouped into a staging table named target plus "1",
 * then adjusted there: average drug prices, default person codes, code mapping and insurance
 * class. They are finally summed into target. Targets already in saTemptableCreated are not
 * rebuilt. The /ZX target is built from the /KD, /YJ, /HL and /YP targets, which it creates first
 * through recursive calls. Optional HIS columns are detected by probing, and some behaviour is
 * switched by tbyyjbxx_zt rows for Global.m_strZT.
 */
using System;
using System.Windows.Forms;

namespace VELRETRO
{
	public partial class ClassYSCacu
	{
		private static bool GetHISData(string gs ,string date)
		{
			// The HIS connection string is fetched once and kept in the static field. It is
			// prefixed directly to every HIS table name below, so all later SQL depends on it
			// being set first.
			if(m_constr_his==null)
				m_constr_his=Global.GetHISConnstr();

			// target is the table this call fills, and source is the HIS table it reads. Both stay
			// empty when gs matches none of the flags, which makes the method return false below.
			string target="";
			string source="";

			// The first matching flag wins, so the order of these tests matters. For example
			// "/YPKJ" and "/YPEX" both contain "/YP", so they must be tested before "/YP" or they
			// would be routed to the /YP target. The same holds for "/QRKJ" and "/QREX" against
			// the shorter flags only where one string contains the other.
			if(gs.IndexOf("/QRKJ")!=-1)
			{
				target=m_str_tbQRKJ;
				source="InsIncomeInterFace_Doc";
			}
			else if(gs.IndexOf("/QREX")!=-1)
			{
				target=m_str_tbQREX;
				source="InsIncomeInterFace_Doc";
			}
			else if(gs.IndexOf("/YPKJ")!=-1)
			{
				target=m_str_tbYPKJ;
				source="InsMedCountInterFace";
			}
			else if(gs.IndexOf("/YPEX")!=-1)
			{
				target=m_str_tbYPEX;
				source="InsMedCountInterFace";
			}
			else if(gs.IndexOf("/KJ")!=-1)
			{
				target=m_str_tbKJ;
				source="InsIncomeInterFace_Doc";
			}
			else if(gs.IndexOf("/EX")!=-1)
			{
				target=m_str_tbEX;
				source="InsIncomeInterFace_Doc";
			}
			else if(gs.IndexOf("/KD")!=-1)
			{
				target=m_str_tbKD;
				source="InsIncomeInterFace_Doc";
			}
			else if(gs.IndexOf("/YJ")!=-1)
			{
				target=m_str_tbYJ;
				source="InsIncomeInterFace_Tech";
			}
			else if(gs.IndexOf("/HL")!=-1)
			{
				target=m_str_tbHL;
				source="InsIncomeInterFace_Nur";
			}
			else if(gs.IndexOf("/YP")!=-1)
			{
				target=m_str_tbYP;
				source="InsIncomeInterFace_Med";
			}
			else if(gs.IndexOf("/ZX")!=-1)
				target=m_str_tbZX;
			// This is the only path that returns false. Every flag that matched leads to true,
			// even when the SQL statements below fail.
			if(target=="")
				return false;

			// Each target table is built once and remembered in saTemptableCreated, so a later
			// call for the same target returns true without reloading.
			if(saTemptableCreated.Contains(target))
				return true;
			
			///*****************  --医疗小组-病区对应表  */
			bool bZLXZBQDY;
			// The HIS_KBQ setting turns on the temp-copy and DocOprCode rewrite steps for /KJ,
			// /QRKJ, /YPKJ and /KD. An empty value or "0" turns them off, and any other value
			// turns them on.
			string szZLXZBQDY = Global.GetSingValue(" select sj from tbyyjbxx_zt where zt = '" + Global.m_strZT + "' and  mc='HIS_KBQ'");
			if(szZLXZBQDY == ""  || szZLXZBQDY== "0")
				bZLXZBQDY =false;
			else
				bZLXZBQDY =true;

			//检查一下是否有zhxm字段，来定历史数据库是哪一种了。主要针对门诊医技部门
			bool bYiLiaoZuZheZhangSheRuKeShao=false;
			// ExecuteSQL is used as a probe: any return other than -1 is taken to mean that
			// InsIncomeInterFace_Doc has a zhxm column. The answer then shapes the table
			// definitions and column lists of every later statement in this call.
			if(Global.ExecuteSQL(" select top 1 zhxm from " +m_constr_his + "InsIncomeInterFace_Doc")!=-1)
				bYiLiaoZuZheZhangSheRuKeShao=true;
			
			//把这个字段加上去。
			string strzhxm=",zhxm varchar(50) ";
			// The three fragments keep table shape and column lists aligned. strzhxm adds the
			// column definition, strzhxm1 copies zhxm in selects and group-bys, and strzhxm2
			// supplies the literal '0' for sources that lack the column. When the column is
			// absent, all three collapse to empty together so the insert column counts still
			// match.
			string strzhxm1=" ,zhxm ";
			string strzhxm2=",'0'";
			if(!bYiLiaoZuZheZhangSheRuKeShao)
			{
				strzhxm="";
				strzhxm1="";
				strzhxm2="";
			}

			string strSQL;
			
			///*****************  --创建中间表-目标表*********************************
			strSQL = " create table " + target + 
				" ( hisxm varchar(50),flag varchar (50),mzzy varchar(50),yblx varchar(50),rygh varchar(50),zrzx varchar(50),je float default 0, sl float default 0,fz float default 0,jj float default 0 " + strzhxm + ")";
			// Targets for /KJ, /QRKJ and /YPKJ carry an extra zxks column after jj. Every insert
			// into these targets must therefore supply eleven leading values, not ten.
			if((gs.IndexOf("/KJ")!=-1 )||(gs.IndexOf("/QRKJ")!=-1 )||(gs.IndexOf("/YPKJ")!=-1 ))
			{
				strSQL = " create table " + target + 
					" ( hisxm varchar(50),flag varchar (50),mzzy varchar(50),yblx varchar(50),rygh varchar(50),zrzx varchar(50),je float default 0, sl float default 0,fz float default 0,jj float default 0 ,zxks varchar(50) " + strzhxm + " )";
				
			}
			// The table is registered as created before it is filled. A recursive /ZX call that
			// reaches this target again therefore stops at the Contains check instead of creating
			// it twice.
			Global.ExecuteSQL(strSQL);
			saTemptableCreated.Add(target);

			/////*****  临床表的计算，从明细表中重新统计到检验科和诊疗项目。
			if(gs.IndexOf("/ZX")!=-1)
			{
				// Each sub-target is built with a bare flag and the same date, so no /MZ or /ZY
				// branches run inside them. Any sub-target already created by an earlier call is
				// reused as it stands.
				GetHISData("/KD",date);
				GetHISData("/YJ",date);
				GetHISData("/HL",date);
				GetHISData("/YP",date);

				// The staging table is target plus "1". It holds rows from all four sub-targets
				// before they are summed once more into target.
				string TargetZX=target + "1";
				strSQL = " create table " + TargetZX + 
					" (hisxm varchar(50),flag varchar (50),mzzy varchar(50),yblx varchar(50),rygh varchar(50),zrzx varchar(50),je float default 0, sl float default 0,fz float default 0,jj float default 0 " + strzhxm + " )";
			Global.ExecuteSQL(strSQL);
				
				// Only the /KD target can carry the real zhxm values, so only this insert groups
				// by strzhxm1. The other three inserts fill zhxm with '0' through strzhxm2.
				strSQL=" insert into " + TargetZX + 	" select hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) " + strzhxm1 +
						"  from " + m_str_tbKD + " group by hisxm,flag,mzzy,yblx,rygh,zrzx " + strzhxm1;
				Global.ExecuteSQL(strSQL);

				strSQL=" insert into " + TargetZX + " select hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) " +strzhxm2+
					" from " + m_str_tbYJ+" group by hisxm,flag,mzzy,yblx,rygh,zrzx";
				Global.ExecuteSQL(strSQL);

				strSQL=" insert into " + TargetZX + " select hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) " +strzhxm2+
					" from " +m_str_tbHL+" group by  hisxm,flag,mzzy,yblx,rygh,zrzx";

				Global.ExecuteSQL(strSQL);

				strSQL=" insert into " + TargetZX + " select hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) " +strzhxm2+
					" from "+m_str_tbYP+" group by hisxm,flag,mzzy,yblx,rygh,zrzx";
				Global.ExecuteSQL(strSQL);
			
				// Summing again over the staging table merges rows that share the same key across
				// the four sources into a single row per key.
				strSQL=" insert into "+target+" select hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) " +strzhxm1+
					"  from "+TargetZX+" group by  hisxm,flag,mzzy,yblx,rygh,zrzx " + strzhxm1;
				Global.ExecuteSQL(strSQL);
			}
			////*****  其他项目从头抓取，表面结构和中间表结构一致。
			else
			{
				// Every non-/ZX flag reads HIS rows into its own staging table. The staging table
				// has the same shape as target, including zxks for the /KJ kinds.
				string TargetZX=target + "1";
				strSQL = " create table " + TargetZX + 
					" (hisxm varchar(50),flag varchar (50),mzzy varchar(50),yblx varchar(50),rygh varchar(50),zrzx varchar(50),je float default 0, sl float default 0,fz float default 0,jj float default 0 " + strzhxm + ")";
				if((gs.IndexOf("/KJ")!=-1 )||(gs.IndexOf("/QRKJ")!=-1 )||(gs.IndexOf("/YPKJ")!=-1 ))
				{
					strSQL = " create table " + TargetZX + 
						" (hisxm varchar(50),flag varchar (50),mzzy varchar(50),yblx varchar(50),rygh varchar(50),zrzx varchar(50),je float default 0, sl float default 0,fz float default 0,jj float default 0,zxks varchar(50) " + strzhxm + ")";
				}

				Global.ExecuteSQL(strSQL);
				

				// The month range is computed first, so date must have at least six characters,
				// otherwise Substring throws. With exactly eight characters the filter becomes an
				// exact CountDate match. Any other length of six or more compares CountDate as
				// text from the six-character prefix plus "01" up to the prefix plus "31".
				string strDateLimit=" CountDate >='"+date.Substring(0,6).Replace("'","''")+ "01' and CountDate <='"+date.Substring(0,6).Replace("'","''")+"31' ";
				if(date.Length == 8)
					strDateLimit= " CountDate ='"+date.Replace("'","''")+ "' ";

				////////*****  先判断一下历史表里面，是否有checknumber，也就是会计已经加工过的数据。
				bool bCheckmumberZXKS=false;
				// Same probe as for zhxm. If the source has checknumber, the fz column receives
				// sum(checknumber); otherwise every insert writes 0 into fz.
				if(Global.ExecuteSQL(" select top 1 checknumber from " + m_constr_his + source)!=-1)
					bCheckmumberZXKS=true;

				string strSource="";
				////**  检查费   通过zxks匹配会计数据的checknumber
				if((gs.IndexOf("/KJ")!=-1 )||(gs.IndexOf("/QRKJ")!=-1 )||(gs.IndexOf("/YPKJ")!=-1 ))
				{
					// By default the rows come straight from the HIS source table. With HIS_KBQ
					// on, they come instead from a dated copy whose DocOprCode may be rewritten.
					string strHISKJData=m_constr_his + source;
					if(bZLXZBQDY)
					{
						// The "_temp1" suffix keeps this copy apart from the "_temp" copy that the
						// /KD branch makes.
						strHISKJData=Global.GetTempTableName()  + "_temp1";
						strSQL=" select * into " + strHISKJData + " from " + m_constr_his +source + "  where " +  strDateLimit;
						Global.ExecuteSQL(strSQL);

						///如果有医疗小组字段，但是没有对应关系， 使科室字段有意义开始（医生+医生所在专业+科室）。
						if((gs.IndexOf("/ZY")!=-1 )&&( gs.IndexOf("/YPKJ")==-1 ))
						{
							// Rows whose checkdepcode plus seccode pair is missing from the
							// his_sxdy mapping get DocOprCode set to 'YS', then seccode, '_' and
							// checkdepcode. This happens only when seccode is non-empty, and it
							// makes the ordering side of each row unique per group and department.
							strSQL=" Update "+strHISKJData+"  set DocOprCode= 'YS'+seccode+'_'+checkdepcode where checkdepcode+seccode not in ( select DM+sjbm from " + m_constr_his+"his_sxdy where dxlx='医疗小组' and sxlx='病区对照' ) and  seccode is not null and seccode <>''";
							Global.ExecuteSQL(strSQL);

										
						}

					}

					if(gs.IndexOf("/KJ")!=-1 )
					{
						if(bCheckmumberZXKS)
						{
							// This first insert books each item to its ordering person and
							// department, and keeps only rows that have an executing department in
							// zxks.
							strSQL=" insert into " + TargetZX + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,DocOprCode  ,checkdepcode ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0 ,zxks " + strzhxm1 +
									" from " +strHISKJData +" where " + strDateLimit + " and zxks is not null and zxks <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,DocOprCode  ,checkdepcode,zxks " + strzhxm1;
						}
						else
						{
							strSQL=" insert into " + TargetZX + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,DocOprCode  ,checkdepcode ,sum(Amount  ),sum(OutQuan ),0,0,zxks  " + strzhxm1 +
									"  from " +strHISKJData +" where " + strDateLimit + " and zxks is not null and zxks <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,DocOprCode  ,checkdepcode,zxks " + strzhxm1;
						}
						// Only the positive insert runs here. The negative insert built next stays
						// in strSQL and is executed by the shared ExecuteSQL after the branch
						// chain.
						Global.ExecuteSQL(strSQL);
			
						if(bCheckmumberZXKS)
						{
							// The same amounts are added again, negated, under person 'YJ'+zxks
							// and department zxks. These rows read the raw HIS table even when the
							// positive rows came from the temp copy.
							strSQL=" insert into " + TargetZX + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,'YJ'+ZXKS  ,zxks ,-sum(Amount  ),-sum(OutQuan ),-sum(checknumber),0 ,zxks  " + strzhxm1 +
										"  from " + m_constr_his +source + " where " + strDateLimit + " and zxks is not null and zxks <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,zxks " + strzhxm1;
						}
						else
						{
							strSQL=" insert into " + TargetZX + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,'YJ'+ZXKS  ,zxks ,-sum(Amount  ),-sum(OutQuan ),0,0,zxks  " + strzhxm1 +
										"  from " + m_constr_his +source + " where " + strDateLimit + " and zxks is not null and zxks <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,zxks " + strzhxm1;
						}

						//按照开单医生
						strSource="YS";
					}
					else if(gs.IndexOf("/QRKJ")!=-1 )
					{

						if(bCheckmumberZXKS)
						{
							// This mirrors the /KJ case but keys the executing side on qrks
							// instead of zxks.
							strSQL=" insert into " + TargetZX + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,DocOprCode  ,checkdepcode ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0 ,qrks  " + strzhxm1 +
									" from " +strHISKJData +" where " + strDateLimit + " and qrks is not null and qrks <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,DocOprCode  ,checkdepcode,qrks " + strzhxm1;
						}
						else
						{
							strSQL=" insert into " + TargetZX + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,DocOprCode  ,checkdepcode ,sum(Amount  ),sum(OutQuan ),0,0,qrks  " + strzhxm1 +
								" from " +strHISKJData +" where " + strDateLimit + " and qrks is not null and qrks <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,DocOprCode  ,checkdepcode,qrks " + strzhxm1;
						}
						Global.ExecuteSQL(strSQL);
					
						if(bCheckmumberZXKS)
						{
							// The negated counterpart is held in strSQL and run after the branch
							// chain, as in the /KJ case.
							strSQL=" insert into " + TargetZX + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,'YJ'+QRKS  ,qrks ,-sum(Amount  ),-sum(OutQuan ),-sum(checknumber),0 ,qrks  " + strzhxm1 +
									"  from " + m_constr_his +source + " where " + strDateLimit + " and qrks is not null and qrks <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,qrks " + strzhxm1;
						}
						else
						{
							strSQL=" insert into " + TargetZX + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,'YJ'+QRKS  ,qrks ,-sum(Amount  ),-sum(OutQuan ),0,0,qrks  " + strzhxm1 +
								" from " + m_constr_his +source + " where " + strDateLimit + " and qrks is not null and qrks <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,qrks " + strzhxm1;
						}

						//按照开单医生
						strSource="YS";
					}

						////*****  药品 
					else if(gs.IndexOf("/YPKJ")!=-1 )
					{
						if(bCheckmumberZXKS)
						{
							// Drug rows take MediCode as hisxm and force flag to '0'. They take
							// ActualAmount as je and leave sl, fz and jj at 0, so the
							// average-price step later yields jj 0 for them.
							strSQL=" insert into " + TargetZX + " select MediCode ,'0' MedItemFlag   ,InnerOuterFlag ,FeeCode  ,MedOprCode  ,CheckDepCode ,sum(ActualAmount  ),0,0,0 ,qrks " + strzhxm2 + " from " +strHISKJData +
								" where " + strDateLimit + " and qrks is not null and qrks <> '' group by  MediCode , MedItemFlag   ,InnerOuterFlag ,FeeCode  ,MedOprCode  ,CheckDepCode,qrks ";
						}
						else
						{
							strSQL=" insert into " + TargetZX + " select MediCode ,'0' MedItemFlag   ,InnerOuterFlag ,FeeCode  ,MedOprCode  ,CheckDepCode ,sum(ActualAmount  ),0,0,0,qrks " + strzhxm2 + " from " +strHISKJData +
								" where " + strDateLimit + " and qrks is not null and qrks <> '' group by   MediCode , MedItemFlag   ,InnerOuterFlag ,FeeCode  ,MedOprCode  ,CheckDepCode,qrks ";
						}
						Global.ExecuteSQL(strSQL);
					
						if(bCheckmumberZXKS)
						{
							// The negated drug rows are booked under 'YP'+qrks. This statement
							// runs after the branch chain.
							strSQL=" insert into " + TargetZX + " select MediCode ,'0'   ,InnerOuterFlag ,FeeCode  ,'YP'+QRKS  ,qrks ,-sum(ActualAmount  ),0,0,0 ,qrks " + strzhxm2 + " from " + m_constr_his +source +
								" where " + strDateLimit + " and qrks is not null and qrks <> '' group by  MediCode , MedItemFlag   ,InnerOuterFlag ,FeeCode  ,MedOprCode  ,CheckDepCode,qrks ";
						}
						else
						{
							strSQL=" insert into " + TargetZX + " select MediCode ,'0'   ,InnerOuterFlag ,FeeCode  ,'YP'+QRKS  ,qrks ,-sum(ActualAmount  ),0,0,0,qrks " + strzhxm2 + " from " + m_constr_his +source +
								" where " + strDateLimit + " and qrks is not null and qrks <> '' group by  MediCode , MedItemFlag   ,InnerOuterFlag ,FeeCode  ,MedOprCode  ,CheckDepCode,qrks ";
						}

						// strSource is the prefix that the later rygh fill puts in front of zrzx
						// for rows that have no person code.
						strSource="YP";
					}
				}
				////**  检查费  清分
				else if(gs.IndexOf("/EX")!=-1)
				{
					if(bCheckmumberZXKS)
					{
						// The /EX rows are keyed only by executing department: person becomes
						// 'YJ'+ZXKS, and the ordering side is dropped. This target has no zxks
						// column, so ten values plus zhxm are inserted.
						strSQL=" insert into " + TargetZX + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,'YJ'+ZXKS  ,ZXKS ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0  " + strzhxm1 +
								" from " + m_constr_his +source + " where " + strDateLimit + " and zxks is not null and zxks <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode   ,zxks " + strzhxm1;
					}
					else
					{
						strSQL=" insert into " + TargetZX + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,'YJ'+ZXKS  ,ZXKS ,sum(Amount  ),sum(OutQuan ),0,0  " + strzhxm1 +
							" from " + m_constr_his +source + " where " + strDateLimit + " and zxks is not null and zxks <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode   ,zxks " + strzhxm1;
					}

					//按照项目的执行科室, 不要他的分类了。
					strSource="YJ";
				}
				else if(gs.IndexOf("/QREX")!=-1)
				{
					if(bCheckmumberZXKS)
					{
						// This is the same as /EX but keyed on QRKS.
						strSQL=" insert into " + TargetZX + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,'YJ'+QRKS  ,QRKS ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0  " + strzhxm1 +
							" from " + m_constr_his +source + " where " + strDateLimit + " and QRKS is not null and QRKS <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode   ,QRKS " + strzhxm1;
					}
					else
					{
						strSQL=" insert into " + TargetZX + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,'YJ'+QRKS  ,QRKS ,sum(Amount  ),sum(OutQuan ),0,0  " + strzhxm1 +
							" from " + m_constr_his +source + " where " + strDateLimit + " and QRKS is not null and QRKS <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode   ,QRKS " + strzhxm1;
					}

					//按照项目的确认科室, 不要他的分类了。
					strSource="YJ";
				}
				////*****  药品 
				else if(gs.IndexOf("/YPEX")!=-1)
				{
					if(bCheckmumberZXKS)
					{
						// The drug rows are keyed on qrks under person 'YP'+QRKS. The group-by
						// still splits rows by MedOprCode and CheckDepCode, so one output key can
						// appear in several rows until the final sum into target merges them.
						strSQL=" insert into " + TargetZX + " select MediCode ,'0'   ,InnerOuterFlag ,FeeCode  ,'YP'+QRKS  ,qrks ,sum(ActualAmount  ),0,0,0 " + strzhxm2 + " from " +
							m_constr_his +source + " where " + strDateLimit + " and qrks is not null and qrks <> '' group by  MediCode , MedItemFlag   ,InnerOuterFlag ,FeeCode  ,MedOprCode  ,CheckDepCode,qrks ";
					}
					else
					{
						strSQL=" insert into " + TargetZX + " select MediCode ,'0'   ,InnerOuterFlag ,FeeCode  ,'YP'+QRKS  ,qrks ,sum(ActualAmount  ),0,0,0 " + strzhxm2 + " from " +
							m_constr_his +source + " where " + strDateLimit + " and qrks is not null and qrks <> '' group by  MediCode , MedItemFlag   ,InnerOuterFlag ,FeeCode  ,MedOprCode  ,CheckDepCode,qrks ";
					}

					//按照药房的确认科室, 不要他的分类了。
					strSource="YP";
				}
				//// ************  开单费
				else if(gs.IndexOf("/KD")!=-1)
				{
					// The /KD branch reads, like the /KJ kinds, from a dated temp copy when
					// HIS_KBQ is on. Here the /ZY rewrite applies without any /YPKJ exception.
					string strHISKJData=m_constr_his + source;
					if(bZLXZBQDY)
					{
						strHISKJData=Global.GetTempTableName() +  "_temp";
						strSQL=" select * into " + strHISKJData + " from " + m_constr_his +source + "  where " +  strDateLimit;
						Global.ExecuteSQL(strSQL);

						///如果有医疗小组字段，但是没有对应关系， 使科室字段有意义开始（医生+医生所在专业+科室）。
						if(gs.IndexOf("/ZY")!=-1 )
						{
							strSQL=" Update "+strHISKJData+"  set DocOprCode= 'YS'+seccode+'_'+checkdepcode where checkdepcode+seccode not in ( select DM+sjbm from " + m_constr_his+"his_sxdy where dxlx='医疗小组' and sxlx='病区对照' ) and  seccode is not null and seccode <>''";
							Global.ExecuteSQL(strSQL);
										
						}

					}
					if(bCheckmumberZXKS)
					{
						// Rows are grouped by ordering person and department with no filter on an
						// executing department, so every dated row of the source is included.
						strSQL=" insert into " + TargetZX + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,DocOprCode ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0  " + strzhxm1 +
							" from " +strHISKJData +" where " + strDateLimit + " group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,DocOprCode ,CheckDepCode " + strzhxm1;
					}
					else
					{
						strSQL=" insert into " + TargetZX + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,DocOprCode ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),0,0  " + strzhxm1 +
							" from " +strHISKJData +" where " + strDateLimit + " group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,DocOprCode ,CheckDepCode " + strzhxm1;
					}

					//开单费按照开立医生
					strSource="YS";
				}
				///// *************  检验费
				else if(gs.IndexOf("/YJ")!=-1)
				{
					if(bCheckmumberZXKS)
					{
						// /YJ rows are keyed by CheckOprCode. zhxm is filled through strzhxm2 with
						// '0' because the group-by has no zhxm.
						strSQL=" insert into " + TargetZX + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,CheckOprCode  ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0 " + strzhxm2 +
							" from " + m_constr_his +source + " where " + strDateLimit + " group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,CheckOprCode  ,CheckDepCode ";
					}
					else
					{
						strSQL=" insert into " + TargetZX + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,CheckOprCode  ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),0,0  " + strzhxm2 +
							" from " + m_constr_his +source + " where " + strDateLimit + " group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,CheckOprCode  ,CheckDepCode ";
					}

					//按照检验科室
					strSource="YJ";
				}
				////  /*****************  护理费  *****************/
				else if(gs.IndexOf("/HL")!=-1)
				{
					if(bCheckmumberZXKS)
					{
						// /HL rows are keyed by NurOprCode, with the same zhxm handling as /YJ.
						strSQL=" insert into " + TargetZX + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,NurOprCode    ,CheckDepCode ,sum(Amount  ),sum(OutQuan ) ,sum(checknumber),0  " + strzhxm2 +
							" from " + m_constr_his +source + " where " + strDateLimit + " group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,NurOprCode    ,CheckDepCode ";
					}
					else
					{
						strSQL=" insert into " + TargetZX + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,NurOprCode    ,CheckDepCode ,sum(Amount  ),sum(OutQuan ) ,0,0  " + strzhxm2 +
							" from " + m_constr_his +source + " where " + strDateLimit + " group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,NurOprCode    ,CheckDepCode ";
					}

					//按照护理操作人员
					strSource="HL";
				}
				////  /*****************  药品   *****************/
				else if(gs.IndexOf("/YP")!=-1)
				{
					if(bCheckmumberZXKS)
					{
						// /YP rows are keyed by MedOprCode and keep MedItemFlag from the source.
						// Only rows whose flag is '0' receive a jj value in the price step.
						strSQL=" insert into " + TargetZX + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,MedOprCode     ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0  " + strzhxm2 +
							" from " + m_constr_his +source + " where " + strDateLimit + " group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,MedOprCode     ,CheckDepCode ";
					}
					else
					{
						strSQL=" insert into " + TargetZX + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,MedOprCode     ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),0,0  " + strzhxm2 +
							" from " + m_constr_his +source + " where " + strDateLimit + " group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,MedOprCode     ,CheckDepCode ";
					}

					//按照操作医生
					strSource="YP";
				}
				// This single call runs whatever statement the chosen branch left in strSQL. For
				// /KJ, /QRKJ and /YPKJ that is the negated insert; for the others it is their only
				// insert.
				Global.ExecuteSQL(strSQL);
			
				////药品按平均单价计算
				string strPrice=Global.GetTempTableName() +"jj";
				// The price table is built per medicode from drug rows in the same date range. je
				// is the total amount, and sl is the total quantity derived as amount divided by
				// price; rows with a price of 0 or less add no quantity.
				strSQL=" select medicode , sum(ActualAmount) je ,sum(case when price >0 then ActualAmount /price else 0 end ) sl into " + strPrice+ " from " + m_constr_his + "InsMedCountInterFace where " + strDateLimit + " group by medicode";
				Global.ExecuteSQL(strSQL);
				// je is turned into an average unit price. Example: amounts 100 at price 10 and 60
				// at price 20 give je 160 and sl 10+3=13, so the average is 160/13, about 12.31.
				// When sl is 0 the price is set to 0.
				strSQL=" update " + strPrice + " set je=case when sl>0 then je /sl else 0 end ";
				Global.ExecuteSQL(strSQL);
				
				// jj becomes quantity times average price, only for rows with flag '0' whose hisxm
				// matches a medicode. Rows without a match keep the default 0.
				strSQL=" update " + TargetZX + " set jj=a.sl*b.je from " + TargetZX+ " a, " + strPrice + " b where a.flag='0' and a.hisxm=b.medicode ";
				Global.ExecuteSQL(strSQL);
				

				// Rows without a person code get strSource plus their department. For example, a
				// /KD row with zrzx "D1" gets rygh "YSD1".
				strSQL="update " + TargetZX + " set rygh='" + strSource +"'+zrzx where rygh is null or rygh=''";
				Global.ExecuteSQL(strSQL);

				// HIS person codes are mapped through the per-ZT and date table _KHRYBMDZ. Codes
				// without a mapping row keep their current value, including the prefixes set just
				// above.
				strSQL="update " + TargetZX + " set rygh=b.ryjs_cbhs from " + TargetZX+ " a, tb" + Global.m_strZT + Global.m_strDate +"_KHRYBMDZ b where a.rygh=b.ryjs_his";
				Global.ExecuteSQL(strSQL);

				// HIS department codes are mapped through _KHDYBMDZ in the same way, and unmatched
				// codes stay as they are.
				strSQL="update " + TargetZX + " set zrzx=b.zrzx_cbhs from " + TargetZX+ " a, tb" + Global.m_strZT + Global.m_strDate +"_KHDYBMDZ b where a.zrzx=b.zrzx_his";
				Global.ExecuteSQL(strSQL);

				if(gs.IndexOf("/KJ")!=-1 || (gs.IndexOf("/QRKJ")!=-1 )||(gs.IndexOf("/YPKJ")!=-1 ))
				{
					// The /KJ kinds map their extra zxks column with the same department table, so
					// zxks and zrzx use the same code set.
					strSQL="update " + TargetZX + " set zxks=b.zrzx_cbhs from " + TargetZX+ " a, tb" + Global.m_strZT + Global.m_strDate +"_KHDYBMDZ b where a.zxks=b.zrzx_his";
					Global.ExecuteSQL(strSQL);
				}
				
				// When the split setting is "1", outpatient (mzzy '0') and inpatient (mzzy '1')
				// rows use separate insured-class lists. An empty setting counts as "0".
				string cbflag=Global.GetSingValue("select sj from tbyyjbxx_zt where zt = '" + Global.m_strZT + "' and  mc='参保标志区分'");
				
				if(cbflag=="")
					cbflag="0";
				string canbiaoflag=Global.GetSingValue("select sj from tbyyjbxx_zt where zt = '" + Global.m_strZT + "' and  mc='参保标志'");

				if(cbflag=="1")
				{
					// The comma-separated setting becomes an IN list with each quote doubled. For
					// example "01,02" gives yblx in ('01','02'). An empty setting yields in ('').
					canbiaoflag=Global.GetSingValue("select sj from tbyyjbxx_zt where zt = '" + Global.m_strZT + "' and  mc='门诊参保标志'");
					string []arraycanbiaoflag=canbiaoflag.Split(',');

					string yblx="yblx in (" ;
					for(int i=0;i<arraycanbiaoflag.Length;i++)
					{
						if(i==0)
							yblx=yblx+"'" + arraycanbiaoflag[i].Replace("'","''") +"'";
						else
							yblx=yblx +  ",'" + arraycanbiaoflag[i].Replace("'","''") +"'";
					}
					yblx=yblx+")";

					// Matching rows are marked 'T' first, and every other outpatient row is then
					// marked 'F'. Reversing the two updates would turn every row to 'F'.
					strSQL=" update " + TargetZX + " set yblx='T' where " + yblx + " and mzzy='0'";
					Global.ExecuteSQL(strSQL);

					strSQL=" update " + TargetZX + " set yblx='F' where yblx <>'T'  and mzzy='0'";
					Global.ExecuteSQL(strSQL);

					// The inpatient list is handled the same way, but only rows with mzzy '1' are
					// touched. Rows with any other mzzy value keep their original yblx.
					canbiaoflag=Global.GetSingValue("select sj from tbyyjbxx_zt where zt = '" + Global.m_strZT + "' and  mc='住院参保标志'");
					arraycanbiaoflag=canbiaoflag.Split(',');

					yblx="yblx in (" ;
					for(int i=0;i<arraycanbiaoflag.Length;i++)
					{
						if(i==0)
							yblx=yblx+"'" + arraycanbiaoflag[i].Replace("'","''") +"'";
						else
							yblx=yblx +  ",'" + arraycanbiaoflag[i].Replace("'","''") +"'";
					}
					yblx=yblx+")";
					strSQL=" update " + TargetZX + " set yblx='T' where " + yblx + " and mzzy='1'";
					Global.ExecuteSQL(strSQL);

					strSQL=" update " + TargetZX + " set yblx='F' where yblx <>'T'  and mzzy='1'";
					Global.ExecuteSQL(strSQL);

				}
				else
				{
					// Without the split, a single list from the 参保标志 setting classifies every row
					// regardless of mzzy.
					string []arraycanbiaoflag=canbiaoflag.Split(',');

					string yblx="yblx in (" ;
					for(int i=0;i<arraycanbiaoflag.Length;i++)
					{
						if(i==0)
							yblx=yblx+"'" + arraycanbiaoflag[i].Replace("'","''") +"'";
						else
							yblx=yblx +  ",'" + arraycanbiaoflag[i].Replace("'","''") +"'";
					}
					yblx=yblx+")";


					strSQL=" update " + TargetZX + " set yblx='T' where " + yblx ;
					Global.ExecuteSQL(strSQL);

					strSQL=" update " + TargetZX + " set yblx='F' where yblx <>'T'   ";
					Global.ExecuteSQL(strSQL);

				}

				// The staging rows are summed into target by the target key. The /KJ kinds also
				// group by zxks, so one key can give several rows, one per executing department.
				strSQL=" insert into " + target + " select hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) " +strzhxm1+
					" from " + TargetZX + " group by hisxm,flag,mzzy,yblx,rygh,zrzx " +strzhxm1;
				if((gs.IndexOf("/KJ")!=-1 ) ||  (gs.IndexOf("/QRKJ")!=-1 )||(gs.IndexOf("/YPKJ")!=-1 ))
				{
					strSQL=" insert into " + target + 
						" select hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj),zxks  " +strzhxm1+
						"  from " + TargetZX + " group by hisxm,flag,mzzy,yblx,rygh,zrzx,zxks " +strzhxm1;
				}
				Global.ExecuteSQL(strSQL);


				// For the other kinds, a row whose person code rygh is listed with a different
				// department gets that person's department. The source of the mapping is the /MZ
				// table, the /ZY table, or else _khrydy. Rows with rygh '$$$$' are left unchanged,
				// and pairs already in _khrydy are not touched.
				if(!((gs.IndexOf("/KJ")!=-1 )||( gs.IndexOf("/QRKJ")!=-1 )||(gs.IndexOf("/YPKJ")!=-1 )))
				{
					if(gs.IndexOf("/MZ")!=-1)
					{
						strSQL=" update " + target + " set zrzx=b.zrzx_code from " + target+ " a, " + m_strTT_mz+" b where  a.rygh<>'$$$$' and   a.rygh=b.gh and a.rygh+a.zrzx not in ( select gh+zrzx from tb" + Global.m_strZT + Global.m_strDate +"_khrydy)" ;
					}
					else if(gs.IndexOf("/ZY")!=-1)
					{
						strSQL=" update " + target + " set zrzx=b.zrzx_code from " + target+ " a, " + m_strTT_zy +" b where  a.rygh<>'$$$$' and  a.rygh=b.gh and a.rygh+a.zrzx not in ( select gh+zrzx from tb" + Global.m_strZT + Global.m_strDate +"_khrydy)" ;
					}
					else
						strSQL=" update " + target + " set zrzx=b.zrzx from " + target+ " a, tb" + Global.m_strZT + Global.m_strDate +"_khrydy b where  a.rygh<>'$$$$' and  a.rygh=b.gh and a.rygh+a.zrzx not in ( select gh+zrzx from tb" + Global.m_strZT + Global.m_strDate +"_khrydy)" ;
					Global.ExecuteSQL(strSQL);
				}
				else
				{
					// The /KJ kinds get the same reassignment but without the '$$$$' exclusion. It
					// is skipped when gs also carries /EX, /QREX or /YPEX.
					if( !((gs.IndexOf("/EX")!=-1) || (gs.IndexOf("/QREX")!=-1 )||( gs.IndexOf("/YPEX")!=-1 )))
					{
						if(gs.IndexOf("/MZ")!=-1)
						{
							strSQL=" update " + target + " set zrzx=b.zrzx_code from " + target+ " a, " + m_strTT_mz+" b where a.rygh=b.gh and a.rygh+a.zrzx not in ( select gh+zrzx from tb" + Global.m_strZT + Global.m_strDate +"_khrydy)";
						}
						else if(gs.IndexOf("/ZY")!=-1)
						{
							strSQL=" update " + target + " set zrzx=b.zrzx_code from " + target+ " a, " + m_strTT_zy +" b where a.rygh=b.gh and a.rygh+a.zrzx not in ( select gh+zrzx from tb" + Global.m_strZT + Global.m_strDate +"_khrydy)";
						}
						else
						{
							strSQL=" update " + target + " set zrzx=b.zrzx from " + target+ " a, tb" + Global.m_strZT + Global.m_strDate +"_khrydy b where a.rygh=b.gh and a.rygh+a.zrzx not in ( select gh+zrzx from tb" + Global.m_strZT + Global.m_strDate +"_khrydy)";
						}
						Global.ExecuteSQL(strSQL);
					}
				}
				
			}

			return true;
		}
	}
}
