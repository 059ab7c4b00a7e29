/*
 * Validates and evaluates report formulas of the form target=expression, where the target is one
 * cell or a '|' range and the expression combines backslash-tagged fetch terms with arithmetic.
 * Cacu is the public entry: it drops any quoted constant tail, normalizes case and spacing, checks
 * the '=' and '|' structure, the target cell and the L/V and G/C pairing, then splits range
 * formulas and sends each single formula to CacuSingle. CacuSingle substitutes report-date
 * placeholders, rewrites the Y/M/D tags, and evaluates the right side with an operator stack and
 * an operand stack, storing the result in htResult under the target. gsjs turns one fetch term
 * into a date window and filter ranges, validates it, and, when bCacu is true, sums values month
 * by month from per-month tables named from m_strZT. All three methods read the static m_strDate,
 * m_strZT and str_t_bggl.
 */
using System;
using System.Windows.Forms;
namespace VELRETRO   
{
	public partial class Global
	{	
		#region 公式计算
		////计算单一公式的值
		private static double gsjs(string vsVar,string vsReportDate,bool bCacu)
		{
			// Each from/to pair receives the two bounds GetNo extracts for one tag, and a null
			// start is treated below as "tag absent".
			string strYSY=null;//年起
			string strYEY=null;//年止
			string strYSM=null;//月起
			string strYEM=null;//月止
			string strYSD=null;//日起
			string strYED=null;//日止
			string strKSRQ=null;//日期起
			string strKERQ=null;//日期止
			string strZRZXQ=null;//责任中心从
			string strZRZXZ=null;//责任中心至
			string strRYQ=null;//角色从
			string strRYZ=null;//角色至
			string strXMDMQ=null;//项目起
			string strXMDMZ=null;//项目至
			string strSRXMDMQ=null;//收入项目起 
			string strSRXMDMZ=null;//收入项目至
			string strBGLXQ=null;//变更类型起
			string strBGLXZ=null;//变更类型至
			string strBH=null;
			string strBHZ=null;
			string strCell=null;
			string strCellZ=null;
				
			// Running total across all months and table families queried below.
			double dblResult=0.0;

			string strSQL=null;
			double strHSJE=0.0;//核算结果

			string strI=null;//取数项定义
			
			int i=0,j=0;

			//收入		
			string strTJE=null;//条件语句（经常性+零星性）
			string strTJE_J=null;//经常性 
			string strTJE_L=null;//零星性
			string strTJE_Y=null;
			string strWhere_S=null;//含支出

			int nLen =vsVar.Length;
			
			// With no \Y tag, vsReportDate supplies both year bounds from its first four
			// characters. With no \M tag, it supplies both month bounds from characters 4-5.
			GetNo(ref strYSY,ref strYEY,"\\"+"Y",vsVar);
			if(strYSY==null)
			{
				strYSY=vsReportDate.Substring(0,4);//取帐套年
				strYEY=vsReportDate.Substring(0,4);
			}
			GetNo(ref strYSM,ref strYEM,"\\"+"M",vsVar);
			if(strYSM==null)
			{
				strYSM=vsReportDate.Substring(4,2);//取帐套月
				strYEM=vsReportDate.Substring(4,2);
			}
			// With no \D tag, the window covers the whole end month. For example, end year 2023
			// and end month 02 give days 01 to 28.
			GetNo(ref strYSD,ref strYED,"\\"+"D",vsVar);
			if(strYSD==null)
			{
				strYSD="01";
				strYED=System.DateTime.DaysInMonth(Convert.ToInt32(strYEY),Convert.ToInt32(strYEM)).ToString();
			}
			// These are plain concatenations, so they are comparable as strings only when month
			// and day are two digits. For example, "2023"+"02"+"01" gives "20230201".
			strKSRQ=strYSY+strYSM+strYSD;
			strKERQ=strYEY+strYEM+strYED;
			// These DateTime bounds drive the per-month loops. Only their year and month matter
			// there.
			DateTime dtimeKSRQ=new DateTime(Convert.ToInt32(strYSY),Convert.ToInt32(strYSM),Convert.ToInt32(strYSD));
			DateTime dtimeKERQ=new DateTime(Convert.ToInt32(strYEY),Convert.ToInt32(strYEM),Convert.ToInt32(strYED));
			//日期定义检查
			string strNum="0123456789";
			// Every character of both date strings must be a digit. Otherwise an ArgumentException
			// is thrown, and Cacu reports its message as strError.
			for(i=0; i< strKSRQ.Length;i++)
				if(strNum.IndexOf(strKSRQ[i])==-1)
					throw new ArgumentException("日期定义错误");
			for(i=0; i< strKERQ.Length;i++)
				if(strNum.IndexOf(strKERQ[i])==-1)
					throw new ArgumentException("日期定义错误");

			GetNo(ref strZRZXQ,ref strZRZXZ,"\\"+"K",vsVar);//取责任中心
			GetNo(ref strRYQ,ref strRYZ,"\\"+"R",vsVar);//取员工角色
			GetNo(ref strXMDMQ,ref strXMDMZ,"\\"+"Z",vsVar);//取支出项目号
			GetNo(ref strSRXMDMQ,ref strSRXMDMZ,"\\"+"S",vsVar);//取收入项目号
			GetNo(ref strBGLXQ,ref strBGLXZ,"\\"+"B",vsVar);//取变更类型号

			// \G and \C form a separate kind of term. When both are non-empty, all other filters
			// are ignored.
			GetNo(ref strBH,ref strBHZ,"\\" + "G",vsVar);
			GetNo(ref strCell,ref strCellZ,"\\" + "C",vsVar);

			if(strBH!="" && strBH !=null &&
				strCell!="" && strCell !=null)
			{
				DateTime dt=dtimeKSRQ;
				// The loop compares yyyyMM as integers, so it visits each month once whatever the
				// day bounds are. For example, 20231115 to 20240210 queries the tables for 202311,
				// 202312, 202401 and 202402.
				while(Convert.ToInt32(dt.ToString("yyyyMM"))<=Convert.ToInt32(dtimeKERQ.ToString("yyyyMM")))
				{
					string strTable=" tb"+m_strZT+dt.ToString("yyyyMM")+"_GJBBSJ ";
					strSQL=" select cast(SVALUE as float) from "+strTable+" where BH='"+EscapeSqlValue(strBH)+"' and CELL='"+EscapeSqlValue(strCell)+"'";
					strHSJE=GetSingValueDouble(strSQL);
					dblResult=dblResult + strHSJE;
					dt=dt.AddMonths(1);
				}
				return dblResult;
			}

			// Cacu rewrote "\B*" into \B followed by a fixed token. This turns that token back
			// into a literal '*' inside the change-type bounds.
			if(strBGLXQ!=""&&strBGLXQ != null)
				strBGLXQ=strBGLXQ.Replace("janedoe","*");
			if(strBGLXZ!=""&&strBGLXZ != null)
				strBGLXZ=strBGLXZ.Replace("janedoe","*");
			
			//读入条件取值
			System.Collections.Hashtable hs=new System.Collections.Hashtable();
			System.Collections.Hashtable hsMC=new System.Collections.Hashtable();
			System.Collections.Hashtable hsOrderField=new System.Collections.Hashtable();
			// GetLV fills hs and hsMC keyed by element name. Both are read in the dynamic-filter
			// loop further down.
			GetLV(hs,hsMC,hsOrderField, vsVar);
			
			int nTmp=vsVar.IndexOf("\\"+"I");
			if(nTmp==-1)
				throw new ArgumentException("无取数项");
			for(i=nTmp+2;i<nLen;i++)
				strI=strI+vsVar[i];

			// Each tag Y, M, D, I, K, R, Z, S and B may appear at most once. These counts run
			// after GetNo has already read the values.
			i=0;
			for(j=0;j<nLen-1;j++)
				if(vsVar[j]=='\\' && vsVar[j+1] =='Y')
					i++;
			if(i>1)
				throw new ArgumentException("定义有重复项");
			i=0;
			for(j=0;j<nLen-1;j++)
				if(vsVar[j]=='\\' && vsVar[j+1] =='M')
					i++;
			if(i>1)
				throw new ArgumentException("定义有重复项");
			i=0;
			for(j=0;j<nLen-1;j++)
				if(vsVar[j]=='\\' && vsVar[j+1] =='D')
					i++;
			if(i>1)
				throw new ArgumentException("定义有重复项");
			i=0;
			for(j=0;j<nLen-1;j++)
				if(vsVar[j]=='\\' && vsVar[j+1] =='I')
					i++;
			if(i>1)
				throw new ArgumentException("定义有重复项");
			i=0;
			for(j=0;j<nLen-1;j++)
				if(vsVar[j]=='\\' && vsVar[j+1] =='K')
					i++;
			if(i>1)
				throw new ArgumentException("定义有重复项");
			i=0;
			for(j=0;j<nLen-1;j++)
				if(vsVar[j]=='\\' && vsVar[j+1] =='R')
					i++;
			if(i>1)
				throw new ArgumentException("定义有重复项");
			i=0;
			for(j=0;j<nLen-1;j++)
				if(vsVar[j]=='\\' && vsVar[j+1] =='Z')
					i++;
			if(i>1)
				throw new ArgumentException("定义有重复项");
			i=0;
			for(j=0;j<nLen-1;j++)
				if(vsVar[j]=='\\' && vsVar[j+1] =='S')
					i++;
			if(i>1)
				throw new ArgumentException("定义有重复项");
			i=0;
			for(j=0;j<nLen-1;j++)
				if(vsVar[j]=='\\' && vsVar[j+1] =='B')
					i++;
			if(i>1)
				throw new ArgumentException("定义有重复项");
			try
			{
				// Only items 1-3 and 11-13 are accepted. The nested if throws only when i lies
				// outside both ranges. A non-numeric strI makes Convert throw, and the catch also
				// catches the inner exception, so both cases end with the same message.
				i=Convert.ToInt32(strI);
				if(i<1 || i>3)
					if(i<11 || i>13)
				throw new ArgumentException("未定义的数据项 I"+strI);						

			}
			catch
			{
				throw new ArgumentException("未定义的数据项 I"+strI);
			}

			// With bCacu false the method validates only and returns 0. The SQL below is never
			// built.
			if(bCacu==false)//如果不需要计算取数，则返回
				return 0;

			// Change types whose fspl contains 零星 must fall within the full date window. Types
			// containing 经常性 are matched on year-month only. For example, with a window starting
			// 20230215, a 经常性 row dated 20230201 still qualifies, because 202302 >= 202302.
			strTJE_J=" (select no from " + str_t_bggl + " where fspl like '%%经常性%%')" ;
			strTJE_L=" (select no from " + str_t_bggl + " where fspl like '%%零星%%')" ;
			strTJE=" (datetime >='"+strKSRQ+"' and datetime<='"+strKERQ+"' and bgly in ("+strTJE_L+")) " + 
				"or  (substring(datetime,1,6) >='"+strKSRQ.Substring(0,6)+"' and " + 
				"substring(datetime,1,6)<='"+strKERQ.Substring(0,6)+"' and bgly in ("+strTJE_J+"))";
			strTJE=" ( " + strTJE + ") ";
			
			// An absent filter stays as (1=1), so it drops out of the AND chains built below. A
			// present one becomes an inclusive string range on its column.
			string strSJ="  (1=1) ";
			if(strZRZXQ!=null)//责任中心
				strSJ=" (zrzx >='"+EscapeSqlValue(strZRZXQ)+"' and zrzx <='"+EscapeSqlValue(strZRZXZ)+"') ";

			string strRY=" (1=1) ";
			if(strRYQ!=null)//员工角色
				strRY=" (rygh >='"+EscapeSqlValue(strRYQ)+"' and rygh <='"+EscapeSqlValue(strRYZ)+"') ";

			string strZC=" (1=1) ";
			if(strXMDMQ!=null)//支出项目
				strZC=" (xmbm >='"+EscapeSqlValue(strXMDMQ)+"' and xmbm <='"+EscapeSqlValue(strXMDMZ)+"' ) ";

			string strSR=" (1=1) ";
			if(strSRXMDMQ!=null)//收入项目
				strSR=" (xmbm >='"+EscapeSqlValue(strSRXMDMQ)+"' and xmbm <='"+EscapeSqlValue(strSRXMDMZ)+"' ) ";

			string strBGLX="(1=1)";
			if(strBGLXQ!=null)//变更类型
				strBGLX=" (bgly >='"+EscapeSqlValue(strBGLXQ)+"' and bgly <='"+EscapeSqlValue(strBGLXZ)+"' ) ";
			string sKey =null;
			string sSQL=null;
			string strMC=null;

			///////------------------动态ADD---------
			string strZRZX_DT=" (1=1) ";
			string strRY_DT=" (1=1) ";
			string strZC_DT=" (1=1) ";
			string strSR_DT=" (1=1) ";
			System.Collections.IDictionaryEnumerator   iDictioary;   
			iDictioary   = hs.GetEnumerator();   
			while   (iDictioary.MoveNext())
			{
				sKey   = Convert.ToString(iDictioary.Key);   
				sSQL   = Convert.ToString(hs[sKey]);
				strMC= Convert.ToString(hsMC[sKey]);
				if(sKey=="责任中心") strZRZX_DT	= GetSubString(sKey,sSQL,strMC,"zrzxnm");
				if(sKey=="员工角色") strRY_DT	= GetSubString(sKey,sSQL,strMC,"RYnm");
				if(sKey=="支出项目") strZC_DT	= GetSubString(sKey,sSQL,strMC,"XMnm");
				if(sKey=="收入项目") strSR_DT	= GetSubString(sKey,sSQL,strMC,"XMnm");
			}

			// Items below 11 use the 收入 rows. The WHERE variants widen step by step: strTJE_Y has
			// no centre or role filters, strTJE_PC adds the centre filters, and strTJE_RY adds the
			// role filters as well. strWhere_S has no type condition.
			if(Convert.ToInt32(strI) <11)//收入
			{
				strWhere_S=" where (" +strTJE+") and (" +strSJ+") and (" +strRY+")  and (" +strSR+") and (" +strSR_DT+") and (" +strZRZX_DT+") and (" +strRY_DT+") and (" +strBGLX+")";
				
				strTJE_Y=" where (" +strTJE+")  and (" +strSR+") and (" +strSR_DT+") and type ='收入' and (" +strBGLX+")";
				string strTJE_PC =" where (" +strTJE+") and (" +strSJ+")  and (" +strSR+") and (" +strSR_DT+") and (" +strZRZX_DT+") and type ='收入' and (" +strBGLX+")";
				string strTJE_RY=" where (" +strTJE+") and (" +strSJ+") and (" +strRY+")  and (" +strSR+") and (" +strSR_DT+") and (" +strZRZX_DT+") and (" +strRY_DT+") and type ='收入' and (" +strBGLX+")";

				switch (Convert.ToInt32(strI))
				{
					// The two ifs are not exclusive. With neither \K nor \R, the _HSSJ_Y, _HSSJ_K
					// and _HSSJ_R tables are all summed. With \K only, _HSSJ_K and _HSSJ_R are
					// summed. With \R, only _HSSJ_R is summed.
					case 1:
						if(strZRZXQ==null && strRYQ ==null)
						{
							for(DateTime dt=dtimeKSRQ;Convert.ToInt32(dt.ToString("yyyyMM"))<=Convert.ToInt32(dtimeKERQ.ToString("yyyyMM"));dt=dt.AddMonths(1))
							{
								string strTable=" tb"+m_strZT+dt.ToString("yyyyMM")+"_HSSJ_Y ";
								strSQL=" select sum(sj) from "+strTable+strTJE_Y;
								strHSJE=GetSingValueDouble(strSQL);
								dblResult=dblResult + strHSJE;
							}
						}
						if(strRYQ ==null)
						{
							for(DateTime dt=dtimeKSRQ;Convert.ToInt32(dt.ToString("yyyyMM"))<=Convert.ToInt32(dtimeKERQ.ToString("yyyyMM"));dt=dt.AddMonths(1))
							{
								string strTable=" tb"+m_strZT+dt.ToString("yyyyMM")+"_HSSJ_K ";
								strSQL=" select sum(sj) from "+strTable+strTJE_PC;
								strHSJE=GetSingValueDouble(strSQL);
								dblResult=dblResult + strHSJE;
							}
						}

						for(DateTime dt=dtimeKSRQ;Convert.ToInt32(dt.ToString("yyyyMM"))<=Convert.ToInt32(dtimeKERQ.ToString("yyyyMM"));dt=dt.AddMonths(1))
						{
							string strTable=" tb"+m_strZT+dt.ToString("yyyyMM")+"_HSSJ_R ";
							strSQL=" select sum(sj) from "+strTable+strTJE_RY;
							strHSJE=GetSingValueDouble(strSQL);
							dblResult=dblResult + strHSJE;
						}
						break;
					// Item 2 sums the sj column of each month's _sr_R table.
					case 2:
						for(DateTime dt=dtimeKSRQ;Convert.ToInt32(dt.ToString("yyyyMM"))<=Convert.ToInt32(dtimeKERQ.ToString("yyyyMM"));dt=dt.AddMonths(1))
						{
							string strTable=" tb"+m_strZT+dt.ToString("yyyyMM")+"_sr_R ";
							strSQL=" select sum(sj) from "+strTable+strWhere_S;
							strHSJE=GetSingValueDouble(strSQL);
							dblResult=dblResult + strHSJE;
						}
						break;
					// Item 3 sums the product gdbl*fpyjbl instead of sj, over the same _sr_R
					// tables and filter.
					case 3:
						for(DateTime dt=dtimeKSRQ;Convert.ToInt32(dt.ToString("yyyyMM"))<=Convert.ToInt32(dtimeKERQ.ToString("yyyyMM"));dt=dt.AddMonths(1))
						{
							string strTable=" tb"+m_strZT+dt.ToString("yyyyMM")+"_sr_R ";
							strSQL=" select sum(gdbl*fpyjbl) from "+strTable+strWhere_S;
							strHSJE=GetSingValueDouble(strSQL);
							dblResult=dblResult + strHSJE;
						}
						break;
				}
			}
			else //支出
			{
				// This branch mirrors the income branch for items 11-13. It uses the 支出 rows, the
				// expense-item filters, and _ZC_R in place of _sr_R.
				strTJE_Y=" where (" +strTJE+")  and (" +strZC+") and (" +strZC_DT+") and type ='支出' and (" +strBGLX+")";
				string strTJE_PC =" where (" +strTJE+") and (" +strSJ+")  and (" +strZC+") and (" +strZC_DT+") and (" +strZRZX_DT+")  and type ='支出' and (" +strBGLX+")";
				
				string strTJE_RY=" where (" +strTJE+") and (" +strSJ+") and (" +strRY+")  and (" +strZC+") and (" +strZC_DT+") and (" +strZRZX_DT+") and (" +strRY_DT+") and type ='支出' and (" +strBGLX+")";
				strWhere_S=" where (" +strTJE+") and (" +strSJ+") and (" +strRY+")  and (" +strZC+") and (" +strZC_DT+") and (" +strZRZX_DT+") and (" +strRY_DT+") and (" +strBGLX+")";
				switch (Convert.ToInt32(strI))
				{
					case 11:
						if(strZRZXQ==null && strRYQ ==null)
						{
							for(DateTime dt=dtimeKSRQ;Convert.ToInt32(dt.ToString("yyyyMM"))<=Convert.ToInt32(dtimeKERQ.ToString("yyyyMM"));dt=dt.AddMonths(1))
							{
								string strTable=" tb"+m_strZT+dt.ToString("yyyyMM")+"_HSSJ_Y ";
								strSQL=" select sum(sj) from "+strTable+strTJE_Y;
								strHSJE=GetSingValueDouble(strSQL);
								dblResult=dblResult + strHSJE;
							}
						}
						if(strRYQ ==null)
						{
							for(DateTime dt=dtimeKSRQ;Convert.ToInt32(dt.ToString("yyyyMM"))<=Convert.ToInt32(dtimeKERQ.ToString("yyyyMM"));dt=dt.AddMonths(1))
							{
								string strTable=" tb"+m_strZT+dt.ToString("yyyyMM")+"_HSSJ_K ";
								strSQL=" select sum(sj) from "+strTable+strTJE_PC;
								strHSJE=GetSingValueDouble(strSQL);
								dblResult=dblResult + strHSJE;
							}
						}
						for(DateTime dt=dtimeKSRQ;Convert.ToInt32(dt.ToString("yyyyMM"))<=Convert.ToInt32(dtimeKERQ.ToString("yyyyMM"));dt=dt.AddMonths(1))
						{
							string strTable=" tb"+m_strZT+dt.ToString("yyyyMM")+"_HSSJ_R ";
							strSQL=" select sum(sj) from "+strTable+strTJE_RY;
							strHSJE=GetSingValueDouble(strSQL);
							dblResult=dblResult + strHSJE;
						}
						break;
					case 12:
						for(DateTime dt=dtimeKSRQ;Convert.ToInt32(dt.ToString("yyyyMM"))<=Convert.ToInt32(dtimeKERQ.ToString("yyyyMM"));dt=dt.AddMonths(1))
						{
							string strTable=" tb"+m_strZT+dt.ToString("yyyyMM")+"_ZC_R ";
							strSQL=" select sum(sj) from "+strTable+strWhere_S;
							strHSJE=GetSingValueDouble(strSQL);
							dblResult=dblResult + strHSJE;
						}
						break;
					case 13:
						for(DateTime dt=dtimeKSRQ;Convert.ToInt32(dt.ToString("yyyyMM"))<=Convert.ToInt32(dtimeKERQ.ToString("yyyyMM"));dt=dt.AddMonths(1))
						{
							string strTable=" tb"+m_strZT+dt.ToString("yyyyMM")+"_ZC_R ";
							strSQL=" select sum(gdbl*fpyjbl) from "+strTable+strWhere_S;
							strHSJE=GetSingValueDouble(strSQL);
							dblResult=dblResult + strHSJE;
						}
						break;
				}
			}
			return dblResult;
		}

		/////////////////////////////////////////////////////////////////
	/// 计算单一公式取值
	/// </summary>
	/// 入口参数 
	///		vsFormula
	///		bCacu
	///		nFlag
	///	出口：htResult
	private static bool CacuSingle(string vsFormula,bool bCacu,int nFlag,System.Collections.Hashtable htResult)
		{					
			// Nothing in this method sets bOk to false, so it always returns true. Failures
			// surface as ArgumentException thrown here or by the methods it calls.
			bool bOk=true;
			CStack cs=new CStack();
			CStack csData=new CStack();
			int i;
			int j;
			string strReportDate=null;//帐套日期
			
			// The substrings below read strReportDate with the year at characters 0-3 and the
			// month at 4-5.
			strReportDate=m_strDate + "01";
			string strTemp=null; 
			//数据开始///////
			for(i=0;i<vsFormula.Length;i++)
			{
				// This replaces the placeholders: '&' becomes the year, '#' the month, and '%'
				// everything from index 2 on. For example, if strReportDate were 20230501, '&'
				// would give 2023, '#' 05 and '%' 230501.
				if(vsFormula[i]=='&')
					strTemp=strTemp+strReportDate.Substring(0,4);
				else
					if(vsFormula[i]=='#')
					strTemp=strTemp+strReportDate.Substring(4,2);
				else
						if(vsFormula[i]=='%')
					strTemp=strTemp+strReportDate.Substring(2);
				else
						strTemp=strTemp+vsFormula[i];

			}
			vsFormula=strTemp;
			strTemp=null;
			// A '0' is inserted after any '(' that is directly followed by '-'. For example,
			// "(-5)" becomes "(0-5)", so a minus sign always has a left operand.
			for(i=0;i<vsFormula.Length;i++)
			{
				if(i<vsFormula.Length-1 && vsFormula[i]=='(' && vsFormula[i+1]=='-')
				{
					strTemp=strTemp+vsFormula[i];
					strTemp+="0";
				}
				else
					strTemp=strTemp+vsFormula[i];

			}
			vsFormula=strTemp;


			//数据结束///////
			strTemp=null;
			// The first character is copied as is, because each tag test looks back one position.
			// That backslash is already in strTemp when a tag letter is reached, so the output
			// keeps the "\Y…" form.
			strTemp=vsFormula[0].ToString();
			string strDataRead=null;
			for(i=1;i<vsFormula.Length;i++)
			{
				if(vsFormula[i-1]=='\\' && vsFormula[i]=='Y')
				{
					i++;
					while(i<vsFormula.Length)
					{
						if(NOTEQ(vsFormula[i],"\\"))///不等于返回true，等于返回false
						{
							strDataRead=strDataRead+vsFormula[i];
							i++;
						}
						else
							break;
					}
					YearProcess(ref strDataRead,strReportDate);/////根据规则替换年份
					strTemp=strTemp+"Y"+strDataRead;
					// The step back undoes the for-loop increment, so the backslash that ended the
					// value is processed on the next pass.
					i--;
					strDataRead=null;
				}
				else if(vsFormula[i-1]=='\\' && vsFormula[i]=='M')
				{
					i++;
					while(i<vsFormula.Length)
					{
						if(NOTEQ(vsFormula[i],"\\"))///不等于返回true，等于返回false
						{
							strDataRead=strDataRead+vsFormula[i];
							i++;
						}
						else
							break;
					}
					MonthProcess(ref strDataRead,strReportDate);/////根据规则替换月份
					strTemp=strTemp+"M"+strDataRead;
					i--;
					strDataRead=null;
				}
				else if(vsFormula[i-1]=='\\' && vsFormula[i]=='D')
				{
					i++;
					while(i<vsFormula.Length)
					{
						if(NOTEQ(vsFormula[i],"\\"))///不等于返回true，等于返回false
						{
							strDataRead=strDataRead+vsFormula[i];
							i++;
						}
						else
							break;
					}
					DayProcess(ref strDataRead,strReportDate);/////根据规则替换日份
					strTemp=strTemp+"D"+strDataRead;
					i--;
					strDataRead=null;
				}
				else
					strTemp=strTemp+vsFormula[i];
			}
			vsFormula=strTemp;
			strTemp=null;
			// Cacu requires exactly one '=' in the formula it receives. Here the left part becomes
			// the result key and the right part is evaluated.
			int nTemp=vsFormula.IndexOf("=");
			string strdst=vsFormula.Substring(0,nTemp);
			string strtmp=vsFormula.Substring(nTemp+1);	
			string strType="-1";
			int errI=0;
			string strResult=null;//临时结果
			string strOperand=null;//右操作数
			String word=null;//字符
			// '!' is appended as the end marker and is also pushed as the bottom of the operator
			// stack, where it ranks lowest.
			String opor="$^+-*/()!";//运算符，！为结束符
			String oldWord=null;
			
			strtmp=strtmp+"!";
			// A leading minus gets a zero operand. For example, "-A1!" becomes "0-A1!".
			if(strtmp[0]=='-')
				strtmp="0"+strtmp;
			
			strTemp=strtmp;
	
			errI=0;//从字符串的第0个字符开始读

			cs.SetNull();//先确保两个栈都置空
			cs.push("!");//存入！	"!"优先级最低
			csData.SetNull();
			while(true)//主循环
			{
				// read returns the next token and advances errI. Tokens that are not operators go
				// straight onto the data stack.
				word=read(ref errI,strtmp);
				if(opor.IndexOf(word)==-1)//如果不是运算符,如果不是括号
				{
					csData.push(word);
					
				}
				else //是运算符
				{
					while(true)
					{
						// '>' reduces and then compares the same incoming token again against the
						// new top. '<' pushes the token. '=' discards the matching "(" when the
						// token is ")". A blank result means the brackets are unbalanced.
						switch(Precede(cs.topStack(),word))//comPare的结果
						{
							case '>'://处理掉
								oldWord=cs.pop();
								// The right operand is popped first, so operate_gs receives the
								// operands in their written order.
								strOperand=csData.pop();
								strResult=csData.pop();
								csData.push(operate_gs(strResult,oldWord,strOperand,strReportDate,bCacu,htResult));//运算结果值加入data栈
								continue;
							case '<':
								cs.push(word);//优先级高，压栈
								break;
							case '=':
								if(word==")")
									cs.pop();
								break;
							case ' ':
								throw new ArgumentException("括号书写错误");
						}
						break;
					}
				}
				// The loop ends only when the end marker has been read and has reduced the
				// operator stack down to the initial '!'.
				if(!(word=="!"&& cs.topStack()=="!"))
					continue;
				break;
			}
			// The final stack value is passed once more through operate_gs as value + 0, even when
			// the expression is a single term.
			strResult=operate_gs(csData.topStack(),"+","0",strReportDate,bCacu,htResult);
			string strAA=strResult;

			// The result is written to htResult only when nFlag is 0 and bCacu is true.
			if(nFlag==0 && bCacu==true)//nFlag=1为取计算公式中的项
			{
				htResult[strdst]=strResult;
			}
				
			return bOk;
		}
		////计算单一公式   public使用
		///入口参数
		///	vsFormula, nPos:    vsFormula的长度,htResult, alSelection,bCacu:,strError:,nFlag:
		public static bool Cacu(string vsFormula,int nPos,System.Collections.Hashtable htResult,System.Collections.ArrayList alSelection,bool bCacu,ref string strError,int nFlag	)
		{			
			bool bOk=true;
			string strDst=null;
			string strsrc=null;
			string strReportDate=null;//帐套日期
			int j;
			strReportDate=m_strDate + "01";
			// An empty formula, or one starting with a quote, counts as a constant and succeeds
			// without any check.
			if(vsFormula==null || vsFormula=="")
				return true;
			if(vsFormula[0]=='\'')
			{
				return true;//单引号开头的统一作为常量
			}
			string strTmpA=null;
			// Everything from the first quote on is a constant tail and is dropped before
			// checking.
			for(j=0;j<vsFormula.Length;j++)
			{
				if(vsFormula[j]=='\'')//表明后面的都作为常量，是不可计算（编辑）的
				{
					break;
				}
				else
					strTmpA=strTmpA+vsFormula[j];
			}
			vsFormula=strTmpA;
			vsFormula=vsFormula.ToUpper();//转换为大些
			vsFormula=vsFormula.Trim();
			// This runs after ToUpper, so "\b*" is also matched. gsjs turns the token back into
			// '*'.
			vsFormula=vsFormula.Replace("\\B*","\\Bjanedoe");
			if(vsFormula.Length <1)
				return true;

			#region Check格式错误
			// Every failure below sets strError, calls SetErrorSel with nPos and the formula
			// length, and returns false.
			if(HasInvalidateChar(vsFormula,alSelection,nPos))
			{
				strError="非法字符串";
				bOk=false;
				return bOk;
			}			
			//////=号个数
			int nCount=0;
			for(j=0;j<vsFormula.Length;j++)
				if(vsFormula[j]=='=')
					nCount++;
			if(nCount !=1)
			{
				strError="公式定义错误，必须有且只能有一个=";
				bOk=false;
				SetErrorSel(alSelection,nPos,vsFormula.Length,vsFormula);
				return bOk;
			}
			////=拆分
			int nDenIndex=vsFormula.IndexOf("=");
			strDst=vsFormula.Substring(0,nDenIndex);
			strsrc=vsFormula.Substring(nDenIndex+1);
			
			// The target needs at least two characters.
			if(strDst.Length <2)
			{
				strError="公式定义错误，=左边单元格定义错误";
				bOk=false;
				SetErrorSel(alSelection,nPos,vsFormula.Length,vsFormula);
				return bOk;
			}
			if(strsrc.Length <1)
			{
				strError="公式定义错误，=右边定义错误";
				bOk=false;
				SetErrorSel(alSelection,nPos,vsFormula.Length,vsFormula);
				return bOk;
			}
			//=左右有几个|判断

			nCount=0;
			// '|' may not be the first or last character of the target, and the target may hold at
			// most one.
			for(j=0;j<strDst.Length;j++)
				if(strDst[j]=='|')
			{
				if(j==0 || j==strDst.Length-1)
				{
					strError="公式定义错误，|";
					bOk=false;
					SetErrorSel(alSelection,nPos,vsFormula.Length,vsFormula);
					return bOk;
				}
				nCount++;
			}
			if(nCount>1)
			{
				strError="公式定义错误，=左边只能有1个|";
				bOk=false;
				SetErrorSel(alSelection,nPos,vsFormula.Length,vsFormula);
				return bOk;
			}

			int nCountSrc=0;
			// The right side follows the same edge rule for '|'. Any '|' there requires a range
			// target.
			for(j=0;j<strsrc.Length;j++)
			{
				if(strsrc[j]=='|')
				{
					if(j==0 || j==strsrc.Length-1)
					{
						strError="公式定义错误，|";
						bOk=false;
						SetErrorSel(alSelection,nPos,vsFormula.Length,vsFormula);
						return bOk;
					}
					nCountSrc++;
				}
			}
						
			if(nCount==0 && nCountSrc>0)
			{
				strError="公式定义错误，=左边必须有|";
				bOk=false;
				SetErrorSel(alSelection,nPos,vsFormula.Length,vsFormula);
				return bOk;
			}
		
			//左边是否是合法的Cell
			if(!IsValidateCell(strDst,true))
			{
				strError="公式定义错误，=左边单元格定义错误";
				bOk=false;
				SetErrorSel(alSelection,nPos,vsFormula.Length,vsFormula);
				return bOk;
			}
			
			string strLeft;
			string strRight;
			string strLTemp;
			int iCount;
			
			// For a range target, the text is split at '|', and the number of target cells nNumSrc
			// must match what GetNumCellEQ finds in the expression.
			if(nCount==1)
			{
			
				strLeft=strDst.Substring(0,strDst.IndexOf("|"));
				strRight=strDst.Substring(strDst.IndexOf("|")+1);
			
				
				iCount=0;
				iCount=0;
				while(iCount<strLeft.Length && (strLeft[iCount]<'0' || strLeft[iCount]>'9'))
					iCount++;
				// In the row form, digits appear before '|'. For example, "A1|5" gives prefix "A"
				// and start row 1, so nNumSrc = 5 - 1 + 1 = 5.
				if(iCount<strLeft.Length)
				{
					strLTemp=strLeft.Substring(0,iCount);
					string strLTemp1=strLeft.Substring(iCount);
					int nNumSrc=0;
					try
					{   ////数字格式判断
						nNumSrc=Convert.ToInt32(strRight) - Convert.ToInt32(strLTemp1) +1;
					}
					catch 
					{
						strError="公式定义错误，=左边单元格定义错误";
						bOk=false;
						SetErrorSel(alSelection,nPos,vsFormula.Length,vsFormula);
						return bOk;
									
					}
					if (nNumSrc<1)
					{
						strError="公式定义错误，=左边单元格定义错误";
						bOk=false;
						SetErrorSel(alSelection,nPos,vsFormula.Length,vsFormula);
						return bOk;
					}

					if(!GetNumCellEQ(strsrc,nNumSrc))
					{
						strError="公式定义错误，单元格范围定义不匹配";
						bOk=false;
						SetErrorSel(alSelection,nPos,vsFormula.Length,vsFormula);
						return bOk;
					}
						
				}
				else
				{
					// With no digit before '|', the letter prefix after '|' is compared with the
					// left letters through a2i. If the text after '|' has no digit at all, the
					// target is rejected.
					strLTemp=strLeft;
					iCount=0;
					while(iCount<strRight.Length && (strRight[iCount]<'0' || strRight[iCount]>'9'))
						iCount++;
					if(iCount<strRight.Length)
					{
						string strRTemp1=strRight.Substring(0,iCount);
                        int nNumSrc=0;
						try
						{   ////数字格式判断
							nNumSrc=a2i(strRTemp1)-a2i(strLTemp) +1;
						}
						catch 
						{
							strError="公式定义错误，=左边单元格定义错误";
							bOk=false;
							SetErrorSel(alSelection,nPos,vsFormula.Length,vsFormula);
							return bOk;
									
						}
						if (nNumSrc<1)
						{
							strError="公式定义错误，=左边单元格范围定义错误";
							bOk=false;
							SetErrorSel(alSelection,nPos,vsFormula.Length,vsFormula);
							return bOk;
						}

						if(!GetNumCellEQ(strsrc,nNumSrc))
						{
							strError="公式定义错误，单元格范围定义不匹配";
							bOk=false;
							SetErrorSel(alSelection,nPos,vsFormula.Length,vsFormula);
							return bOk;
						}
					}
					else
					{
						strError="公式定义错误，单元格范围定义不匹配";
						bOk=false;
						SetErrorSel(alSelection,nPos,vsFormula.Length,vsFormula);
						return bOk;
					}
										
				}
			}
				
			string strOperate="-+()*/";///运算符号
			string strTemp;
			
			string strtmp=strsrc;
			
			//L V 检查
			j=0;
			while(j<strtmp.Length)
			{
				if(strOperate.IndexOf(strtmp[j])==-1)
				{
				}
				else
				{
					strTemp=strtmp.Substring(0,j);
					if(!CheckLV(strTemp))
					{
						strError="公式定义错误，L V 必须和一个要素匹配";
						bOk=false;
						SetErrorSel(alSelection,nPos,vsFormula.Length,vsFormula);
						return bOk;
					}
						
					strtmp=strtmp.Substring(j+1);
					break;
				}
				j++;

			}	
			strTemp=strtmp;
			if(!CheckLV(strTemp))
			{
				strError="公式定义错误，L V 必须和一个要素匹配";
				bOk=false;
				SetErrorSel(alSelection,nPos,vsFormula.Length,vsFormula);
				return bOk;
			}
			
			//GC 匹配检查
			strtmp=strsrc;
			// The G/C pairing check repeats the same one-split scan using CheckGC.
			j=0;
			while(j<strtmp.Length)
			{
				if(strOperate.IndexOf(strtmp[j])==-1)
				{
				}
				else
				{
					strTemp=strtmp.Substring(0,j);
					if(!CheckGC(strTemp))
					{
						strError="公式定义错误，G C 必须匹配";
						bOk=false;
						SetErrorSel(alSelection,nPos,vsFormula.Length,vsFormula);
						return bOk;
					}

					strtmp=strtmp.Substring(j+1);
					break;
				}
				j++;

			}	
			strTemp=strtmp;
			if(!CheckGC(strTemp))
			{
				strError="公式定义错误，G C 必须匹配";
				bOk=false;
				SetErrorSel(alSelection,nPos,vsFormula.Length,vsFormula);
				return bOk;
			}

			#endregion

			#region 计算
				
			// A formula without '|' is evaluated as is. A range formula is expanded by
			// GetFormulasFromSingleFormula into several single formulas in al.
			System.Collections.ArrayList al=new System.Collections.ArrayList();	
			//拆分单一公式
			if(vsFormula.IndexOf("|")==-1)
				al.Add(vsFormula);
			else
			GetFormulasFromSingleFormula(al,vsFormula);

			//CacuSingle
			if(al.Count >0)
			{
				// Formulas are evaluated in order, and the first failure stops the rest. Results
				// already written to htResult by earlier formulas remain.
				try
				{
					for(j=0;j<al.Count;j++)
					{
						if(!CacuSingle(Convert.ToString(al[j]),bCacu,nFlag,htResult))
						{
							strError="公式定义错误,请仔细检查范围符号|逻辑";
							bOk=false;
							SetErrorSel(alSelection,nPos,vsFormula.Length,vsFormula);
							return bOk;
						}
					}
				}
				catch(ArgumentException ea)
				{
					strError=ea.Message;
					bOk=false;
					SetErrorSel(alSelection,nPos,vsFormula.Length,vsFormula);
					return bOk;
				}
								
			}
			else
			{
				// An expansion that yields no formulas is reported as a range error.
				strError="公式定义错误,请仔细检查范围符号|逻辑";
				bOk=false;
				SetErrorSel(alSelection,nPos,vsFormula.Length,vsFormula);
				return bOk;
			}

			#endregion
			return bOk;

		}

		#endregion 

	}
}
