/*
 * Collects several helpers of the shared Global class. One is a lazily built table that maps CJK
 * ideographs to uppercase pinyin initials. Another is a registration check: it hashes the
 * organization code, the hospital name and the MAC address of the first IP-enabled adapter into
 * 16-character codes and compares them with codes stored in the profile. The rest are SQL routines
 * that log operations, expand department hierarchies, assemble per-report income and expense
 * totals, and delete a report's rows. The codes chain from GetFirstMACAddress through
 * GetEncodeName and GetRegCode to IsRegisterd, and most SQL helpers build table names from m_strZT
 * and m_strDate, so both must be set first.
 */
namespace VELRETRO
{
	using System;
	using System.Data;
	using System.Data.OleDb;
	using System.Collections;
	using System.IO;
	using System.Windows.Forms;
	using System.Management;
	using System.Security.Cryptography;
	using DevExpress.XtraEditors;
	using DevExpress.XtraEditors.Repository;
	using DevExpress.XtraGrid.Columns;
	using Microsoft.Office.Interop.Owc11;

	public partial class Global
	{
		/// <summary>
		/// 0x4E00–0x9FA5 每个汉字的拼音首字母（大写）。GB2312 一级汉字按拼音排列，
		/// 下面是每个声母的第一个字；一级以外的字取其本身。
		/// </summary>
		private static string strChineseFirstPY
		{
			// Builds the lookup string on the first call and caches it in m_strChineseFirstPY, so
			// later calls return the same instance without re-encoding.
			get
			{
				if (m_strChineseFirstPY != null) return m_strChineseFirstPY;
				const string firsts = "啊芭擦搭蛾发噶哈击喀垃妈拿哦啪期然撒塌挖昔压匝";
				const string letters = "ABCDEFGHJKLMNOPQRSTWXYZ";
				System.Text.Encoding gb = System.Text.Encoding.GetEncoding("gb2312");
				// starts and letters are parallel arrays of 23 entries each; each start is the
				// boundary character's GB2312 code as high byte times 256 plus low byte, which
				// makes numeric order match GB2312 order.
				int[] starts = new int[firsts.Length];
				for (int i = 0; i < firsts.Length; i++)
				{
					byte[] b = gb.GetBytes(firsts.Substring(i, 1));
					starts[i] = b[0] * 256 + b[1];
				}
				// Covers 0x4E00 through 0x9FA5 inclusive, which is 20902 entries; the index is the
				// character minus 0x4E00.
				char[] table = new char[0x9FA5 - 0x4E00 + 1];
				for (int i = 0; i < table.Length; i++)
				{
					char ch = (char)(0x4E00 + i);
					byte[] b = gb.GetBytes(new char[] { ch });
					// Characters that do not encode to exactly two bytes get code 0, which is
					// below starts[0], so they keep the default entry.
					int code = b.Length == 2 ? b[0] * 256 + b[1] : 0;
					// Each entry defaults to the character itself and is overwritten only when its
					// code lies between starts[0] and 0xD7F9.
					table[i] = ch;
					if (code < starts[0] || code > 0xD7F9) continue;    // 一级汉字 B0A1–D7F9
					// Scans downward to the largest boundary not above the code; because code is
					// at least starts[0], k never goes below zero. For example, a code equal to
					// starts[2] stops at k = 2 and yields 'C'.
					int k = starts.Length - 1;
					while (starts[k] > code) k--;
					table[i] = letters[k];
				}
				m_strChineseFirstPY = new string(table);
				return m_strChineseFirstPY;
			}
		}
		/// <summary>
		/// Backing cache for strChineseFirstPY; it stays null until the getter first runs.
		/// </summary>
		private static string m_strChineseFirstPY;

		//疑为计算汉字拼音首字母
		public static string GetChineseSpell(string strText)
		{
			// Null and empty input are returned unchanged rather than as an empty builder result.
			if (strText == null || strText.Length == 0) return strText;
			System.Text.StringBuilder myStr = new System.Text.StringBuilder();

			char c;
			foreach (char c_loopVariable in strText)
			{
				c = c_loopVariable;
				// ASCII letters are uppercased, ideographs in the table range become their table
				// entry, and every other character (digits, spaces, punctuation) is dropped, so
				// "ab1" gives "AB".
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z')) myStr.Append(char.ToUpper(c));
				else if (c >= 0x4E00 && c <= 0x9FA5)
				{
					myStr.Append(strChineseFirstPY[c - 0x4E00]);
				}
			}
			return myStr.ToString();
		}
		/// <summary>
		/// Hashes the UTF-8 bytes with MD5, then hashes that digest again. The 16-byte digest gives
		/// 24 Base64 characters, so the result is always cut to 16; '0' becomes 'o' and then, after
		/// uppercasing, 'O', so the output never contains a zero.
		/// </summary>
		public static string GetPassWord(string password)
		{
			MD5CryptoServiceProvider x = new MD5CryptoServiceProvider();
			System.Text.Encoding ect = System.Text.Encoding.UTF8;
			byte[] str = ect.GetBytes(password);
			byte[] data = x.ComputeHash(str);
			data = x.ComputeHash(data);
			x.Clear();
			string ret = Convert.ToBase64String(data);
			if (ret.Length > 16) ret = ret.Substring(0, 16);//取前16个字符
			ret = ret.Replace('0', 'o');
			ret = ret.ToUpper();
			return ret;
		}
		//获得电脑第一个可用的物理地址
		public static string GetFirstMACAddress()
		{
			// Returns "" when no adapter is IP-enabled or when any exception occurs during the WMI
			// query, because the catch block swallows it.
			string MoAddress = "";
			try
			{
				ManagementClass mc;
				ManagementObjectCollection moc1;
				mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
				moc1 = mc.GetInstances();
				foreach (ManagementObject mo in moc1)
				{
					// The first IP-enabled adapter in WMI enumeration order wins, and the break
					// stops the scan there.
					if ((bool)mo["IPEnabled"] == true)
					{
						MoAddress = mo["MacAddress"].ToString();
						break;
					}
					mo.Dispose();
				}
			}
			catch
			{
			}
			return MoAddress;
		}
		//获得电脑第一个可用的物理地址，取不到时用默认值
		public static string GetFirstMACAddress_Only()
		{
			string MoAddress = "";
			try
			{
				ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
				ManagementObjectCollection moc1 = mc.GetInstances();
				foreach (ManagementObject mo in moc1)
				{
					if ((bool)mo["IPEnabled"] == true)
					{
						MoAddress = mo["MacAddress"].ToString();
						break;
					}
					mo.Dispose();
				}
			}
			catch
			{
			}
			// Falls back to the fixed value "11", so this variant never returns an empty string.
			if (MoAddress == "") MoAddress = "11";
			return MoAddress;
		}
		/// <summary>
		/// Performs the same lookup but writes the "mac:" label and then the result, possibly
		/// empty, to sw.
		/// </summary>
		public static string GetFirstMACAddress(StreamWriter sw)
		{
			string MoAddress = "";
			sw.WriteLine("mac:");
			try
			{
				ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
				ManagementObjectCollection moc1 = mc.GetInstances();
				foreach (ManagementObject mo in moc1)
				{
					if ((bool)mo["IPEnabled"] == true)
					{
						MoAddress = mo["MacAddress"].ToString();
						break;
					}
					mo.Dispose();
				}
			}
			catch
			{
			}
			sw.WriteLine(MoAddress);
			return MoAddress;
		}
		public static string GetEncodeName()
		{
			string ret = null;
			// Reads the organization code from the basic-info table; an empty value stops
			// registration with a message box and returns "".
			string jgdm = GetSingValue(" select sj from tbyyjbxx where mc = '组织机构代码'");
			if (jgdm == "")
			{
				MessageBox.Show("请将医院基本信息填完整后再注册");
				return "";
			}
			string mac = GetFirstMACAddress();
			if (mac == "")
			{
				MessageBox.Show("请在服务器端注册");
				return "";
			}
			MD5CryptoServiceProvider x = new MD5CryptoServiceProvider();
			System.Text.Encoding ect = System.Text.Encoding.UTF8;
			// The hash input is the organization code, the MAC and a fixed suffix, run through the
			// same double-MD5, 16-character transform as GetPassWord.
			byte[] str = ect.GetBytes(jgdm + mac + "z~`#");
			byte[] data = x.ComputeHash(str);
			data = x.ComputeHash(data);
			x.Clear();
			ret = Convert.ToBase64String(data);
			if (ret.Length > 16) ret = ret.Substring(0, 16);//取前16个字符
			ret = ret.Replace('0', 'o');
			ret = ret.ToUpper();
			return ret;
		}
		//不用录入医院基本信息
		public static string GetEncodeName_Only()
		{
			string ret = null;
			// Unlike GetEncodeName, a missing organization code returns "" silently, and the MAC
			// comes from GetFirstMACAddress_Only with its "11" fallback.
			string jgdm = GetSingValue(" select sj from tbyyjbxx where mc = '组织机构代码'");
			if (jgdm == "")
			{
				return "";
			}
			string mac = GetFirstMACAddress_Only();
			if (mac == "")
			{
				MessageBox.Show("请在服务器端注册");
				return "";
			}
			MD5CryptoServiceProvider x = new MD5CryptoServiceProvider();
			System.Text.Encoding ect = System.Text.Encoding.UTF8;
			byte[] str = ect.GetBytes(jgdm + mac + "z~`#");
			byte[] data = x.ComputeHash(str);
			data = x.ComputeHash(data);
			x.Clear();
			ret = Convert.ToBase64String(data);
			if (ret.Length > 16) ret = ret.Substring(0, 16);//取前16个字符
			ret = ret.Replace('0', 'o');
			ret = ret.ToUpper();
			return ret;
		}
		/// <summary>
		/// Writes "jbxx" and the organization code to sw before the MAC lookup, which logs to the
		/// same writer; the code it produces is computed the same way as GetEncodeName's.
		/// </summary>
		public static string GetEncodeName(StreamWriter sw)
		{
			string jgdm = GetSingValue(" select sj from tbyyjbxx where mc = '组织机构代码'");
			if (jgdm == "")
			{
				MessageBox.Show("请将医院基本信息填完整后再注册");
				return "";
			}
			sw.WriteLine("jbxx");
			sw.WriteLine(jgdm);
			string mac = GetFirstMACAddress(sw);
			if (mac == "")
			{
				MessageBox.Show("请在服务器端注册");
				return "";
			}
			MD5CryptoServiceProvider hasher = new MD5CryptoServiceProvider();
			byte[] hash = hasher.ComputeHash(System.Text.Encoding.UTF8.GetBytes(jgdm + mac + "z~`#"));
			hash = hasher.ComputeHash(hash);
			hasher.Clear();
			string code = Convert.ToBase64String(hash);
			if (code.Length > 16) code = code.Substring(0, 16);//取前16个字符
			return code.Replace('0', 'o').ToUpper();
		}

		//录入用户信息
		private static string GetRegCode()
		{
			MD5CryptoServiceProvider x = new MD5CryptoServiceProvider();
			System.Text.Encoding ect = System.Text.Encoding.UTF8;
			// Wraps the hospital name and the GetEncodeName result in fixed marker strings before
			// the same transform. When GetEncodeName returns "" after showing its message, the
			// hash is still computed over the remaining parts.
			byte[] str = ect.GetBytes("&膝" + GetSingValue("select sj from tbyyjbxx where mc='医院名称'") + "@齃" + GetEncodeName() + "z~哲`鞎#");
			byte[] data = x.ComputeHash(str);
			data = x.ComputeHash(data);
			x.Clear();
			string ret = Convert.ToBase64String(data);
			if (ret.Length > 16) ret = ret.Substring(0, 16);//取前16个字符
			ret = ret.Replace('0', 'o');
			ret = ret.ToUpper();
			return ret;
		}
		//不用录入用户信息
		private static string GetRegCode_Only()
		{
			MD5CryptoServiceProvider x = new MD5CryptoServiceProvider();
			System.Text.Encoding ect = System.Text.Encoding.UTF8;
			// Same as GetRegCode but built on GetEncodeName_Only, so a missing organization code
			// produces no message box.
			byte[] str = ect.GetBytes("&膝" + GetSingValue("select sj from tbyyjbxx where mc='医院名称'") + "@齃" + GetEncodeName_Only() + "z~哲`鞎#");
			byte[] data = x.ComputeHash(str);
			data = x.ComputeHash(data);
			x.Clear();
			string ret = Convert.ToBase64String(data);
			if (ret.Length > 16) ret = ret.Substring(0, 16);//取前16个字符
			ret = ret.Replace('0', 'o');
			ret = ret.ToUpper();
			return ret;
		}
		private static string GetRegCode(StreamWriter sw)
		{
			// Logging variant: the organization code and MAC are written to sw by
			// GetEncodeName(sw) while the source string is built.
			string source = "&膝" + GetSingValue("select sj from tbyyjbxx where mc='医院名称'") + "@齃" + GetEncodeName(sw) + "z~哲`鞎#";
			MD5CryptoServiceProvider hasher = new MD5CryptoServiceProvider();
			byte[] hash = hasher.ComputeHash(System.Text.Encoding.UTF8.GetBytes(source));
			hash = hasher.ComputeHash(hash);
			hasher.Clear();
			string code = Convert.ToBase64String(hash);
			if (code.Length > 16) code = code.Substring(0, 16);//取前16个字符
			return code.Replace('0', 'o').ToUpper();
		}

		public static string GetSerialNoFromReg()
		{
			// Probes the "注册信息" section with keys "注册码", then "注册码0", "注册码1" and so on, since key
			// becomes i's text before the prefix is added again.
			string key = "";
			int i = 0;
			string pwd = "";
			while (true)
			{
				key = "注册码" + key;
				pwd = GetProfileValue("注册信息", key, "").ToString();
				// The first empty or missing key ends the search with "", so the numbered keys
				// must be contiguous for later ones to be read.
				if (pwd == "") return pwd;
				else
				{
					// Only a stored value equal to GetRegCode_Only is returned, and that code is
					// recomputed on every pass, including its database reads.
					if (pwd == GetRegCode_Only())
					{
						return pwd;
					}
				}
				key = i.ToString();
				i++;
			}
		}
		public static DateTime GetThisDay()
		{
			// Returns today when the stored code equals GetRegCode or when IsExpired is false;
			// otherwise it returns the year-1 DateTime built below as a marker.
			if (GetSerialNoFromReg() == GetRegCode()) return DateTime.Today; //已录入医院信息情况的注册
			else if (!IsExpired()) return DateTime.Today;
			else
			{
				DateTime dt;
				dt = new DateTime(1, 1, 1, 1, 1, 1, 1);
				return dt;
			}
		}
		public static bool IsRegisterd()
		{
			bool ret = false;
			// GetRegCode always yields 16 characters, so when no code is stored the "" from
			// GetSerialNoFromReg matches neither code and the result is false.
			if (GetSerialNoFromReg() == GetRegCode()) ret = true; //已录入医院信息情况下的注册
			if (GetSerialNoFromReg() == GetRegCode_Only()) ret = true;//不用录入医院信息下的注册
			return ret;

		}
		public static bool IsRegisterd(StreamWriter sw)
		{
			// Logs the stored value, then compares it only with GetRegCode(sw); the _Only code is
			// not checked here.
			sw.WriteLine(" begin:" + GetSerialNoFromReg());
			return GetSerialNoFromReg() == GetRegCode(sw);
		}
		public static bool IsExpired()
		{
			bool ret = false;
			ArrayList al = new ArrayList();
			ArrayList tbl = new ArrayList();
			// Collects every account number from tb_HIS_ZT, then gathers table names that match
			// "tb" plus that number and a LIKE pattern of single-character wildcards.
			FillArray(al, " select bh from tb_HIS_ZT ");
			for (int i = 0; i < al.Count; i++)
			{
				// Only the SQL Server and Oracle database types run a query; any other type adds
				// no names, so the result is false.
				if( Global.m_iDBType == Global.SQLSVR )
					FillArray(tbl, "SELECT TABLE_NAME  FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME LIKE 'tb" + al[i].ToString() + "_______SR_R'", al[ i ].ToString() );
				else if( Global.m_iDBType == Global.ORACLE )
					FillArray(tbl, "SELECT TNAME  FROM tab WHERE TNAME LIKE 'tb" + al[i].ToString() + "_______SR_R'", al[ i ].ToString() );

			}
			// True only when more than one matching table exists across all accounts; for example,
			// a single match gives false and two give true.
			if (tbl.Count > 1) ret = true;
			else ret = false;
			return ret;
		}

		public static void WriteLog(string strOp)
		{
			// Logs under the current operator held in m_strOperator.
			WriteLog(m_strOperator, strOp);
		}
		public static void WriteLog(string strOpNo, string strOp)
		{
			string strSql;
			// The row holds the escaped operator, the database's own date expression from
			// GetDateSql, and the escaped text, so it relies on the column order of str_t_log.
			strSql = " insert into " + str_t_log + " values('" + EscapeSqlText(strOpNo) + "'," + GetDateSql() + ",'" + EscapeSqlText(strOp) + "')";
			ExecuteSQL(strSql);
		}
		public static void GetKHKS_(System.Collections.Hashtable ht, string khdy)//ht kskk
		{
			// khdy is spliced into the SQL unescaped, so it must be a column name; ht maps each
			// descendant code to its flagged top code.
			if (ht == null) return;
			System.Collections.ArrayList al = new System.Collections.ArrayList();
			string strsql;
			strsql = " select bm from " + str_t_zrzxall + " where " + khdy + "='1'";
			FillArrayList1(al, strsql);
			for (int i = 0; i < al.Count; i++)
			{
				string bm;
				bm = al[i].ToString();
				// Each flagged code maps to itself, and a code processed later in al overwrites
				// earlier entries for any shared descendants.
				ht[bm] = bm;
				System.Collections.ArrayList tempal = new System.Collections.ArrayList();

				strsql = " select bm from " + str_t_zrzxall + " where sjbm='" + EscapeSqlText(bm) + "'";
				FillArrayList1(tempal, strsql);
				// Walks breadth-first: each pass loads the children of every code found in the
				// previous pass and stops at the first empty level. For example, flagged A with
				// child B and grandchild C gives {A:A, B:A, C:A}.
				while (tempal.Count > 0)
				{
					string s = null;
					for (int j = 0; j < tempal.Count; j++)
					{
						ht[tempal[j]] = bm;
						if (s == null) s = "'" + EscapeSqlText(tempal[j].ToString()) + "'";
						else s = s + ",'" + EscapeSqlText(tempal[j].ToString()) + "'";
					}
					strsql = " select bm from " + str_t_zrzxall + " where sjbm in (" + s + ")";
					tempal.Clear();
					FillArrayList1(tempal, strsql);
				}

			}
		}
		/// <summary>
		/// Same hierarchy walk as the other overload, but over table tb instead of str_t_zrzxall.
		/// </summary>
		public static void GetKHKS_(System.Collections.Hashtable ht, string khdy, string tb)//ht kskk
		{
			if (ht == null) return;
			System.Collections.ArrayList al = new System.Collections.ArrayList();
			string strsql;
			strsql = " select bm from " + tb + " where " + khdy + "='1'";
			FillArrayList1(al, strsql);
			for (int i = 0; i < al.Count; i++)
			{
				string bm;
				bm = al[i].ToString();
				ht[bm] = bm;
				System.Collections.ArrayList tempal = new System.Collections.ArrayList();

				strsql = " select bm from " + tb + " where sjbm='" + EscapeSqlText(bm) + "'";
				FillArrayList1(tempal, strsql);
				while (tempal.Count > 0)
				{
					string s = null;
					for (int j = 0; j < tempal.Count; j++)
					{
						ht[tempal[j]] = bm;
						if (s == null) s = "'" + EscapeSqlText(tempal[j].ToString()) + "'";
						else s = s + ",'" + EscapeSqlText(tempal[j].ToString()) + "'";
					}
					strsql = " select bm from " + tb + " where sjbm in (" + s + ")";
					tempal.Clear();
					FillArrayList1(tempal, strsql);
				}

			}
		}

		public static void GetYPDYBL(string stryptype, string tbl)
		{
			stryptype = EscapeSqlText(stryptype);
			string ypdytbl = " tb" + m_strZT + m_strDate + "_YPDY ";
			string str, strsql;
			// The factor is spliced into the insert as a literal, so the stored value must be
			// numeric text; a missing value defaults to 1.
			str = GetSingValue(" select csdy from " + ypdytbl + " where cslx='" + stryptype + "_处方奖励系数'");
			if (str == "") str = "1";

			// Inserts each code of the "_收入" type with that single factor into tbl.
			strsql = " insert into " + tbl + " select csdy," + str + " from " + ypdytbl + " where cslx='" + stryptype + "_收入'";
			ExecuteSQL(strsql);
		}
		public static void SetHSSJ_SR_R(string strBH)
		{
			string srTotaltbl = " tb" + m_strZT + m_strDate + "_SR_R_Total ";
			string tmptbl = " tb" + m_strZT + m_strDate + "_SR_R_Total_t ";
			string strsql;
			strBH = EscapeSqlText(strBH);
			// The total table is created from the stored "_SR_R" definition, then this report's
			// old rows are removed before refilling.
			strsql = " create table " + srTotaltbl + " " + m_dateTable_data["_SR_R"].ToString();
			ExecuteSQL(strsql);

			strsql = "delete from " + srTotaltbl + " where bgly='" + strBH + "'";
			ExecuteSQL(strsql);
			strsql = " select count(*) from " + str_t_sr_R + " where bgly='" + strBH + "'";
			// When the report table already holds rows for strBH, they are copied as-is; otherwise
			// totals are rebuilt from the HSSJ detail tables.
			if (GetSingValueInt(strsql) > 0)//如果有过报过数，直接复制
			{
				strsql = " insert into " + srTotaltbl + " select * from " + str_t_sr_R + " where bgly='" + strBH + "'";
				ExecuteSQL(strsql);
			}
			else
			{

				string total = m_dateTable_data["_SR_R"].ToString();
				// Cuts the definition at the first lowercase "primary" and closes the parenthesis,
				// dropping the key clause so the scratch table can hold ungrouped duplicates; if
				// the text has no "primary", Substring throws.
				total = total.Substring(0, total.IndexOf("primary")) + ")";

				strsql = " create table " + tmptbl + " " + total;
				ExecuteSQL(strsql);
				strsql = "truncate table " + tmptbl;
				ExecuteSQL(strsql);

				// Person-level income rows get YSSJ equal to SJ and both ratios set to 1.
				strsql = " insert into " + tmptbl + " select [XMBM], [XMNM], [ZRZX], [ZRZXNM], [RYGH], [RYNM], [DateTime], [BGLY], sj  [YSSJ], cast(1 as float) [GDBL], cast(1 as float) [FPYJBL],  [SJ], [ZY], [YWBH] from tb" + m_strZT + m_strDate + "_HSSJ_R_kj where [Type]='收入' and    bgly='" + strBH + "'";
				ExecuteSQL(strsql);

				// Department-level rows take the literal person values 'RYGH' and 'RYNM ', so they
				// group apart from real person rows.
				strsql = " insert into " + tmptbl + " select [XMBM], [XMNM], [ZRZX], [ZRZXNM], 'RYGH' [RYGH], 'RYNM ' [RYNM], [DateTime], [BGLY], sj  [YSSJ], cast(1 as float) [GDBL], cast(1 as float) [FPYJBL],  [SJ], [ZY], [YWBH] from tb" + m_strZT + m_strDate + "_HSSJ_K_kj where [Type]='收入' and    bgly='" + strBH + "'";
				ExecuteSQL(strsql);

				// GDBL and FPYJBL are fixed at 1 for each group and not summed.
				strsql = " insert into " + srTotaltbl + "( [XMBM], [XMNM], [ZRZX], [ZRZXNM], [RYGH], [RYNM], [DateTime], [BGLY],   [YSSJ], [GDBL], [FPYJBL], [SJ]) select [XMBM], [XMNM], [ZRZX], [ZRZXNM], [RYGH], [RYNM], [DateTime], [BGLY], sum( [YSSJ]) YSSJ,cast(1 as float) GDBL, cast(1 as float) FPYJBL, sum([SJ]) SJ from " + tmptbl + " group by [XMBM], [XMNM], [ZRZX], [ZRZXNM], [RYGH], [RYNM], [DateTime], [BGLY]";
				ExecuteSQL(strsql);
				// The scratch table is dropped only after the grouped insert has read it.
				strsql = " drop table " + tmptbl;
				ExecuteSQL(strsql);
			}
		}

		/// <summary>
		/// Mirrors SetHSSJ_SR_R for expense rows: the type filter is '支出', xmlx is set to '支出' and
		/// is part of the grouping key.
		/// </summary>
		public static void SetHSSJ_ZC_R(string strBH)
		{
			string srTotaltbl = " tb" + m_strZT + m_strDate + "_ZC_R_Total ";
			string tmptbl = " tb" + m_strZT + m_strDate + "_ZC_R_Total_t ";
			string strsql;
			strBH = EscapeSqlText(strBH);
			strsql = " create table " + srTotaltbl + " " + m_dateTable_data["_ZC_R"].ToString();
			ExecuteSQL(strsql);

			strsql = "delete from " + srTotaltbl + " where bgly ='" + strBH + "'";
			ExecuteSQL(strsql);
			strsql = " select count(*) from " + str_t_zc_R + " where bgly='" + strBH + "'";

			if (GetSingValueInt(strsql) > 0)//如果有过报过数，直接复制
			{
				strsql = " insert into " + srTotaltbl + " select * from " + str_t_zc_R + " where bgly='" + strBH + "'";
				ExecuteSQL(strsql);
			}
			else
			{
				string total = m_dateTable_data["_ZC_R"].ToString();
				total = total.Substring(0, total.IndexOf("primary")) + ")";

				strsql = " create table " + tmptbl + " " + total;
				ExecuteSQL(strsql);
				strsql = "truncate table " + tmptbl;
				ExecuteSQL(strsql);

				strsql = " insert into " + tmptbl + "([XMBM], [XMNM],xmlx, [ZRZX], [ZRZXNM], [RYGH], [RYNM], [DateTime], [BGLY], [YSSJ],sj) select [XMBM], [XMNM],'支出', [ZRZX], [ZRZXNM], [RYGH], [RYNM], [DateTime], [BGLY], sj  [YSSJ],sj from tb" + m_strZT + m_strDate + "_HSSJ_R_kj where [Type]='支出' and bgly='" + strBH + "'";
				ExecuteSQL(strsql);

				strsql = " insert into " + tmptbl + " ([XMBM], [XMNM],xmlx, [ZRZX], [ZRZXNM], [RYGH], [RYNM], [DateTime], [BGLY], [YSSJ],sj) select [XMBM], [XMNM],'支出', [ZRZX], [ZRZXNM], 'RYGH' [RYGH], 'RYNM ' [RYNM], [DateTime], [BGLY], sj  [YSSJ],sj from tb" + m_strZT + m_strDate + "_HSSJ_K_kj where [Type]='支出' and bgly='" + strBH + "'";
				ExecuteSQL(strsql);

				strsql = " insert into " + srTotaltbl + "( [XMBM], [XMNM],xmlx ,[ZRZX], [ZRZXNM], [RYGH], [RYNM], [DateTime], [BGLY],   [YSSJ], [GDBL], [FPYJBL], [SJ]) select [XMBM], [XMNM],xmlx, [ZRZX], [ZRZXNM], [RYGH], [RYNM], [DateTime], [BGLY], sum( [YSSJ]) YSSJ,cast(1 as float) GDBL, cast(1 as float) FPYJBL, sum( SJ) sj from " + tmptbl + " group by [XMBM], [XMNM],xmlx, [ZRZX], [ZRZXNM], [RYGH], [RYNM], [DateTime], [BGLY]";
				ExecuteSQL(strsql);
				strsql = " drop table " + tmptbl;
				ExecuteSQL(strsql);
			}

		}



		public static void GetFPYJ_KS_Table(string table, string ksgr, string lx, string zclx)//科室共用
		{
			// str_zc_lx must be set before the working tables are named and created, and
			// m_htFPYJ_lx is cleared so GetFPYJLX reloads it for lx alone.
			str_zc_lx = zclx;
			GetRandomTableName();
			CreateRandomTable();
			m_htFPYJ_lx.Clear();
			GetFPYJLX(lx);
			Get_fpyj_special_NEW( ksgr, str_t_cyry_zc );

			if (ksgr == "科室")
			{
				string strsql;

				// Only the "科室" case writes output: select into creates table, so it must not
				// already exist.
				strsql = " select * into " + table + " from " + str_rt_fpK_gzl;
				ExecuteSQL(strsql);

				// Appends the summed '支出分配依据' amounts per item and department, with the item code
				// in the first column and a blank item column.
				strsql = " insert into " + table + " select xmbm fpyj,' ' xmbm,zrzx,sum(sj) from " + str_t_hssj_K + " where  type = '支出分配依据' group by xmbm,zrzx";
				ExecuteSQL(strsql);
			}

			// DropRandomTable runs last, after the copies above.
			DropRandomTable();



		}
		public static void DelTabData(string strBH, string strType)//strType备用
		{
			// Removes this report's rows from each per-period table of the current account, then
			// its entry in bgxx, which is keyed by no instead of bgly; strType is not read.
			strBH = EscapeSqlText(strBH);

			string strsql;

			strsql = " delete from tb" + m_strZT + m_strDate + "_hisdata_r where bgly='" + strBH + "'";
			ExecuteSQL(strsql);
			strsql = " delete from tb" + m_strZT + m_strDate + "_hisdata_k where bgly='" + strBH + "'";
			ExecuteSQL(strsql);

			strsql = " delete from tb" + m_strZT + m_strDate + "_hssj_k where bgly='" + strBH + "'";
			ExecuteSQL(strsql);
			strsql = " delete from tb" + m_strZT + m_strDate + "_hssj_r where bgly='" + strBH + "'";
			ExecuteSQL(strsql);
			strsql = " delete from tb" + m_strZT + m_strDate + "_hssj_y where bgly='" + strBH + "'";
			ExecuteSQL(strsql);

			strsql = " delete from tb" + m_strZT + m_strDate + "_hssj_k_kj where bgly='" + strBH + "'";
			ExecuteSQL(strsql);
			strsql = " delete from tb" + m_strZT + m_strDate + "_hssj_r_kj where bgly='" + strBH + "'";
			ExecuteSQL(strsql);
			strsql = " delete from tb" + m_strZT + m_strDate + "_hssj_y_kj where bgly='" + strBH + "'";
			ExecuteSQL(strsql);

			strsql = " delete from tb" + m_strZT + m_strDate + "_sr_r where bgly='" + strBH + "'";
			ExecuteSQL(strsql);
			strsql = " delete from tb" + m_strZT + m_strDate + "_sr_k where bgly='" + strBH + "'";
			ExecuteSQL(strsql);
			strsql = " delete from tb" + m_strZT + m_strDate + "_sr_r_total where bgly='" + strBH + "'";
			ExecuteSQL(strsql);

			strsql = " delete from tb" + m_strZT + m_strDate + "_zc_r where bgly='" + strBH + "'";
			ExecuteSQL(strsql);
			strsql = " delete from tb" + m_strZT + m_strDate + "_zc_k where bgly='" + strBH + "'";
			ExecuteSQL(strsql);
			strsql = " delete from tb" + m_strZT + m_strDate + "_zc_r_total where bgly='" + strBH + "'";
			ExecuteSQL(strsql);

			strsql = " delete from tb" + m_strZT + m_strDate + "_bgxx where no='" + strBH + "'";
			ExecuteSQL(strsql);


		}

		public static void ShowGrid(DevExpress.XtraGrid.Views.Grid.GridView gridview, VirtualList vList, string sql)
		{
			OleDbConnection cnMain = null;
			OleDbDataReader mreader = null;
			GetReaders(_T(sql), ref cnMain, ref mreader);
			gridview.BeginUpdate();
			int row = 0;
			// Appends one virtual row per record and fills the first ColumnCount fields into grid
			// columns by position, so the query's field order must match the grid's column order.
			while (mreader.Read())
			{
				vList.AddNew();
				for (int i = 0; i < vList.ColumnCount; i++)
					gridview.SetRowCellValue(row, gridview.Columns[i], GetRecorderString(mreader, i));
				row++;
			}
			// The reader and connection are closed only after every row has been read, and
			// EndUpdate follows so the grid redraws once.
			mreader.Close();
			cnMain.Close();
			gridview.EndUpdate();
			gridview.GridControl.RefreshDataSource();//解决刷新后不显示修改结果问题
		}
		public static int GetCountOfString(string s, string pattern)
		{
			// Counts non-overlapping matches by cutting past each one, so "aaaa" with "aa" gives
			// 2.
			if (s.IndexOf(pattern) == -1)
				return 0;
			else
			{
				int n = 0;
				string str = s;
				while (str.IndexOf(pattern) != -1)
				{
					n++;
					str = str.Substring(str.IndexOf(pattern) + pattern.Length);
				}
				return n;
			}
		}
		//s 项目收支 公式 子类
		//formula 计算公式 项目的计算公式实体类,以便走表时直接赋值
		public static bool CheckGS_XMCB(string s, ref string sret, CXMCBFormula formula)
		{
			// Empty text and text starting with '!' are accepted without filling formula;
			// ReplaceQJ runs before any syntax check.
			s = s.Trim();
			if (s == "") return true;
			if (s[0] == '!') return true;								//非计算公式 无需检查
			ReplaceQJ(ref s);

			//求公式
			if (s.IndexOf("=") == -1)
			{
				sret = "公式中必须有 = ";
				return false;
			}

			// Uppercasing happens after the '=' check, so codes stored in formula come out
			// uppercase.
			s = s.ToUpper();
			string[] ss = s.Split(new char[] { '=' });
			if (ss.GetLength(0) != 2)
			{
				sret = "公式中只能有一个“＝”";
				return false;
			}
			string ss2 = ss[0];
			string ss1 = ss[1];
			System.Collections.ArrayList al = new ArrayList();								//判断项目编辑公式表达式是否合法
			al.Add("/KD0");
			al.Add("/KD1");
			al.Add("/KD");
			al.Add("/YJ");
			al.Add("/HL");
			al.Add("/YP");
			al.Add("/ZJ");
			ss2 = ss2.Trim();
			// The left side is a ';'-separated list holding at most one table tag from al, one /X
			// item and one /K department, with /KD as the default tag.
			formula.bgly = "/KD";								//默认是/KD
			int n2_KD = 0, n2_K = 0, n2_X = 0;
			if (ss2 != "")
			{
				string[] ss20 = ss2.Split(new char[] { ';' });
				for (int i = 0; i < ss20.GetLength(0); i++)
				{
					ss20[i] = ss20[i].Trim();
					// Tags must match exactly after trimming, and each match counts toward the
					// duplicate check.
					for (int j = 0; j < al.Count; j++)
						if (ss20[i] == (string)al[j])
						{
							formula.bgly = (string)al[j];
							n2_KD++;
						}
					// Any segment containing "/X" is taken as the item, and the code is everything
					// after its first two characters, so "/XABC" gives "ABC".
					if (ss20[i].IndexOf("/X") != -1)//项目
					{
						n2_X++;
						formula.xmbm = ss20[i].Substring(2);
						formula.xmbm = formula.xmbm.Trim();
						if (formula.xmbm == "")
						{
							sret = "公式左边没有定义项目";
							return false;
						}
					}
					else
					{
						// Segments containing "/KD" are excluded so that table tags are not read
						// as departments; "/K101" gives zrzx "101".
						if (ss20[i].IndexOf("/K") != -1 && ss20[i].IndexOf("/KD") == -1)				//科室
						{
							n2_K++;
							formula.zrzx = ss20[i].Substring(2);
							formula.zrzx = formula.zrzx.Trim();
							if (formula.zrzx == "")
							{
								sret = "公式左边没有定义科室";
								return false;
							}

						}
					}
				}
			}
			// The duplicate checks run after the loop, so formula fields may already be set when
			// false is returned.
			if (n2_KD > 1)
			{
				sret = "公式左边 表格限制 重复定义";
				return false;
			}
			if (n2_X > 1)
			{
				sret = "公式左边 项目限制 重复定义";
				return false;
			}
			if (n2_K > 1)
			{
				sret = "公式左边 科室限制 重复定义";
				return false;
			}
			ss1 = ss1.Trim();
			if (ss1 == "")
			{
				sret = "公式右边不能为空";
				return false;
			}
			// Split always returns at least one part, so formula.formula is always assigned; parts
			// beyond the third (formula, fpyj, ls) are ignored.
			string[] ss00 = ss1.Split(new char[] { ';' });
			if (ss00.GetLength(0) > 0)
			{
				formula.formula = ss00[0].Trim();
			}
			if (ss00.GetLength(0) > 1)
			{
				formula.fpyj = ss00[1].Trim();
			}
			if (ss00.GetLength(0) > 2)
			{
				formula.ls = ss00[2].Trim();
			}
			// An empty expression part, as in "/XA=;B", becomes "{}".
			if (formula.formula == "") formula.formula = "{}";
			return true;
		}
	}
}
