/*
 * Static helpers that shift date strings, format and parse period codes, turn date tokens in
 * formulas into concrete dates, fill SQL templates, rebuild the per-kjq mapping tables and write
 * query results into OWC worksheets. A date string's length sets its unit: 4 is a year, 5 a year
 * plus a quarter digit, 6 a yyyyMM month and 8 a yyyyMMdd day. DateCacu, GetJD and GetYSQ_CN
 * branch on that length. Formula text goes through ReplaceDataFomula, which turns the + and -
 * after /D into ^ and @, and then through GetGSDate_Replace and ReplaceDateSign, which resolve
 * those signs against kjq; ReplaceSQLProcedure chains these steps and then fills the remaining /
 * placeholders. GetANPart splits a cell address into letters and row digits, and StringPlus and
 * both ShowDataInOWC overloads build on it.
 */
using System;
using System.Data;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using System.Collections;
using Microsoft.Office.Interop.Owc11;
using System.Runtime.InteropServices;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using System.Management;
using DevExpress.XtraGrid.Views.BandedGrid;

namespace VELRETRO
{
	public partial class Global
	{
		/// <summary>
		/// Inserts whole columns at the columns r covers and moves existing ones right. The shift
		/// direction is boxed into an object because the COM Insert call takes it by reference.
		/// </summary>
		public static void InsertCols(Range r)
		{
			object shift =   XlInsertShiftDirection.xlShiftToRight;
			r.EntireColumn.Insert(ref shift);
		}

		public static void SetRangeText(Worksheet sheet,string cell,object value)
		{
			Range r = sheet.get_Range(cell,cell);
			r.set_Value(XlRangeValueType.xlRangeValueDefault, value);
		}


		#region "日期处理相关函数"

		/// <summary>
		/// Shifts a yyyyMM or yyyyMMdd string by years, then months, then days, and returns it in
		/// the input's format. The order matters at month ends: "20240131" with month 1 and day 1
		/// becomes 20240229, then "20240301". Any other length returns an empty string.
		/// </summary>
		public static string DateCacu(string date_org,int year,int month,int day)
		{
			int j = date_org.Length;
			// A month is anchored on its first day so it can be parsed; j keeps the original
			// length, which later chooses the output format.
			if(j == 6)
				date_org = date_org + "01";
			else if(j == 8)
				;
			else
			{
				return "";
			}
			// Digits that don't form a calendar date, such as month 13, make the DateTime
			// constructor throw.
			DateTime d = new DateTime(O2I(date_org.Substring(0,4)),O2I(date_org.Substring(4,2)),O2I(date_org.Substring(6,2)));
			d = d.AddYears(year);
			d = d.AddMonths(month);
			d = d.AddDays(day);
			// Month input drops the day on output, but a day offset still counts: "202401" with
			// day 31 becomes 20240201 and returns "202402".
			if(j == 6)
				return d.ToString("yyyyMM");
			return d.ToString("yyyyMMdd");
		}



		#endregion

		#region  "处理绩效考核部门及人员相关表"
		/// <summary>
		/// Rebuilds the tables named tb+zt+kjq+suffix from _zrzxall and _rydy, one ExecuteSQL
		/// statement after another, so each step sees what the previous one wrote. Flagged rows and
		/// their ancestors replace their rows in _khdy, and codes are mapped in _khdybmdz. People
		/// are carried into _khrydy through that mapping. Whatever stays unmapped is listed in a
		/// modal FormMsgBox.
		/// </summary>
		public static void RefreshXT_KH(string kjq,string zt)
		{
			string strZRZXAll    = "tb"+zt+kjq+"_zrzxall";
			string strKHZRZX     = "tb"+zt+kjq+"_khdy";
			string strRYDY       = "tb"+zt+kjq+"_rydy";
			string tb_KHRYDY     = "tb"+zt+kjq+"_khrydy";
			string tb_KHRYBMDZ   = "tb"+zt+kjq+"_khrybmdz";
			string tb_KHDYBMDZ   = "tb"+zt+kjq+"_khdybmdz";

			// Seeds the temp table with rows flagged khdy='1' whose xnks is not '1', each tagged
			// MJ '1'.
			string t_zrzx      = GetTempTableName() +"_zrzx";
			string sql = 
				" SELECT [BM], [MC], [CBFL], [KJFL], [XZFL], [YXFL], "
				+"[LCKS], [FHBQ_SJ], [JJCBZX], [BZ], [XTZYFL], [ZXHSDY], '1' [MJ], [SJBM], [MZSX] "
				+"into "+t_zrzx +" FROM "+strZRZXAll+" where khdy='1' and xnks <> '1' ";
			ExecuteSQL(sql);
			int j = 0;
			// Each pass adds the parents (sjbm) of rows already present, tagged MJ '0', when they
			// are not in the table yet. Ten passes reach at most ten levels above the flagged
			// rows.
			for(j=0;j<10;j++)
			{
				sql = " insert into " + t_zrzx + " SELECT [BM], [MC], [CBFL], [KJFL], [XZFL], [YXFL], [LCKS], [FHBQ_SJ], [JJCBZX], [BZ], [XTZYFL], [ZXHSDY], '0' [MJ], [SJBM], [MZSX]   "
					+"FROM "+strZRZXAll+" where bm in ( select sjbm from "+t_zrzx+") and bm not in ( select bm from "+t_zrzx+") ";
				ExecuteSQL(sql);
			}


			
			// Replaces instead of appending: rows of _khdy with the same bm are deleted, then all
			// temp rows are copied with select *. That needs _khdy to have the temp table's
			// columns in the same order.
			sql = " DELETE from "+strKHZRZX+" where bm in (select bm from "+t_zrzx+")";
			ExecuteSQL(sql);
			sql = " insert into "+strKHZRZX +" select * from "+t_zrzx;
			ExecuteSQL(sql);

			// Clears the mapping for every code in _zrzxall, then maps each collected code to
			// itself.
			sql = " delete from " + tb_KHDYBMDZ + " where zrzx_his in ( select bm from " + strZRZXAll + ") ";
			ExecuteSQL(sql);
			
			sql = " insert " + tb_KHDYBMDZ + " select bm,bm from " + t_zrzx ;
			ExecuteSQL(sql);


			// Gathers mj='1' rows of _zrzxall that are not mj='1' units of _khdy, then drops those
			// already mapped.
			string t_zrzxks = GetTempTableName() +"_ksdz";
			sql = " select bm,sjbm into "+t_zrzxks+" from "+strZRZXAll+" where bm not in (select bm from "+strKHZRZX+" where mj ='1' ) and mj='1' ";
	ExecuteSQL(sql);
			sql = " delete from "+t_zrzxks+" where bm in ( select zrzx_his from "+tb_KHDYBMDZ+" )";
			ExecuteSQL(sql);
			// Each pass maps rows whose current sjbm is an mj='1' unit of _khdy and removes them,
			// then moves every remaining row one level up by replacing its sjbm with that parent's
			// sjbm. For A under B under C, where only C is a unit, A is mapped to C on the second
			// pass.
			for(j=0;j<10;j++)
			{
				
				sql = " insert into "+tb_KHDYBMDZ+" select bm,sjbm from "+t_zrzxks+" where sjbm in ( select bm from "+strKHZRZX+" where mj='1') "; 
				ExecuteSQL(sql);
				sql = " delete from "+t_zrzxks+" where bm in ( select zrzx_his from "+tb_KHDYBMDZ+" )";
				ExecuteSQL(sql);
				sql = " update "+t_zrzxks+" set sjbm=b.sjbm from "+t_zrzxks+" a, "+strZRZXAll+" b where a.sjbm=b.bm ";
				ExecuteSQL(sql);
			}
			// A last check after the tenth climb, so a unit up to eleven levels above a row is
			// still found.
			sql = " insert into "+tb_KHDYBMDZ+" select bm,sjbm from "+t_zrzxks+" where sjbm in ( select bm from "+strKHZRZX+" where mj='1') "; 
			ExecuteSQL(sql);
			sql = " delete from "+t_zrzxks+" where bm in ( select zrzx_his from "+tb_KHDYBMDZ+" )";
			ExecuteSQL(sql);

			// Rows left here found no qualifying ancestor. They are shown as code and name, each
			// followed by ";" and a line break.
			sql = " select a.bm+'  '+b.mc from "+t_zrzxks+" a left outer join "+strZRZXAll+" b on a.bm=b.bm order by a.bm";
			ArrayList ar = new ArrayList();
		
		
			FillArrayList1(ar,sql);
			if(ar.Count >=1)
			{

				string str1="";
				
				for(j=0;j<ar.Count;j++)
					str1 += o2s(ar[j])+";\r\n";
				FormMsgBox fm = new FormMsgBox("下列责任中心没有上级科室是考核单元,导致不能在绩效考核系统中建立对照关系!",str1);
				fm.ShowDialog();
			}

			// Copies staff rows whose jssx is not '2' and renames ZRZX_code to zrzx.
			string t_ry = GetTempTableName() +"_ry";
			sql = "select  [GH], [XM], [ZRZX_code] zrzx , [CBFL], [XZFL], [KJFL], [RSFL], [ZYFL], [JSZJFL], [BZ]  into "
				+t_ry +" from "+strRYDY + " where jssx <> '2' ";
			ExecuteSQL(sql) ;

			// Where zrzx matches zrzx_his, the person moves to zrzx_cbhs; people whose code has no
			// mapping keep their code.
			sql = " update "+t_ry +" set zrzx=zrzx_cbhs from "+t_ry+" a, "+tb_KHDYBMDZ+" b where a.zrzx=b.zrzx_his ";
			ExecuteSQL(sql);
			// Drops people already in _khrydy with the same pair, compared as gh + space + zrzx.
			sql = " delete from "+t_ry+" where gh+' '+zrzx  in ( select gh+' '+zrzx from "+tb_KHRYDY+")";
			ExecuteSQL(sql);
			// The copy goes through a table keyed on (GH, ZRZX), so a second row with the same
			// pair can't be stored.
			string t_ry2 = GetTempTableName() +"_ry2";
			sql = " create table "+t_ry2 + "(";
			sql = sql + "[GH] [varchar] (20) ,";
			sql = sql + "[XM] [varchar] (50)   ,";
			sql = sql + "[ZRZX] [varchar] (50) ,";
			sql = sql + "[CBFL] [varchar] (50) ,";
			sql = sql + "[XZFL] [varchar] (50) ,";
			sql = sql + "[KJFL] [varchar] (50) ,";
			sql = sql + "[RSFL] [varchar] (50) ,";
			sql = sql + "[ZYFL] [varchar] (50) ,";
			sql = sql + "[JSZJFL] [varchar] (50) ,";
			sql = sql + "[BZ] [varchar] (200) ,PRIMARY KEY ([GH],[ZRZX]) )";

			ExecuteSQL(sql);
			sql = " select * from "+t_ry;
			System.Data.OleDb.OleDbConnection oleDbConnection1=null;
			System.Data.OleDb.OleDbDataReader oleDbDataReader1=null;
			GetReaders(sql,ref oleDbConnection1,ref oleDbDataReader1);

			// Each row becomes its own INSERT with every field quoted as text and embedded quotes
			// doubled. The ten columns line up by position with the ten selected above.
			while(oleDbDataReader1.Read())
			{
				sql =  " insert into "+t_ry2 + " values(";
				for(j=0;j<oleDbDataReader1.FieldCount;j++)
				{
					sql = sql + "'"+("" + GetRecorderString(oleDbDataReader1,j)).Replace("'","''")+"',";
				}
				// Removes the comma the loop leaves after the last value.
				sql = sql.Substring(0,sql.Length-1)+")";
				ExecuteSQL(sql);

			}
			oleDbDataReader1.Close();
			oleDbConnection1.Close();
		
			// People whose code is now an mj='1' unit go into _khrydy and are removed from the
			// copy, so what remains is the failure list shown below.
			sql = " insert into "+tb_KHRYDY+" select * from "+t_ry2
				+ " where zrzx in ( select bm from "+strKHZRZX+" where mj='1' )";
			ExecuteSQL(sql);
			sql = " delete from "+t_ry2+"  where zrzx in ( select bm from "+strKHZRZX+" where mj='1' )";
			ExecuteSQL(sql);


			// Maps every person in _rydy who has no entry yet to their own gh, including people
			// excluded by the jssx filter.
			sql = " insert into "+tb_KHRYBMDZ+" select gh,gh  from "+strRYDY+" where gh not in ( select ryjs_his from " + tb_KHRYBMDZ+")";
			ExecuteSQL(sql);

			sql = " select gh+'  '+xm+'  '+zrzx from " + t_ry2 + " order by gh";
			ar.Clear();
			FillArrayList1(ar,sql);
			if(ar.Count >=1)
			{

				string str1="";
				
				for(j=0;j<ar.Count;j++)
					str1 += o2s(ar[j])+";\r\n";
				FormMsgBox fm = new FormMsgBox("下列人员没有上级科室是考核单元,导致不能在绩效考核系统中建立对照关系!",str1);
				fm.ShowDialog();
			}
		}
		#endregion
		

		#region "计划期格式函数"
		//对于考核指标,如院绩效系统,可能有多种频度,用不同的考核期来表示其时间
		//GetYSQ,可将考核期转换为数据库中存储的考核期,
		//GetYSQ_CN,可将考核期转换为中文描述形式的考核期,

		public static void FillComboBoxYSQ(RepositoryItemComboBox box,string strDate,string type)
		{
			// Refills box with labels for strDate's year: type "0" gives one year, "1" four
			// quarters, "2" twelve two-digit months such as 2024年01月. Any other type leaves the
			// box empty. strDate needs at least four characters.
			box.Items.Clear();
			if(type == "0")			box.Items.Add(strDate.Substring(0,4)+"年");
			else if(type =="1")
			{
				box.Items.Add(strDate.Substring(0,4)+"年1季度");
				box.Items.Add(strDate.Substring(0,4)+"年2季度");
				box.Items.Add(strDate.Substring(0,4)+"年3季度");
				box.Items.Add(strDate.Substring(0,4)+"年4季度");
			}
			else if(type == "2")
			{
				for(int i=1;i<=12;i++)
					box.Items.Add(strDate.Substring(0,4)+"年"+i.ToString("D2")+"月");
			}

		}
		/// <summary>
		/// Turns a FillComboBoxYSQ label back into a code and relies on the year marker being one
		/// character at index 4. 2024年03月 gives "202403" and 2024年3季度 gives "20243". Anything else
		/// keeps the first four characters.
		/// </summary>
		public static string GetYSQ(string sel)
		{
			string ret ="";

			if(sel.IndexOf("月") != -1)
				ret = sel.Substring(0,4)+sel.Substring(5,2);
			else if(sel.IndexOf("季度")!=-1)
				ret = sel.Substring(0,4)+sel.Substring(5,1);

			else
			//年度
			ret = sel.Substring(0,4);
			return ret;
		}
		/// <summary>
		/// Turns a code of six or more characters into year plus quarter digit: "202408" gives
		/// "20243". Shorter input, or a month outside 1 to 12, returns the year alone.
		/// </summary>
		public static string GetJD(string sel)
		{
			string ret ="";

			ret = sel.Substring(0,4);

			if(sel.Length >= 6)
			{
				int m = O2I(sel.Substring(4,2));

				if(m>=1 && m<=3)
					ret +="1";
				else if(m>=4 && m<=6)
					ret+="2";
				else if(m>=7 && m<=9)
					ret+="3";
				else if(m>=10 && m<=12)
					ret+="4";
			}
			return ret;
		}
		/// <summary>
		/// Appends the months a code covers, without clearing months first. "20242" adds 202404 to
		/// 202406, and a four-character year adds all twelve. Other lengths, or a quarter digit
		/// outside 1 to 4, add nothing.
		/// </summary>
		public static void GetJD(string sel,ArrayList months)
		{
			string year = sel.Substring(0,4);
			if(sel.Length == 5)
			{
				int m = O2I(sel.Substring(4,1));
				switch(m)
				{
					case 1:
						months.Add(year+"01");
						months.Add(year+"02");
						months.Add(year+"03");
						break;
					case 2:
						months.Add(year+"04");
						months.Add(year+"05");
						months.Add(year+"06");
						break;
					case 3:
						months.Add(year+"07");
						months.Add(year+"08");
						months.Add(year+"09");
						break;
					case 4:
						months.Add(year+"10");
						months.Add(year+"11");
						months.Add(year+"12");
						break;
				}
			}
			else if(sel.Length == 4)
			{
				months.Add(year+"01");
				months.Add(year+"02");
				months.Add(year+"03");
				months.Add(year+"04");
				months.Add(year+"05");
				months.Add(year+"06");
				months.Add(year+"07");
				months.Add(year+"08");
				months.Add(year+"09");
				months.Add(year+"10");
				months.Add(year+"11");
				months.Add(year+"12");
			}
		}

		/// <summary>
		/// Reverses GetYSQ by length: 4 gives a year label, 5 a quarter label such as "20243" to
		/// 2024年3季度, and anything else a month label built from characters 4 and 5.
		/// </summary>
		public static string GetYSQ_CN(string sel)
		{
			string ret ="";

			if(sel.Length == 4)
				ret = sel+"年";
			else if(sel.Length == 5)
				ret = sel.Substring(0,4)+"年"+sel.Substring(4,1)+"季度";
			else 
				ret = sel.Substring(0,4)+"年"+sel.Substring(4,2)+"月";
			return ret;
		}
		/// <summary>
		/// Labels a code at the granularity of type. For type "1", "202408" becomes "20243" and
		/// then 2024年3季度. sel needs six characters there, or GetJD returns only the year and
		/// Substring(4,1) throws.
		/// </summary>
		public static string GetYSQ_CN(string sel,string type)
		{
			string ret ="";
			if(type =="0")
				ret = sel.Substring(0,4)+"年";
			else if(type =="1")
			{
				ret = GetJD(sel);
				ret = ret.Substring(0,4)+"年"+ret.Substring(4,1)+"季度";
			}
			else
				ret = sel.Substring(0,4)+"年"+sel.Substring(4,2)+"月";
			return ret;
		}
		#endregion

		#region "BudgetSelString"
		//选在总算表页或其他页的区域时,其标题栏记录选择的信息. 
		//选中该区域时,会根据其标题栏所记录的信息刷新相应的数据
		//如果用GetANPart函数来分解,A1返回"A",N1返回"1"

		//当用于数据启动或通过数据对象来刷新时,会用应用si:KE1的形式来记录区域选择的信息,通常将首列用来写SI,而源数据区域的首列则写详细的标题名

		public static void GetANPart(ref string a,ref string n,string s)
		{
			// Scans back to the last non-digit to split an address into a and its trailing digits
			// n: "AB12" gives "AB" and "12". An empty s throws, because index falls back to 0 and
			// Substring(0,1) is out of range.
			int index = -1;
			for(int i = s.Length-1;i >=0;i--)
			{
				if(s[i] > '9' || s[i] < '0')
				{
					index = i;
					break;
				}
			}
			// An all-digit string keeps its first digit in a: "123" gives "1" and "23".
			if(index == -1) index = 0;
			a = s;
			n = "";
			if(index != -1)
			{
				a = s.Substring(0,index+1);
				n = s.Substring(index+1);
			}
		}
		public static string StringPlus(string s,int iadd)
		{
			return StringPlus(s,iadd,0);
		}
		/// <summary>
		/// Type 0 adds iadd to the trailing number; any other type shifts the last letter of a and
		/// keeps the number.
		/// </summary>
		public static string StringPlus(string s,int iadd,int type)
		{
			string sret = s;
			string a="";
			string n ="";

			Global.GetANPart(ref a,ref n,s);
			if(type == 0)
			{
				if(n!="")
				{
					// The zero padding keeps the old width or grows it: "A009" plus 1 is "A010",
					// and "A99" plus 1 is "A100". Without trailing digits the result is empty.
					int iempno = O2I(n)+iadd;
					string sempno = iempno.ToString();
					while(sempno.Length < n.Length)
						sempno = "0"+sempno;
					return a+sempno;
				}
				else
				{
					return "";
				}
			}
			else
			{
				if(a !="")
				{
					int iempno =  (UInt16)(a[a.Length-1]+iadd);
					string s1 = "";
					if(a.Length>1)
						s1 = a.Substring(0,a.Length-1);
					// A result outside A-Z and a-z becomes 'z': "B3" plus 1 is "C3", but "Z3" plus
					// 1 reaches code 91 and gives "z3".
					if((iempno >= 65 && iempno <= 90) || (iempno>=97 && iempno <= 122))
						return s1+(char)iempno+n;
					return s1+"z"+n;
				}
				else
					return "";
			}

		}

		#endregion
		#region "计划区域取值函数"
		#region "日期函数"
		/// <summary>
		/// Returns the digits right after the first occurrence of type: findnum("M@12]", "M@") is
		/// "12". It returns empty when type is absent or no digit follows.
		/// </summary>
		private static string findnum(string gs,string type)
		{
			string ret="";
			if(gs.IndexOf(type) == -1)return ret;
			gs = gs.Substring(gs.IndexOf(type)+type.Length);
			for(int i=0;i<gs.Length;i++)
			{
				if(gs[i] < '0' || gs[i]>'9')
				{
					break;
				}
				ret+=gs[i];
			}
			return ret;
		}

		/// <summary>
		/// Resolves one date token. @ or ^ moves g_strDate back or forward in the unit of its
		/// length. M@n and M^n move kjq's yyyyMM, and Y@n and Y^n move its year. Text in [ ] is
		/// resolved alone and then put back. A token none of these change is appended to kjq. date
		/// must be non-empty; the M forms need six characters in kjq and the Y forms four.
		/// </summary>
		private static string ReplaceDateSign(string date,string kjq,string g_strDate)
		{
			bool ifreplaced = false;
			// With g_strDate "20240315", "@3" becomes "20240312". A sign without digits makes
			// Convert.ToInt32 throw on the empty count.
			if(date[0] == '@')
			{
				string year = Global.findnum(date,"@");
				string ret = Global.DateCacu(g_strDate,year,false);
				date = date.Replace("@"+year,ret);
				ifreplaced=true;
			}
			if(date[0] == '^')
			{
				string year = Global.findnum(date,"^");
				string ret = Global.DateCacu(g_strDate,year,true);
				date = date.Replace("^"+year,ret);
				ifreplaced=true;
			}

			if(date.Length >=2)
			{
				string orgDate= date;
				string oldDate=null;
				// orgDate keeps the full token so the resolved inner part can be put back later.
				if(date.IndexOf("[")!=-1 && date.IndexOf("]") !=-1)
				{
					oldDate = date.Substring(date.IndexOf("[")+1);
					oldDate = oldDate.Substring(0,oldDate.IndexOf("]"));
					date = oldDate;
					ifreplaced = true;
				}

				// With kjq "202403", "M@2" gives "202401", "M^2" "202405" and "Y@1" "2023".
				if(date.Substring(0,2) == "M@")
				{
					string year = Global.findnum(date,"M@");
					string ret = Global.DateCacu(kjq.Substring(0,6),year,false);
					date = date.Replace("M@"+year,ret);
					ifreplaced = true;
				}
				if(date.Substring(0,2) == "M^")
				{
					string year = Global.findnum(date,"M^");
					string ret = Global.DateCacu(kjq.Substring(0,6),year,true);
					date = date.Replace("M^"+year,ret);
					ifreplaced = true;
				}
				if(date.Substring(0,2) == "Y@")
				{
					string year = Global.findnum(date,"Y@");
					string ret = Global.DateCacu(kjq.Substring(0,4),year,false);
					date = date.Replace("Y@"+year,ret);
					ifreplaced = true;
				}
				if(date.Substring(0,2) == "Y^")
				{
					string year = Global.findnum(date,"Y^");
					string ret = Global.DateCacu(kjq.Substring(0,4),year,true);
					date = date.Replace("Y^"+year,ret);
					ifreplaced = true;
				}
				// Every M left in the rebuilt token becomes kjq's two-digit month.
				if(oldDate != null )
				{
					date = orgDate.Replace("["+oldDate+"]",date);
					if(date.IndexOf("M") != -1)
						date = date.Replace("M",kjq.Substring(4,2));
					ifreplaced = true;
				}
			}
			// A leading M means kjq's yyyyMM followed by the rest: "M15" gives "20240315" for kjq
			// "202403".
			if(date[0] == 'M')
			{
				date = kjq.Substring(0,6)+date.Substring(1);
				ifreplaced = true;
			}
			// Every Y becomes kjq's year: "Y0101" gives "20240101".
			if(date[0] == 'Y')
			{
				date = date.Replace("Y",kjq.Substring(0,4));
				ifreplaced = true;
			}

			// An unchanged token is a suffix of kjq: "05" with kjq "202403" gives "20240305".
			if(ifreplaced == false)
			{
				date = kjq + date;
			}
			return date;

		}

		/// <summary>
		/// Steps one month at a time and compares numerically: "202311" to "202402" gives four
		/// codes, 202311 through 202402. from is always included, even when it comes after to.
		/// </summary>
		public static ArrayList GetDateArray(string from,string to)
		{
			ArrayList arDate = new ArrayList();

			string date = from;
			arDate.Add(date);
			while(true)
			{
				date = DateCacu(date,0,1,0);
				if(O2I(date) > O2I(to))
				{
					break;
				}
				arDate.Add(date);
			}
			return arDate;
		}
		/// <summary>
		/// Moves date forward when badd is true and back otherwise, in years, months or days for
		/// lengths 4, 6 or 8. "202401" back "2" gives "202311". Any other length returns empty.
		/// </summary>
		public static string DateCacu(string date,string add,bool badd)
		{
			string ret = "";
			if(date.Length == 4)
			{
				int iyear = System.Convert.ToInt32(date);
				if(badd)
					iyear += System.Convert.ToInt32(add);
				else
					iyear -= System.Convert.ToInt32(add);
				ret = iyear.ToString();

			}
			else if(date.Length == 6)
			{
				DateTime dt = s2t(date);
				if(badd)
					dt = dt.AddMonths(System.Convert.ToInt32(add));
				else
					dt = dt.AddMonths(-System.Convert.ToInt32(add));
				ret = dt.ToString("yyyyMM");
			}
			else if(date.Length == 8)
			{
				DateTime dt = s2t(date);

				if(badd)
					dt = dt.AddDays(System.Convert.ToInt32(add));
				else
					dt = dt.AddDays(System.Convert.ToInt32(-System.Convert.ToInt32(add)));
				ret = dt.ToString("yyyyMMdd");
			}
			return ret;
		}
		/// <summary>
		/// Splits the first /D section on ~ into from and to tokens and resolves both with
		/// ReplaceDateSign. Without ~ both ends are the same token, and without a section kjq is
		/// passed as the token. With kjq "202403", "M@2~M" gives "202401" and "202403".
		/// </summary>
		public static void GetGSDate(string gs , string kjq,
			ref string datefrom,ref string dateto,string g_strDate)
		{
			ArrayList ar = new ArrayList();

			Global.GetFormulaPart(gs,"/D",";/",ar);
			string strDate  ="";
			if(ar.Count <= 0)
				strDate = kjq;
			else
				strDate = o2s(ar[0]);
			string[] arDate = strDate.Split(new char[]{'~'});
			datefrom = arDate[0];
			if(arDate.GetLength(0) >1)
				dateto = arDate[1];
			else
				dateto = datefrom;
			datefrom = ReplaceDateSign(datefrom,kjq,g_strDate);
			dateto = ReplaceDateSign(dateto,kjq,g_strDate);
		}
		#endregion
		#region "设置计划公式的内容"
		/**************************************************************************************
		 * 由于SQL SERVER不支持-和+的计算
		 * 而ACCESS中的年月日计算又比较麻烦
		 * 在公式定义时区分年月日如下：
		 * 年:应写作Y+1或Y-1的形式,在计算时,将+换为^ ，-换为@
		 * 月:应写作M+1或M-1的形式,在计算时,将+换为^ ，-换为@
		 * 日:应写作+1或-1的形式,在计算时,将+换为^ ，-换为@
		 *
		 **************************************************************************************/
		public static string ReplaceDataFomula(string gs)
		{
			gs = gs.Replace("/D-","/D@");
			gs = gs.Replace("/D+","/D^");
			gs = gs.Replace("/DM-","/DM@");
			gs = gs.Replace("/DM+","/DM^");
			gs = gs.Replace("/DY-","/DY@");
			gs = gs.Replace("/DY+","/DY^");

			ArrayList ar = new ArrayList();
			Global.GetFormulaPart(gs,"/D",";/'",ar);
			for(int i=0;i<ar.Count;i++)
			{
				string sgs = o2s(ar[i]);
				if(sgs.Length > 0)
				{
					//不能处理的情况下，跳过此处理过程
					if(sgs.Length > 1 && sgs[0] == '\''){
						continue;
					}
					bool bleft=false;
					string sym="DYM";
					// Remove then Insert keeps the length, so j stays valid as the loop walks sgs.
					for(int j=0;j<sgs.Length;j++)//,'('changed to '['
					{
						if(sgs[j]=='(' && !bleft)
						{
							#region "bug的发现和处理"
							//DYM格式是期间函数的专有格式，如果公式中出现其他的（）和'无法正常替换

							if(j>0 && sym.IndexOf(sgs[j-1])==-1)
							{
								//如果前面不是格式字符，则跳过
								continue;
							}
							#endregion 
							sgs = sgs.Remove(j,1);
							sgs = sgs.Insert(j,"[");
							bleft=true;
						}
						else if(sgs[j]==')' && bleft)
						{
							sgs = sgs.Remove(j,1);
							sgs = sgs.Insert(j,"]");
							bleft=false;
						}

					}
					sgs = sgs.Replace("-","@");
					sgs = sgs.Replace("+","^");

					// Replaces every occurrence of the original section text in gs, not only the
					// one found.
					gs = gs.Replace(o2s(ar[i]),sgs);
				}
			}
			return gs;
		}

		/// <summary>
		/// Resolves only the first /D section, with or without a space after /D, and returns gs
		/// unchanged when there is none.
		/// </summary>
		public static string GetGSDate_Replace(string gs , string kjq,string g_strDate)
		{
			ArrayList ar = new ArrayList();
			Global.GetFormulaPart(gs,"/D","]_;/",ar);

			string orgdata ="";
			string strDate ="";
			if(ar.Count <= 0)
				return gs;
			else
				orgdata = o2s(ar[0]);

			ArrayList tempar = new ArrayList();
			Global.GetFormulaPart(orgdata,"/D","]_;/",tempar);

			// A section that holds another /D part not starting with T, F or D is resolved
			// recursively first.
			if(tempar.Count > 0 && o2s(tempar[0]).IndexOf("T") != 0 && o2s(tempar[0]).IndexOf("F") != 0 
				&& o2s(tempar[0]).IndexOf("D")!= 0)
			{
				strDate = GetGSDate_Replace(orgdata,kjq,g_strDate);
			}
			else
				strDate = orgdata;
			// Adds a missing closing bracket so ReplaceDateSign finds the pair.
			if(strDate[0] == '[' && strDate[strDate.Length-1] != ']')
				strDate = strDate +"]";

			string tempstrDate = ReplaceDateSign(strDate,kjq,g_strDate);
			gs = gs.Replace("/D"+orgdata,tempstrDate);
			gs = gs.Replace("/D "+orgdata,tempstrDate);

			return gs;
		}

		/**************************************************************************************
		 * 替换SQL中一些通用信息
		 * /?KC 	代码
		 * /?KN		名称
		 * /?G		所有下级
		 * /?K		所有下级包括自己
		 *
		 **************************************************************************************/

		public static string ReplaceSQLProcedure(string kjq,string zrzx,string tbzrzx,
			string tbtemp,string gs)
		{
			gs = ReplaceDataFomula(gs);
			gs = GetGSDate_Replace(gs,kjq,kjq);
			if(gs.IndexOf("/HIS")!=-1)
			{
				string s_HIS = GetHISConnstr();
				if(s_HIS.Length>2)
				{
					// Drops the last character of the connection text and collapses the doubled
					// dbo this can produce. Text of two characters or fewer leaves /HIS in place.
					gs = gs.Replace("/HIS",s_HIS.Substring(0,s_HIS.Length-1));
					gs = gs.Replace("dbo.DBO","dbo");
					gs = gs.Replace("dbo.dbo","dbo");
				}
			}
			gs = gs.Replace("/TEMP",tbtemp);
			gs = gs.Replace("/ZT",Global.m_strZT);
			
			
			gs = gs.Replace("/?KC",QuoteSqlText(GetCodeFromText(zrzx)));
			gs = gs.Replace("/?KN",QuoteSqlText(GetNameFromText(zrzx)));
			string sql;
			if(gs.IndexOf("/?G")!=-1)
			{
				
				sql = GetSubZRZX(GetCodeFromText(zrzx),tbzrzx);
				gs = gs.Replace("/?G",sql);
			}
			
			// Each call that uses /?K creates a new one-column temp table. If zrzx contains 全部, it
			// holds every bm of tbzrzx that is nobody's sjbm; otherwise it holds zrzx's code with
			// quotes doubled.
			if(gs.IndexOf("/?K")!=-1)
			{
				string tb_zrzx = GetTempTableName()+"_zrzx";
				sql = "create table "+tb_zrzx+" ( zrzx varchar(100))";
				ExecuteSQL(sql);
				if(zrzx.Trim().IndexOf("全部")!=-1)
				{
					sql = " insert into "+tb_zrzx+" select bm from "+tbzrzx +
						" where bm not in ( select sjbm from "+tbzrzx+")";
					ExecuteSQL(sql);
				}
				else
				{
					sql = " insert into "+tb_zrzx+" values('"+("" + GetCodeFromText(zrzx)).Replace("'","''")+"')";
					ExecuteSQL(sql);
				}
				
				gs = gs.Replace("/?K"," ( select zrzx from "+tb_zrzx+") ");
			}
			return gs;
		}
		/*
		 * 替换SQL中一些附加信息
		 * /?KC 	代码
		 * /?KN		名称
		 * /?G		所有下级
		 * /?K		所有下级包括自己
		 *
		 */

		public static string ReplaceSQLProcedure(string kjq,string zrzx,string tbzrzx
			,string tbtemp,string gs,string unit)
		{
			gs = ReplaceDataFomula(gs);
			gs = GetGSDate_Replace(gs,kjq,kjq);
			
			if(gs.IndexOf("/HIS")!=-1)
			{
				string s_HIS = GetHISConnstr();
				if(s_HIS.Length>2)
				{
					gs = gs.Replace("/HIS",s_HIS.Substring(0,s_HIS.Length-1));
					gs = gs.Replace("dbo.DBO","dbo");
					gs = gs.Replace("dbo.dbo","dbo");
				}
			}
			gs = gs.Replace("/TEMP",tbtemp);
			gs = gs.Replace("/ZT",Global.m_strZT);
			gs = gs.Replace("/?KC",QuoteSqlText(GetCodeFromText(unit)));
			
			ArrayList ar = new ArrayList();
			if(unit.IndexOf("|") != -1)
			{
				string[] temParams = unit.Split('|');
				unit = temParams[0];
				for(int i=1;i<temParams.GetLength(0);i++)
					ar.Add(temParams[i].Trim());
			}
			for(int i=0;i<ar.Count;i++)
			{
				string param = o2s(ar[i]);
				string argname = "?CX" + o2s(i+1);
				gs = gs.Replace(argname,QuoteSqlText(param));
			}

			gs = gs.Replace("/?KN",QuoteSqlText(GetNameFromText(zrzx)));
			string sql;
			if(gs.IndexOf("/?G")!=-1)
			{
				
				sql = GetSubZRZX(GetCodeFromText(zrzx),tbzrzx);
				gs = gs.Replace("/?G",sql);
			}
			if(gs.IndexOf("/?K")!=-1)
			{
				string tb_zrzx = GetTempTableName()+"_zrzx";
				sql = "create table "+tb_zrzx+" ( zrzx varchar(100))";
				ExecuteSQL(sql);
				if(zrzx.Trim().IndexOf("全部")!=-1)
				{
					sql = " insert into "+tb_zrzx+" select bm from "+tbzrzx +
						" where bm not in ( select sjbm from "+tbzrzx+")";
					ExecuteSQL(sql);
				}
				else
				{
					sql = " insert into "+tb_zrzx+" values('"+("" + GetCodeFromText(zrzx)).Replace("'","''")+"')";
					ExecuteSQL(sql);
				}
				
				gs = gs.Replace("/?K"," ( select zrzx from "+tb_zrzx+") ");
			}
			return gs;
		}
		#endregion
		#endregion



		#region ExcelManager相关函数
		/*
		 * 通用的将SQL的查询的结果放在ExcelManager的过程
		 * 注意只取了查询结果的列,若列数过多,则会出现问题
		 *
		 **/
		public static void ShowDataInOWC(string sql,Microsoft.Office.Interop.Owc11.Worksheet wk,ref string startcell)
		{
			string a="";
			string n="";
			GetANPart(ref a,ref n,startcell);


			string cell;
			int ir=0;
			
			System.Data.OleDb.OleDbConnection oleDbConnection1=null;
			System.Data.OleDb.OleDbDataReader oleDbDataReader1=null;
			GetReaders(sql,ref oleDbConnection1,ref oleDbDataReader1);
			try
			{
				while(oleDbDataReader1.Read())
				{
					for(int col=0;col<oleDbDataReader1.FieldCount;col++)
					{
				
						cell = CacuCellfromNum(a,col+1,O2I(n),ir);
						string type = oleDbDataReader1.GetFieldType(col).ToString();
						string sValue = GetRecorderString(oleDbDataReader1,col);
						// Values of exactly "0" are skipped, so those cells keep what they held.
						if(sValue=="0")
						{
							continue;
						}
						// The leading apostrophe makes the sheet keep string fields as text, so
						// "007" keeps its zeros.
						if(type=="System.String")
							sValue = "'" +sValue;
						wk.get_Range(cell,cell).set_Value(XlRangeValueType.xlRangeValueDefault, sValue);
					}
					ir ++;
				}
			}
			catch
			{
			}
			finally
			{
				if(oleDbDataReader1!=null)
					oleDbDataReader1.Close();
				oleDbConnection1.Close();
			}
			startcell = CacuCellfromNum(a,1,O2I(n),ir);
		}

		//自动合并单元格功能及对应的方法
		public static void ShowDataInOWC(string sql,Microsoft.Office.Interop.Owc11.Worksheet wk,ref string startcell,bool line,ArrayList saMergeCols)
		{
			string a="";
			string n="";
			GetANPart(ref a,ref n,startcell);

			ShowDataInOWC(sql,wk,ref startcell,line);

			string a2="";
			string n2="";
			GetANPart(ref a2,ref n2,startcell);

			int startRow = O2I(n);
			int endRow = O2I(n2);

			foreach(string item in saMergeCols)
			{
				Range range = wk.get_Range(item + n,item+n2);
				object[,] objVal = range.get_Value(XlRangeValueType.xlRangeValueDefault) as object[,];

				int iRows = range.Rows.Count;
				int iCols = range.Columns.Count;

				// Each range is one column wide, so column 1 of the 1-based value array is read
				// throughout.
				long next =1;
				for(long iRow=1;iRow<iRows;iRow++)
				{
					string nowValue = o2s(objVal[iRow, next]);
					string nextValue = o2s(objVal[iRow + 1, next]);
					if(nowValue == nextValue)
					{
						string startCode = CacuCellfromNum(item,next,0,iRow+startRow-1);
						string endCode = CacuCellfromNum(item,next,0,iRow+startRow);

						try
						{		
							Merge(wk.get_Range(startCode,endCode));
						}
						catch
						{
						}
						
					}
				}//end iRow
			}
		}
		#endregion
	}
}
