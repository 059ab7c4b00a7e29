/*
 * Manages per-session scratch database tables and expands range-style spreadsheet formulas into
 * one formula per target cell. GetTempTableName builds a table name from the host's IP bytes, a
 * random number and a counter, and records it in a registry table named from the operator.
 * DropTempTables later reads that registry on a worker thread and truncates and drops each
 * matching table. GetRandomTableName fills the str_rt_* fields with fixed, IP-derived names, and
 * it must run before DropRandomTable or ClearRandomTable use them. For formulas,
 * GetFormulasFromSingleFormula turns a left side "start|end" into target cells, and
 * GetFormulaFromRights and GetFormulaFromRight append the matching operand to each; GetNumCell and
 * GetNumCellEQ compute how many cells each right-side range covers so that count can be compared
 * with the target count.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.Management;
using DevExpress.XtraBars;
using System.Collections;
using System.Threading;
using DevExpress.Data.Filtering;


namespace VELRETRO
{
	public partial class Global
	{
		/// <summary>
		/// Incremented on every GetTempTableName call and appended to the name, adding a
		/// per-process sequence number to each generated table name.
		/// </summary>
		private static int m_iRadom;
		/// <summary>
		/// 本次登记临时表的表名（"tb"+操作员）
		/// </summary>
		private static string m_strTemptbName = "";

		/// <summary>
		/// 得到本次临时表的名称。
		/// </summary>
		/// <returns></returns>
		public static string GetTempTableName()
		{
			string strTbName = "";
			try
			{
				// 首先获取本机IP地址
				System.Net.IPHostEntry ie = Dns.GetHostEntry(Dns.GetHostName());
				System.Net.IPAddress[] iplist = ie.AddressList;
				foreach(System.Net.IPAddress ip in iplist)
				{
					System.Net.IPAddress para = ip;
					byte[] IP = para.GetAddressBytes();
					String Data = Convert.ToString(IP[0])+Convert.ToString(IP[1])+Convert.ToString(IP[2])+Convert.ToString(IP[3]);
					strTbName = Data;
				}
			}
			catch
			{
				// On any DNS failure the "000" is immediately replaced by a time-seeded random
				// integer.
				strTbName = "000";
				Random roccod = new Random((int)DateTime.Now.Ticks);
				strTbName = roccod.Next().ToString();
			}

			// Empty when the host reports no addresses.
			if(strTbName == "")
				strTbName = "000";

			//在后面加个随机数，防止分支机构及同步引起的重名。
			m_iRadom ++;
			Random rc = new Random();
			// Final name is "tb_TMP" + IP digits + a random int + the counter, e.g.
			// "tb_TMP19216815" + "1234567" + "3".
			strTbName = "tb_TMP" +strTbName+ rc.Next().ToString()+m_iRadom.ToString();
			
			//强制对象写入操作
			m_strTemptbName = "tb"+m_strOperator;
			// When GetTableCount returns zero or less, the registry is created first, with tname
			// as its primary key, so the same name cannot be recorded twice.
			int iCount = GetTableCount(m_strTemptbName);
			//这种情况发生在同步后的异机工作表存放表未创建
			if(iCount<=0)
			{
				//创建表存放表
				string sql=" create table "+m_strTemptbName+" ( tname varchar(100) primary key (tname))";
				ExecuteSQL(sql);
			}
			//记录到工作表存放表
			string sql1=" insert into "+m_strTemptbName+" values('"+strTbName+"')";
			// Every generated name is recorded so DropTempTables_ can find and remove its tables
			// later.
			ExecuteSQL(sql1);
			return strTbName;
		}

            
	
		/// <summary>
		/// Runs on the thread started by DropTempTables. For each registered name it finds every
		/// table whose name contains that name (LIKE '%name%'), so tables named from it plus a
		/// suffix are removed as well. Each match is truncated and then dropped, and the registry
		/// row is deleted after its tables.
		/// </summary>
		public static void DropTempTables_()
		{
			ArrayList alTempTables = new ArrayList();
		
			string strSql=" select  tname from "+m_strTemptbName;

			// The NOLOCK table hint is SQL Server syntax, so it is added only for that database
			// type.
			if(m_iDBType == SQLSVR)
			{
				strSql+=" with (nolock)";
			}
			FillArrayList1(alTempTables,strSql);
			foreach(string strTemp in alTempTables)
			{
				
				// SQL Server is searched through INFORMATION_SCHEMA.TABLES, Oracle through its tab
				// view. On Oracle both sides are lower-cased because unquoted Oracle names are
				// stored in upper case.
				strSql=" select table_Name from INFORMATION_SCHEMA.TABLES where table_Name like '%"+EscapeSqlValue(strTemp)+"%'";
				if(m_iDBType == ORACLE)
					strSql=" select tname from tab where lower(tname) like lower('%"+EscapeSqlValue(strTemp)+"%')";
				ArrayList alTableNames = new ArrayList();
				FillArrayList1(alTableNames,strSql);
				foreach(string strTableName in alTableNames)
				{
					strSql="TRUNCATE TABLE "+strTableName;
					ExecuteSQL(strSql);
					strSql=" drop table "+strTableName;
					ExecuteSQL(strSql);
				}
				strSql="delete from  "+m_strTemptbName+" where tname='"+EscapeSqlValue(strTemp)+"'";
				ExecuteSQL(strSql);
			}
		}

		/// <summary>
		/// 删除本次所有工作表。
		/// </summary>
		public static void DropTempTables()
		{
			//没有工作表，直接退出
			if(m_strTemptbName=="")
				return;
			//开辟线程，多线程进行处理，提高效率
			Thread thr= new Thread(new ThreadStart(DropTempTables_));
			// Start returns at once and the caller does not wait, so the tables may still exist
			// when DropTempTables returns.
			thr.Start();
		}

		/// <summary>
		/// 得到计算机名，根据IP地址，动态DNS解析。
		/// </summary>
		/// <param name="ip">客户机IP，我的电脑-》属性-》检查电脑</param>
		/// <returns></returns>
		public static string GetComputerName(string ip)
		{
			// Reverse DNS lookup of the given address; with no catch here, an unresolvable address
			// raises an exception to the caller.
			IPHostEntry host=Dns.GetHostByAddress(ip);
			return host.HostName;
		}

		/// <summary>
		/// Each field is set by GetRandomTableName to a padded name " tb&lt;ip
		/// digits&gt;_&lt;suffix&gt; " and stays null until then.
		/// </summary>
		public static string str_rt_K, str_rt_R, str_rt_fpK, str_rt_fpR, str_rt_K_FZ, str_rt_R_FZ, str_rt_fpK_FZ, str_rt_fpR_FZ,
			str_rt_fpK_gzl, str_rt_fpR_gzl, str_rt_sr_R, str_rt_sr_K, str_rt_zc_R, str_rt_zc_K, str_rt_zc_r_fxfz, str_rt_fpxs_K,
			str_rt_fpxs_R, str_rt_R100;

		/// <summary>
		/// 获取一个随机数工作表名，适用于返回静态表，如系统配置表。
		/// </summary>
		private static void GetRandomTableName()
		{

			string strTbName ="";
			try
			{
				// 首先获取本机IP地址
				string strHostName = Dns.GetHostName();
				IPHostEntry ie = Dns.GetHostByName(strHostName);
				IPAddress[] iplist = ie.AddressList;
				// Uses the same IP-digit scheme as GetTempTableName but with no random part, so
				// every call from the same host yields the same names.
				foreach(IPAddress ip in iplist)
				{
					System.Net.IPAddress para = ip;
					byte[] IP = para.GetAddressBytes();
					String Data = Convert.ToString(IP[0])+Convert.ToString(IP[1])+Convert.ToString(IP[2])+Convert.ToString(IP[3]);
					strTbName = Data;
				}
			}
			catch
			{
				strTbName = "000";
			}

			if(strTbName == "")
				strTbName = "000";
			//固定到这些工作表

			str_rt_K  =" tb" +strTbName     +"_K ";
			str_rt_R  =" tb" +strTbName     +"_R ";
			str_rt_fpK=" tb" +strTbName     +"_fpK ";
			str_rt_fpR=" tb" +strTbName     +"_fpR ";

			str_rt_K_FZ  =" tb" +strTbName     +"_FZ_K ";
			str_rt_R_FZ  =" tb" +strTbName     +"_FZ_R ";
			str_rt_fpK_FZ=" tb" +strTbName     +"_FZ_fpK ";
			str_rt_fpR_FZ=" tb" +strTbName     +"_FZ_fpR ";

			str_rt_fpK_gzl=" tb" +strTbName     +"_fpK_gzl ";
			str_rt_fpR_gzl=" tb" +strTbName     +"_fpR_gzl ";

			str_rt_sr_R=" tb" +strTbName     +"_sr_R ";
			str_rt_sr_K=" tb" +strTbName     +"_sr_K ";

			str_rt_zc_R=" tb" +strTbName     +"_zc_R ";
			str_rt_zc_K=" tb" +strTbName     +"_zc_K ";

			str_rt_zc_r_fxfz=" tb"+strTbName     +"_zc_R_fz ";

			str_rt_fpxs_K=" tb" +strTbName     +"_fpxs_K ";
			str_rt_fpxs_R=" tb" +strTbName     +"_fpxs_R ";

			str_rt_R100  =" tb" +strTbName     +"_R100 ";
		}

		/// <summary>
		/// 删除一个随机表。
		/// </summary>
		private static void DropRandomTable()
		{

			// GetRandomTableName must have run first; otherwise the field is null and the
			// statement sent is just " drop Table ".
			ExecuteSQL(" drop Table "+str_rt_K);
			ExecuteSQL(" drop Table "+str_rt_R);
			ExecuteSQL(" drop Table "+str_rt_fpK);
			ExecuteSQL(" drop Table "+str_rt_fpR);
            
			ExecuteSQL(" drop Table "+str_rt_K_FZ);
			ExecuteSQL(" drop Table "+str_rt_R_FZ);
            
			ExecuteSQL(" drop Table "+str_rt_zc_r_fxfz);

			ExecuteSQL(" drop Table "+str_rt_fpK_FZ);
			ExecuteSQL(" drop Table "+str_rt_fpR_FZ);

			ExecuteSQL(" drop Table "+str_rt_sr_K);
			ExecuteSQL(" drop Table "+str_rt_sr_R);
            
			ExecuteSQL(" drop Table "+str_rt_zc_K);
			ExecuteSQL(" drop Table "+str_rt_zc_R);
            
			ExecuteSQL(" drop Table "+str_rt_fpxs_K);
			ExecuteSQL(" drop Table "+str_rt_fpxs_R);
            
			ExecuteSQL(" drop Table "+str_rt_R100);
		}

		/// <summary>
		/// 清空一个随机表。
		/// </summary>
		private static void ClearRandomTable()
		{
			// Truncation empties these tables but keeps their definitions, unlike DropRandomTable,
			// which removes them.
			ExecuteSQL(" truncate table "+str_rt_K);
			ExecuteSQL(" truncate table  "+str_rt_R);
			ExecuteSQL(" truncate table  "+str_rt_fpK);
			ExecuteSQL(" truncate table "+str_rt_fpR);
            
			ExecuteSQL(" truncate table  "+str_rt_K_FZ);
			ExecuteSQL(" truncate table "+str_rt_R_FZ);
            
			ExecuteSQL(" truncate table  "+str_rt_fpK_FZ);
			ExecuteSQL(" truncate table  "+str_rt_fpR_FZ);

			ExecuteSQL(" truncate table  "+str_rt_R100);
		}


		/// <summary>
		/// 如果o对象为Null,返回"",否则转换为字符串后返回。
		/// </summary>
		/// <param name="o"></param>
		/// <returns></returns>
		public static string o2s(Object o)
		{
			if(o==null) return "";
			else return o.ToString();
		}

		/// <summary>
		/// 转义SQL字符串常量中的单引号。
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		private static string EscapeSqlValue(string s)
		{
			// Single quotes are doubled, so it's becomes it''s inside a quoted SQL literal. A null
			// input is returned as null, which string concatenation then inserts as empty text.
			if(s==null) return null;
			return s.Replace("'","''");
		}

		/// <summary>
		/// 专门处理浮动数的小数位问题，加这个是为了在GRID中进行四舍五入设置。
		/// </summary>
		/// <param name="d"></param>
		/// <param name="dot"></param>
		/// <returns></returns>
		public static double d2d(double d,int dot)
		{
			// Rounds by formatting with "F"+dot and parsing the text back; d2d(3.14159,2) formats
			// "3.14" and returns 3.14. Both steps use the current culture, so the decimal
			// separator matches.
			return Convert.ToDouble(d.ToString("F"+dot.ToString()));
		}

		#region 扩展引擎部分
		/// <summary>
		/// 检验单元格是否合法。
		/// </summary>
		/// <param name="s"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		private static bool IsValidateCell(string s,bool b)
		{
			// The first char must be an upper-case A–Z letter and the last char a digit. Text
			// between the first char and the first digit is not checked; after the first digit
			// only digits are allowed, plus '|' when b is true. "AB12" passes, and "A1|20" passes
			// only with b. An empty string throws at index 0.
			string strValue = s;
			if (strValue[0] < 'A'||strValue[0]>'Z')
			{
				return false;
			}
			if (strValue[strValue.Length - 1] < '0'||strValue[strValue.Length - 1]>'9')
			{
				return false;
			}

			bool bRow=false;
			int i=0;
			for (i=0; i<strValue.Length; i++) 
				if (strValue[i]>='0'&&strValue[i]<='9')
				{
					bRow=true;
					break;			
				}

			if (!bRow)
			{
				return false;
			}
			// i keeps the position of the first digit found by the previous loop, so checking
			// resumes there.
			for (i=i; i<strValue.Length; i++) 
			{
				if (strValue[i]<'0'||strValue[i]>'9')
				{
					if (!(b&&strValue[i]=='|'))
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// 将字母转换为整数，列号。
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public static int  a2i(string s)
		{
			// Reads the letters as base 26 with A=1, least significant letter last. "AB" is
			// reversed to "BA" and gives 2*1 + 1*26 = 28, and "Z" gives 26. An empty input leaves
			// s null, so s.Length throws.
			string StrValue = s.ToUpper();
			s=null;
			for(int I=StrValue.Length-1;I>=0;I--)
				s=s+StrValue[I];

			int Result=0;
			int J=1;
			for(int I=0;I<s.Length;I++)
			{
				Result +=  ((s[I] - 'A' + 1)) * J;
				J = J * 26;
			}		
			return Result;
		}

		/// <summary>
		/// 实现delphi中的ColPlus函数。
		/// </summary>
		/// <param name="s"></param>
		/// <param name="Col"></param>
		/// <returns></returns>
		private static string ColPlus(string s,int Col)
		{
			// Adds Col to the column number of s and converts the total back to at most two
			// letters. ColPlus("Z",1): 27 gives first letter (26/26)+64 = 'A' and remainder 1, so
			// 'A', which makes "AA". A remainder of 0 means 'Z', so 52 gives "AZ". Only totals up
			// to 702 ("ZZ") map to letters.
			Col=a2i(s)+Col;
			string S = null;
			char ch='0';
			if (Col>26)
			{
				ch = (char)((Col-1)/26+64);
				S = ch.ToString();
				Col = Col%26;
			}
			if (Col == 0) Col = 26;
			ch=(char)(Col+64);
			S=S+ch.ToString();
			return S;
		}

		/// <summary>
		/// 属性引擎，如：C\C1|D20\V\GK|K  C\D20\V\GK|K\C\
		/// 必须成对
		/// 限制： 1. 必须成对，即出现\C，必须后面有\G
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		private static bool CheckLV(string s)
		{
			//对于引擎属性的特殊处理：C\C1|D20\V\GK|K       C\D20\V\GK|K\C\
			string s1="KRZS";
			// Each "\V" must be preceded by a "\L", and before that "\L" there must be a backslash
			// followed by K, R, Z or S. For "\K\Lx\V", L=5 and T=2; scanning back finds "\K" at 0,
			// the text after "\V" is empty, and the method returns true. When text remains after
			// "\V", the check repeats on it.
			while(true)
			{
				int L= s.IndexOf("\\V");
				if (L==-1)
				{
					return true;
				}

				int T = s.IndexOf("\\L");
				if (T==-1 ||(T>L))
				{
					return false;
				}

				int Vn=0;
				Vn = T-1;
				while(Vn>=0)
				{
					if (s[Vn]=='\\')
					{
						if (s1.IndexOf(s[Vn+1])!=-1)
						{
							s = s.Substring(L+2);
							if (s.Length>0)
							{
								break;
							}
							else
							{
								return true;
							}
						}
					}
					Vn--;
				}

				if (Vn<0)
				{
					return false;
				}
			}			
		}

		/// <summary>
		/// 常量引擎，如：C\C1|D20\V\GK|K  C\D20\V\GK|K\C\
		/// 必须成对
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		private static bool CheckGC(string s)
		{
			//对于引擎属性的特殊处理：C\C1|D20\V\GK|K       C\D20\V\GK|K\C\

			string s1="KRZS";
			// Only the first "\C" and the first "\G" are compared: "\G" must come before "\C".
			// Text without "\C" passes.
			int L= s.IndexOf("\\C");
			if (L==-1)
			{
				return true;
			}

			int T = s.IndexOf("\\G");
			if (T==-1 ||(T>L))
			{
				return false;
			}

			return true;

		}
		/// <summary>
		/// Splits at the first '=' and reads the left side as "start|end". "A3|5=..." yields
		/// targets "A3=", "A4=", "A5=", and "B|D7=..." yields "B7=", "C7=", "D7=". The right side
		/// is then expanded into each target, and the targets are appended to alFormulas. A formula
		/// without '=' or '|', or with non-numeric row bounds, throws.
		/// </summary>
		private static void GetFormulasFromSingleFormula(ArrayList alFormulas,string vsFormula)
		{
			//限制：

			//公式性质
			//支出项目+支出项目  p行
			//p行项汇总          p行
			//p行汇总            p项

			//2003
			//支出行汇总--是指支出行 p行
			//支出行汇总--是指资金项和 p行

			//2002
			//收入行
			//支出行
			//资金项
			//1 与横向交叉
			//2 与行交叉 包含汇总公式与资金项行交叉
			//3 与支出项目行交叉加支出行数值汇总公式


			ArrayList Rights = new ArrayList();
			int i=vsFormula.IndexOf("=");
			string vsLeft =vsFormula.Substring(0,i);
			string vsRight = vsFormula.Substring(i+1);

			string vsRow =vsLeft.Substring(0,vsLeft.IndexOf("|"));
			string vsCol = vsLeft.Substring(vsLeft.IndexOf("|")+1);

			i=0;
			while(i<vsRow.Length&&(vsRow[i]<'0'||vsRow[i]>'9'))
				i++;

			if (i<vsRow.Length)
			{
				string S = vsRow.Substring(0,i);
				string S1 = vsRow.Substring(i);
				// T is the number of target rows; when the end is below the start, T is zero or
				// less and no targets are created.
				int T =  Convert.ToInt32(vsCol)-Convert.ToInt32(S1)+1;

				for(int Tt=0;Tt<T;Tt++)
				{
					int Nn = Convert.ToInt32(S1)+Tt;
					Rights.Add(S+Nn+"=");
				}

				//多个公式指定此区域

				GetFormulaFromRights(Rights,vsRight);

			}
			else
			{
				string Ch=vsRow;
				i=0;
				while(i<vsCol.Length&&(vsCol[i]<'0'||vsCol[i]>'9'))
					i++;
				string S=vsCol.Substring(0,i);
	
				// Column form: a2i("D") - a2i("B") + 1 = 3 columns, named through
				// ColPlus("B",0..2).
				int T =  a2i(S) - a2i(Ch) + 1;
				for(int Tt=0;Tt<T;Tt++)
				{
					string Si = ColPlus(Ch,Tt);
					Rights.Add(Si+vsCol.Substring(i)+"=");
				}
				GetFormulaFromRights(Rights,vsRight);
			}
			for(int Tt=0;Tt<Rights.Count;Tt++)
				alFormulas.Add(Rights[Tt]);
		}

		/// <summary>
		/// 返回公式邻接表。
		/// </summary>
		/// <param name="alFs"></param>
		/// <param name="s"></param>
		/// <returns></returns>
		private static bool GetFormulaFromRights(ArrayList alFs,string s)
		{
			//公式右边分解
			string ch="+-/*=()";

			//分割公式1 递归下降，分割后公式数目变化1、3、5...
			int Start=0;
			int Pn = 0;
			// Cuts the expression at each operator. An operand containing '|' is a range expanded
			// across the entries by GetFormulaFromRight, and any other operand is copied to every
			// entry; the operator is then appended to all entries. With entries "A3=","A4=" and
			// "B3|4+10", the results are "A3=B3+10" and "A4=B4+10". It always returns true.
			for(int I=0;I<s.Length;I++)
			{
				if (ch.IndexOf(s[I])!=-1)
				{
					Pn=I;
					string Si = s.Substring(Start,Pn-Start);
					if (Si.IndexOf("|")==-1)
					{
						for(int J=0;J<alFs.Count;J++)
							((ArrayList)alFs)[J] = ((ArrayList)alFs)[J]+Si;
					}
					else
					{
						GetFormulaFromRight(alFs,Si);
					}
					Start = Pn+1;
					for(int J=0;J<alFs.Count;J++)
						((ArrayList)alFs)[J] = ((ArrayList)alFs)[J]+s[I].ToString();
				}
			}
			string Si1 = s.Substring(Start);
			if (Si1.IndexOf("|")==-1)
			{
				for(int J=0;J<alFs.Count;J++)
					((ArrayList)alFs)[J] = ((ArrayList)alFs)[J]+Si1;
			}
			else
			{
				GetFormulaFromRight(alFs,Si1);
			}
			return true;
		}

		/// <summary>
		/// 取得公式右边部分,相比delphi，增加了行汇总、项汇总功能开发。
		/// </summary>
		/// <param name="alFs"></param>
		/// <param name="s"></param>
		/// <returns></returns>
		private static int GetFormulaFromRight(ArrayList alFs,string s)
		{
			// Appends the k-th cell or value of a range operand to alFs[k]. It returns -1 for
			// plain text or a date suffix, the count T for a plain range, and 0 for engine forms
			// and malformed input. alFs is indexed by position, so it must hold at least T
			// entries; any extra entries get nothing for this operand.
			int Result=0;
			int J=0;
			int Start=0;
			//单个公式数目个单个公式的最大引擎数目。
			string ch="+-/*=()";
			string CH1="YMDKRZSVBICG";
			// Plain range without engines: "B3|4" appends "B3" to entry 0 and "B4" to entry 1, and
			// "B7|D7" appends "B7", "C7", "D7" through ColPlus.
			if (s.IndexOf("\\")==-1)
			{
				if (s.IndexOf("|")==-1)
				{
					for(int i=0;i<alFs.Count;i++)
						((ArrayList)alFs)[i] = ((ArrayList)alFs)[i]+s;
					Result=-1;
					return Result;
				}
				else
				{
					string s1 = s;
					string S = s1.Substring(0,s1.IndexOf("|"));
					string S1 = s1.Substring(s1.IndexOf("|")+1);
					int Tt=0;
					while(Tt<S.Length&&(S[Tt]<'0'||S[Tt]>'9'))
						Tt++;

					if (Tt<S.Length)
					{
						string Ch = S.Substring(0,Tt);
						string Ch1 = S.Substring(Tt);
						int T =  Convert.ToInt32(S1)-Convert.ToInt32(Ch1)+1;
						for(int Vp=0;Vp<T;Vp++)
						{
							int Nn = Convert.ToInt32(Ch1)+Vp;
							((ArrayList)alFs)[Vp] =((ArrayList)alFs)[Vp] + Ch+Nn;
						}
						Result = T;
					}
					else //字符串开始
					{
						//取值为字母
						string Ch =S;
						Tt=0;
						while(Tt<S1.Length&&(S1[Tt]<'0'||S1[Tt]>'9'))
							Tt++;

						string Ch1 = S1.Substring(0,Tt);

						int T =  a2i(Ch1) - a2i(Ch)+1;
						for(int Vp=0;Vp<T;Vp++)
						{
							string V = ColPlus(Ch,Vp);
							((ArrayList)alFs)[Vp]=((ArrayList)alFs)[Vp]+V+S1.Substring(Tt);
						}
						Result = T;
					}
				}
				return Result;
			}
			else if (s.Substring(s.Length-2)=="\\Y"
				||s.Substring(s.Length-2)=="\\M"
				||s.Substring(s.Length-2)=="\\D")
			{
				// Operands ending in \Y, \M or \D are copied whole to every entry.
				for(int i=0;i<alFs.Count;i++)
					((ArrayList)alFs)[i] = ((ArrayList)alFs)[i]+s;
				Result=-1;
				return Result;
			}
			else
			{
				// '~' is also treated as a delimiter when scanning back for an engine prefix.
				ch = "+-/*=()~";

				// Engine text without '|' appends nothing and returns 0.
				if (s.IndexOf("|")==-1)
					Result = 0;
				else
				{
					string s1 = null;
					while(true)
					{
						if (s.IndexOf("|")==-1)
						{
							for(int i=0;i<alFs.Count;i++)
								((ArrayList)alFs)[i] = ((ArrayList)alFs)[i]+s;
							Result = J;
							break;
						}
						else
						{
							Start = J;
							s1 = s.Substring(0,s.IndexOf("|"));
							int Pn =-1;
							// Scans back from the '|' to the nearest backslash without crossing an
							// operator. That backslash and the next letter name the engine, which
							// must be one of the letters in CH1.
							for(int i=s1.Length-1;i>=0;i--) 
							{
								if (ch.IndexOf(s1[i])==-1)
								{
									if (s1[i]=='\\') 
									{
										Pn = i;
										break;
									}
								}
								else
									break;
							}
							if (Pn==-1) 
							{
								Result=0;
								break;
							}
							else
							{
								if (CH1.IndexOf(s1[Pn+1])==-1) 
								{
									Result=0;
									break;
								}
								else
								{
									char ch1=s1[Pn+1];
									// Everything up to and including the engine letter is copied
									// unchanged to every entry; only the range bounds are then
									// replaced.
									for(int i=0;i<alFs.Count;i++)
										((ArrayList)alFs)[i] = ((ArrayList)alFs)[i]+s1.Substring(0,Pn+2);
									
									string sV = null;
									string ch2=null;

									#region V引擎
									// The V form must read "\<K|R|Z|S>...\L<attr>\V<start>|<end>".
									// The text between \L and \V goes into sV, and the object
									// letter goes into ch2 for the query.
									if (ch1=='V')
									{
										#region V引擎过程
										int Pn1 = -1;
										for(int i=Pn-1;i>=0;i--) 
										{
											if (ch.IndexOf(s1[i])==-1)
											{
												if (s1[i]=='\\') 
												{
													Pn1 = i;
													break;
												}
											}
											else
												break;
										}
										if (Pn1==-1) 
										{
											Result=0;          
											break;
										}
										else
										{
											if (!(s1[Pn1+1]=='L')) 
											{
												Result=0;      
												break;
											}
											else
											{
												sV=s1.Substring(Pn1+2,Pn-Pn1-2);

												int Pn2 = -1;
												for(int i=Pn1-1;i>=0;i--) 
												{
													if (ch.IndexOf(s1[i])==-1)
													{
														if (s1[i]=='\\') 
														{
															Pn2 = i;
															break;
														}
													}
													else
														break;
												}
												if (Pn2==-1) 
												{
													Result=0;          
													break;
												}
												else
												{
													string s2="KRZS";
													if (s2.IndexOf(s1[Pn2+1])==-1) 
													{
														Result=0;
														break;
													}
	                                            
													ch2 = s1[Pn2+1].ToString();
	                                            
												}
											}
										}

										#endregion
									}

									#endregion

									#region 常量引擎
									// The range after "\C" is expanded like a plain range and the
									// loop then ends. In the row form the text after '|' is parsed
									// whole as an integer, so the range must close the operand.
									if (ch1=='C')
									{
										#region 常量引擎过程
										string tt=s.Substring(Pn+2);
										string Sl =tt.Substring(0,tt.IndexOf("|"));
										string Sr =tt.Substring(tt.IndexOf("|")+1);
										int Pn2 =0;
										Pn2 = Sl.Length-1;
										while((Pn2>=0)&&(Sl[Pn2]>='0'&&Sl[Pn2]<='9'))
											Pn2--;
										if ((Sl[Sl.Length-1]>='0')&&(Sl[Sl.Length-1]<='9'))
										{
											Pn2++;
											string s1C=Sl.Substring(0,Pn2);
											string s2C=Sl.Substring(Pn2);
											int T =  Convert.ToInt32(Sr)-Convert.ToInt32(s2C)+1;
											for(int Vp=0;Vp<T;Vp++)
											{
												int Nn =Convert.ToInt32(s2C)+Vp;
												((ArrayList)alFs)[Vp]=((ArrayList)alFs)[Vp] + s1C+Nn;
											}
											Result = T;
											break;
										}
										else
										{
											string Ch = Sl;
											Pn2 = 0;
											while((Pn2<Sr.Length)&&(Sr[Pn2]<'0'||Sr[Pn2]>'9'))
												Pn2++;
											string Ch1 = Sr.Substring(0,Pn2);

											int T =  a2i(Ch1) - a2i(Ch)+1;
											for(int Vp=0;Vp<T;Vp++)
											{
												string V = ColPlus(Ch,Vp);
												((ArrayList)alFs)[Vp]=((ArrayList)alFs)[Vp]+ V+Sr.Substring(Pn2);
											}
											Result = T;
											break;
										}
										#endregion
									}

									#endregion

									// ss is the range start; Con below is the range end, cut at
									// the next operator or backslash.
									string ss=s1.Substring(Pn+2);
									if (ss.Length<=0)
									{
										Result=0;
										break;
									}

									s1 = s.Substring(s.IndexOf("|")+1);
									int Pstart=s1.Length;
									for(int i=0;i<s1.Length;i++)
									{
										if (ch.IndexOf(s1[i])!=-1||(s1[i]=='\\'))
										{
											Pstart=i;
											break;
										}
									}
									if (Pstart==-1)
									{
										Result=0;          
										break;
									}
									string Con = s1.Substring(0,Pstart);
									if (Con.Length<=0)
									{
										Result=0;          
										break;
									}

									string SQL=null;
									switch(ch1)
									{
										// K, R, Z, S, B and V build range queries whose bounds are
										// compared as strings, ordered by code, and hand them to
										// FillArrayList together with alFs.
										case 'K':
											SQL = " select bm from "+str_t_zrzx+" where bm >='"+EscapeSqlValue(ss)+"' and bm <='"+EscapeSqlValue(Con)+"' order by bm ";
											FillArrayList(alFs,SQL);
											break;
										case 'R':
											SQL = " select distinct gh  from "+str_t_rydy+" where gh >='"+EscapeSqlValue(ss)+"' and gh <='"+EscapeSqlValue(Con)+"' order by gh";
											FillArrayList(alFs,SQL);
											break;
										case 'Z':
											SQL = " select dm from "+str_t_zc_xm+" where dm >='"+EscapeSqlValue(ss)+"' and dm <='"+EscapeSqlValue(Con)+"' order by dm ";
											FillArrayList(alFs,SQL);
											break;
										case 'S':
											SQL = " select dm from "+str_t_sr_xm+" where dm >='"+EscapeSqlValue(ss)+"' and dm <='"+EscapeSqlValue(Con)+"' order by dm";
											FillArrayList(alFs,SQL);
											break;
										case 'B':
											SQL = " select no from "+str_t_bggl+" where no >='"+EscapeSqlValue(ss)+"' and no <='"+EscapeSqlValue(Con)+"' order by no";
											FillArrayList(alFs,SQL);
											break;
										case 'V':
											if (ch2=="K")
												ch2 = "责任中心";
											else if (ch2=="R")
												ch2 ="员工角色";
											else if (ch2=="Z")
												ch2="支出项目";
											else if (ch2=="S")
												ch2="收入项目";
											// The object letter is replaced by the Chinese type
											// label stored in dxlx, and sV filters the sxlx
											// column.
											SQL = " select dm from "+str_t_sxdy+" where dm >='"+EscapeSqlValue(ss)+"' and dm <='"+EscapeSqlValue(Con)+"' and dxlx='"+ch2+"' and sxlx='"+EscapeSqlValue(sV)+"' order by dm";
											FillArrayList(alFs,SQL);
											break;
										case 'I':
										{
											for(int fg=0;fg<alFs.Count;fg++)
											{
												int WL=Convert.ToInt32(ss)+fg;
												((ArrayList)alFs)[fg]=((ArrayList)alFs)[fg]+WL.ToString();
											}
											break;
										}
										case 'Y':
										case 'M':
										case 'D':
										{
											for(int fg=0;fg<alFs.Count;fg++)
											{
												int WL=Convert.ToInt32(ss)+fg;
												((ArrayList)alFs)[fg]=((ArrayList)alFs)[fg]+WL.ToString();
											}
											break;
										}
										
									} //case 

									if (Start != 0 && Start != J) 
									{
										Result = 0;
										break;
									}
									else
										s = s1.Substring(Pstart);		

								}	//else
							}	//else
						}	//else
					}	//while
				}	//if
			}	//else
			return Result;
		}

		/// <summary>
		/// 公式右边部分是否含有行项数目。
		/// </summary>
		/// <param name="s"></param>
		/// <param name="nNum"></param>
		/// <returns></returns>
		private static bool GetNumCellEQ(string s,int nNum)
		{
			// First removes each "\G...\C" segment, so "B1|3+\Gx\C5" becomes "B1|3+5". It then
			// splits at operators and calls GetNumCell on each operand. The result is true when
			// each operand gives either -1 (not a range) or exactly nNum; a range count of 0 fails
			// unless nNum is 0.
			ArrayList alCell=new ArrayList();

			//找到全部的单元格，剔除常量
			string S="";
			while((s.IndexOf("\\C")!=-1)&&(s.IndexOf("\\G")!=-1))
			{
				S += s.Substring(0,s.IndexOf("\\G"));
				s=s.Substring(s.IndexOf("\\C")+2);
			}
			S+=s;

			s=S;

			//公式右边分解
			string ch="+-/*=()";

			//分割公式1 递归下降，分割后公式数目变化1、3、5...
			int Start=0;
			int Pn = 0;
			string SS=null;

			for(int I=0;I<s.Length;I++)
			{
				if (ch.IndexOf(s[I])!=-1)
				{
					Pn=I;
					SS = s.Substring(Start,Pn-Start);
					alCell.Add(SS);
					Start = Pn+1;
				}
			}

			alCell.Add(s.Substring(Start));
			for(int I=0;I<alCell.Count;I++)
			{
				int nCell=GetNumCell(alCell[I].ToString());
				if(nCell!=-1&&nCell!=nNum) return false;
			}
			return true;

		}


		/// <summary>
		/// 取得公式右边部分单元格数目。
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		private static int GetNumCell(string s)
		{
			// Parses like GetFormulaFromRight but returns a count instead of writing text. It
			// gives -1 for plain text or a date suffix and T for a plain range ("B3|4" gives 2,
			// "B7|D7" gives 3). For engine forms it gives the count of the last range, or 0 on
			// malformed input or when two ranges in one operand have different nonzero counts. CH1
			// omits C and G, so those engines give 0.
			int Result=0;
			int J=0;
			int Start=0;
			//单个公式数目个单个公式的最大引擎数目。
			string ch="+-/*=()";
			string CH1="YMDKRZSVBI";
			if (s.IndexOf("\\")==-1)
			{
				if (s.IndexOf("|")==-1)
				{
					Result=-1;
					return Result;
				}
				else
				{
					string s1 = s;
					string S = s1.Substring(0,s1.IndexOf("|"));
					string S1 = s1.Substring(s1.IndexOf("|")+1);
					int Tt=0;
					while(Tt<S.Length&&(S[Tt]<'0'||S[Tt]>'9'))
						Tt++;

					if (Tt<S.Length)
					{
						string Ch = S.Substring(0,Tt);
						string Ch1 = S.Substring(Tt);
						int T =  Convert.ToInt32(S1)-Convert.ToInt32(Ch1)+1;
						Result = T;
					}
					else //字符串开始
					{
						//取值为字母
						string Ch =S;
						Tt=0;
						while(Tt<S1.Length&&(S1[Tt]<'0'||S1[Tt]>'9'))
							Tt++;

						string Ch1 = S1.Substring(0,Tt);

						int T =  a2i(Ch1) - a2i(Ch)+1;
						Result = T;
					}
				}
			}
			else if (s.Substring(s.Length-2)=="\\Y"
				||s.Substring(s.Length-2)=="\\M"
				||s.Substring(s.Length-2)=="\\D")
			{
				Result=-1;
			}
			else
			{
				ch = "+-/*=()~";

				if (s.IndexOf("|")==-1)
					Result = 0;
				else
				{
					string s1 = null;
					while(true)
					{
						if (s.IndexOf("|")==-1)
						{
							Result = J;
							break;
						}
						else
						{
							Start = J;
							s1 = s.Substring(0,s.IndexOf("|"));
							int Pn =-1;
							for(int i=s1.Length-1;i>=0;i--) 
							{
								if (ch.IndexOf(s1[i])==-1)
								{
									if (s1[i]=='\\') 
									{
										Pn = i;
										break;
									}
								}
								else
									break;
							}
							if (Pn==-1) 
							{
								Result=0;
								break;
							}
							else
							{
								if (CH1.IndexOf(s1[Pn+1])==-1) 
								{
									Result=0;
									break;
								}
								else
								{
									char ch1=s1[Pn+1];
									string sV = null;
									string ch2=null;

									#region V引擎
									if (ch1=='V')
									{
										#region V引擎过程
										int Pn1 = -1;
										for(int i=Pn-1;i>=0;i--) 
										{
											if (ch.IndexOf(s1[i])==-1)
											{
												if (s1[i]=='\\') 
												{
													Pn1 = i;
													break;
												}
											}
											else
												break;
										}
										if (Pn1==-1) 
										{
											Result=0;          
											break;
										}
										else
										{
											if (!(s1[Pn1+1]=='L')) 
											{
												Result=0;      
												break;
											}
											else
											{
												sV=s1.Substring(Pn1+2,Pn-Pn1-2);

												int Pn2 = -1;
												for(int i=Pn1-1;i>=0;i--) 
												{
													if (ch.IndexOf(s1[i])==-1)
													{
														if (s1[i]=='\\') 
														{
															Pn2 = i;
															break;
														}
													}
													else
														break;
												}
												if (Pn2==-1) 
												{
													Result=0;          
													break;
												}
												else
												{
													string s2="KRZS";
													if (s2.IndexOf(s1[Pn2+1])==-1) 
													{
														Result=0;
														break;
													}
	                                            
													ch2 = s1[Pn2+1].ToString();
	                                            
												}
											}
										}

										#endregion
									}

									#endregion

									string ss=s1.Substring(Pn+2);
									if (ss.Length<=0)
									{
										Result=0;
										break;
									}

									s1 = s.Substring(s.IndexOf("|")+1);
									int Pstart=s1.Length;
									for(int i=0;i<s1.Length;i++)
									{
										if (ch.IndexOf(s1[i])!=-1||(s1[i]=='\\'))
										{
											Pstart=i;
											break;
										}
									}
									if (Pstart==-1)
									{
										Result=0;          
										break;
									}
									string Con = s1.Substring(0,Pstart);
									if (Con.Length<=0)
									{
										Result=0;          
										break;
									}

									string SQL=null;
									bool bFail=false;
									switch(ch1)
									{
										case 'K':
											// Uses the same table, column and bounds as the
											// matching listing query in GetFormulaFromRight.
											SQL = " select count(*) from "+str_t_zrzx+" where bm >='"+EscapeSqlValue(ss)+"' and bm <='"+EscapeSqlValue(Con)+"'";
											J = GetSingValueInt(SQL);
											break;
										case 'R':
											SQL = " select distinct gh  from "+str_t_rydy+" where gh >='"+EscapeSqlValue(ss)+"' and gh <='"+EscapeSqlValue(Con)+"'";
											// The listing query is DISTINCT, so the count wraps it
											// in a derived table rather than counting raw rows.
											SQL = " select count(*) from ("+SQL+") as c ";
											J = GetSingValueInt(SQL);
											break;
										case 'Z':
											SQL = " select count(*) from "+str_t_zc_xm+" where dm >='"+EscapeSqlValue(ss)+"' and dm <='"+EscapeSqlValue(Con)+"'";
											J = GetSingValueInt(SQL);
											break;
										case 'S':
											SQL = " select count(*) from "+str_t_sr_xm+" where dm >='"+EscapeSqlValue(ss)+"' and dm <='"+EscapeSqlValue(Con)+"'";
											J = GetSingValueInt(SQL);
											break;
										case 'B':
											SQL = " select count(*) from "+str_t_bggl+" where no >='"+EscapeSqlValue(ss)+"' and no <='"+EscapeSqlValue(Con)+"'";
											J = GetSingValueInt(SQL);
											break;
										case 'V':
											if (ch2=="K")
												ch2 = "责任中心";
											else if (ch2=="R")
												ch2 ="员工角色";
											else if (ch2=="Z")
												ch2="支出项目";
											else if (ch2=="S")
												ch2="收入项目";
											SQL = " select count(*) from "+str_t_sxdy+" where dm >='"+EscapeSqlValue(ss)+"' and dm <='"+EscapeSqlValue(Con)+"' and dxlx='"+ch2+"' and sxlx='"+EscapeSqlValue(sV)+"'";
											J = GetSingValueInt(SQL);
											break;
										case 'Y':
										case 'M':
										case 'D':
										{
											try
											{
												// The count is end-start+1, so "\Y2001|2003" gives
												// 3. Non-numeric bounds set bFail, which makes the
												// method return 0.
												J = Convert.ToInt32(Con)-Convert.ToInt32(ss)+1;
											}
											catch
											{
												//固定数目
												bFail=true;
											}
											break;
										}
										case 'I':
										{
											try
											{
												J = Convert.ToInt32(Con)-Convert.ToInt32(ss)+1;
											}
											catch
											{
												// For I, non-numeric bounds give a count of 0, and
												// parsing continues instead of stopping.
												J=0;
											}
											break;
										}
									} //case 

									if (bFail)
									{
										Result=0;
										break;
									}

									// Start holds the previous range's count, so a second range in
									// the same operand must match it when both are nonzero.
									if (Start != 0 && Start != J) 
									{
										Result = 0;
										break;
									}
									else
										s = s.Substring(s.IndexOf("|")+1);		

								}	//else
							}	//else
						}	//else
					}	//while
				}	//if
			}	//else
			return Result;
		}
		#endregion
	}
}
