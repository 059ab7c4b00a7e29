/*
 * Static helpers on the partial Global class run a SQL string through ConnectDB and copy the
 * result into ArrayLists, a ListView, a Hashtable, a DataTable or BGDYSX records. Most helpers
 * open their own connection, read inside an empty catch, then close the reader and the connection.
 * GetReaders and the overload of FillArrayList1 that takes a connection leave the connection to
 * the caller. UpdateDateBase reads the stored version number and finds unit tables by a name
 * pattern chosen from m_strPrograme. It then replays each newer update.cfg line once per unit
 * code, filling in %Z, %Y and %M, and saves the version back.
 */
using System;
using System.Data;
using System.Collections;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Management;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using DevExpress.XtraEditors;
using DevExpress.XtraBars;
using DevExpress.XtraGrid.Views.Base;
namespace VELRETRO
{
	public partial class Global
	{
		/// <summary>
		/// Collects distinct first-column strings after clearing the list. A value that fails
		/// GetString or is empty becomes "无", so all such rows share one "无" entry. Contains is a
		/// linear scan on each row.
		/// </summary>
		public static void GetArrayList(ArrayList array, string sql)
		{
			array.Clear();
			OleDbConnection con = ConnectDB();
			OleDbCommand com = new OleDbCommand(sql, con);
			OleDbDataReader rd = com.ExecuteReader();
			try
			{
				while (rd.Read())
				{
					string s = null;
						try
						{
							s = rd.GetString(0);
						}
						catch
						{
							s = "无";
						}
						if ((s == "")||(s == null)) s = "无";
						if (!array.Contains(s))
							array.Add(s);
					
				}
			}
			catch{}

			rd.Close();
			con.Close();
		}
		// 读取到数组里，把1，2，会看成2个
		public static void GetArrayListSplit(ArrayList array, string sql)
		{
			array.Clear();
			OleDbConnection con = ConnectDB();
			OleDbCommand com = new OleDbCommand(sql, con);
			OleDbDataReader rd = com.ExecuteReader();
			try
			{
				while (rd.Read())
				{
					string s = null;
						try
						{
							s = rd.GetString(0);
						}
						catch
						{
							s = "无";
						}
					if ((s == "")||(s == null)) s = "无";
					// The loop ends only when s is empty, so it depends on GetCodeFromTextTruncat
					// using the ref argument to remove part of s on each call.
					while (s.Length > 0)
					{
						string s1 = GetCodeFromTextTruncat(ref s,"，");
						if (!array.Contains(s1))
							array.Add(s1);
					}
				}
			}
			catch{}

			rd.Close();
			con.Close();
		}
		// 选择多列
		public static void GetArrayList(ArrayList array1, ArrayList array2, string sql)
		{
			// Keeps both lists index-aligned. A row where either column fails GetString, such as a
			// NULL, is skipped whole, so array1[i] and array2[i] always come from the same row.
			// Unlike the single-column form, duplicates are kept.
			array1.Clear();
			array2.Clear();
			OleDbConnection con = ConnectDB();
			OleDbCommand com = new OleDbCommand(sql, con);
			OleDbDataReader rd = com.ExecuteReader();
			try
			{
				while (rd.Read())
				{
					string s1 = null;
					string s2 = null;
					try
					{
						s1 = rd.GetString(0);
						s2 = rd.GetString(1);
					}
					catch
					{
						continue;
					}
					if ((s1 == "")||(s1 == null)) s1 = "无";
					if ((s2 == "")||(s2 == null)) s2 = "无";
					array1.Add(s1);
					array2.Add(s2);
				}
			}
			catch{}

			rd.Close();
			con.Close();
		}

		/// <summary>
		/// Three-column form with the same whole-row skip, so the three lists stay aligned.
		/// </summary>
		public static void GetArrayList(ArrayList array1, ArrayList array2,ArrayList array3, string sql)
		{
			array1.Clear();
			array2.Clear();
			array3.Clear();
			OleDbConnection con = ConnectDB();
			OleDbCommand com = new OleDbCommand(sql, con);
			OleDbDataReader rd = com.ExecuteReader();
			try
			{
				while (rd.Read())
				{
					string s1 = null;
					string s2 = null;
					string s3 = null;
					try
					{
						s1 = rd.GetString(0);
						s2 = rd.GetString(1);
						s3 = rd.GetString(2);
					}
					catch
					{
						continue;
					}
					if ((s1 == "")||(s1 == null)) s1 = "无";
					if ((s2 == "")||(s2 == null)) s2 = "无";
					if ((s3 == "")||(s3 == null)) s3 = "无";
					array1.Add(s1);
					array2.Add(s2);
					array3.Add(s3);
				}
			}
			catch{}

			rd.Close();
			con.Close();
		}

		/// <summary>
		/// Adds distinct first-column values as ListView items. Each row is compared with every
		/// existing item's text, so the cost grows with the square of the row count. A value that
		/// fails GetString ends reading through the outer catch, and the items already added stay.
		/// </summary>
		public static void FillListView(ListView box, string sql)
		{
			box.Items.Clear();
			OleDbConnection conn = ConnectDB();
			OleDbCommand com = new OleDbCommand(sql, conn);
			OleDbDataReader r = com.ExecuteReader();
			try 
			{
				while(r.Read())
				{
					bool bExist = false;
					for (int iCount = 0; iCount < box.Items.Count; iCount++)
						if (box.Items[iCount].Text == r.GetString(0))
						{
							bExist = true;
							break;
						}
					if (bExist) continue;

					ListViewItem lvi = box.Items.Add(r.GetString(0));
					if (box.CheckBoxes)
						lvi.Checked = false;
				}
			}
			catch{}
			r.Close();
			conn.Close();
		}
		/// <summary>
		/// All queries share one connection and feed one ListView, with duplicates removed across
		/// queries. Each reader is closed before the next ExecuteReader, because an ADO.NET
		/// connection allows only one open reader at a time.
		/// </summary>
		public static void FillListView(ListView box, ArrayList sqlList)
		{
		
			box.Items.Clear();

			OleDbConnection conn = ConnectDB();

			foreach(string sSql in sqlList)
			{
				OleDbCommand com = new OleDbCommand(sSql, conn);
				OleDbDataReader r = com.ExecuteReader();
				try 
				{
					while(r.Read())
					{
						bool bExist = false;
						for (int iCount = 0; iCount < box.Items.Count; iCount++)
							if (box.Items[iCount].Text == r.GetString(0))
							{
								bExist = true;
								break;
							}
						if (bExist) continue;

						ListViewItem lvi = box.Items.Add(r.GetString(0));
						if (box.CheckBoxes)
							lvi.Checked = false;
					}
				}
				catch{}
				r.Close();
			

			}
			conn.Close();
		}
		
		/// <summary>
		/// Maps column 0 to column 1. Rows with an empty key are skipped, and a repeated key keeps
		/// the value from the last row because the indexer overwrites it.
		/// </summary>
		public static void FillHashTable(Hashtable h, string sql)
		{
			h.Clear();
			OleDbConnection conn = ConnectDB();

				OleDbCommand com = new OleDbCommand(sql, conn);
				OleDbDataReader r = com.ExecuteReader();
				try 
				{
					while(r.Read())
					{
						string sCode = GetRecorderString(r,0);
						if (sCode == "") continue;
						h[sCode] = GetRecorderString(r,1);
					}
				}
				catch{}
				r.Close();
				conn.Close();
		}

		/// <summary>
		/// Appends each row's value to the element at the same position: row 0 extends alFs[0], row
		/// 1 extends alFs[1]. The list is not cleared, so it must already hold one element per row.
		/// An extra row throws and ends reading through the empty catch.
		/// </summary>
		public static void FillArrayList(ArrayList alFs, string sql)
		{
			int i = 0;
			OleDbConnection conn = ConnectDB();
			OleDbCommand com = new OleDbCommand(sql, conn);
			OleDbDataReader r = com.ExecuteReader();
			try 
			{
				while(r.Read())
				{
					alFs[i]  = alFs[i] + r.GetString(0);
					i = i + 1;
				}
			}
			catch{}
			r.Close();
			conn.Close();


		}

		/// <summary>
		/// Appends without clearing, and keeps empty values. On an OleDbException from the command
		/// or a read, it records the message and the SQL in m_strLastErr and returns false.
		/// </summary>
		public static bool FillArrayList1(ArrayList alFs, string sql)
		{
			
			OleDbConnection conn = ConnectDB();
			OleDbCommand com = new OleDbCommand(sql, conn);
			OleDbDataReader r = null;
			try 
			{
				r =  com.ExecuteReader();
				while(r.Read())
				{
					alFs.Add(GetRecorderString(r,0));
				}
			}catch(OleDbException E)
			{
				m_strLastErr = E.Message + "&&" + sql;
				conn.Close();
				return false;
			}
			r.Close();
			conn.Close();
			return true;

		}

		/// <summary>
		/// The caller owns conn: it is used as is and left open, and only the reader is closed.
		/// Empty values are skipped.
		/// </summary>
		public static void FillArrayList1(ArrayList alFs, string sql,System.Data.OleDb.OleDbConnection conn )
		{
			
			OleDbCommand com = new OleDbCommand(sql, conn);
			OleDbDataReader r =  com.ExecuteReader();
			try 
			{
				
				while(r.Read())
				{
					string s = GetRecorderString(r,0);
					if (s != "")
						alFs.Add(s);
				}
			}catch
			{
			}
			r.Close();
		}


		/// <summary>
		/// Appends without clearing and without removing duplicates.
		/// </summary>
		public static void FillArray(ArrayList box, string sql)
		{
		
		
			OleDbConnection conn = ConnectDB();

			OleDbCommand com = new OleDbCommand(sql, conn);
			OleDbDataReader r = com.ExecuteReader();
			try 
			{
				while(r.Read())
				{
					box.Add(r.GetString(0));
				}
			}
			catch{}
			r.Close();

			conn.Close();
		}
		/// <summary>
		/// Takes 6 characters starting after a 2-character prefix plus zt. For example, with zt
		/// "AB" the value "tbAB202401_x" gives Substring(4,6) = "202401". A value that is too short
		/// throws and ends reading.
		/// </summary>
		public static void FillArray(ArrayList box, string sql,string zt)
		{
		
		
			OleDbConnection conn = ConnectDB();

			OleDbCommand com = new OleDbCommand(sql, conn);
			OleDbDataReader r = com.ExecuteReader();
			try 
			{
				while(r.Read())
				{
					string s =  r.GetString(0);
					s = s.Substring(2+zt.Length,6);
					if(box.IndexOf(s) == -1)
						box.Add(s);
				}
			}
			catch{}
			r.Close();

			conn.Close();
		}
		
		/// <summary>
		/// Opens a connection only when the caller passes null, so one connection can be reused
		/// across calls. A CommandTimeout of 0 lets the command wait without limit. The open reader
		/// goes back to the caller, who must close it and the connection. On an OleDbException,
		/// reader is set to null and m_strLastErr records the message and the SQL.
		/// </summary>
		public static void GetReaders(string sql, ref OleDbConnection m_conn, ref OleDbDataReader reader)
		{
			if (m_conn == null)
				m_conn = ConnectDB();

			OleDbCommand com = new OleDbCommand(sql, m_conn);
            com.CommandTimeout = 0;
            try
			{
				reader =  com.ExecuteReader();
			}
            catch (OleDbException E)
			{
				m_strLastErr = E.Message + "&&" + sql;
				reader = null;
			}
		}

		/// <summary>
		/// Reads only the first row into an upper-cased column-name → raw value map, DBNull
		/// included. With no rows, the Hashtable comes back empty.
		/// </summary>
		public static Hashtable GetDataRow_ht(string sql)
		{
			Hashtable h = new Hashtable();
			OleDbConnection conn = ConnectDB();
			OleDbCommand com = new OleDbCommand(sql, conn);
			OleDbDataReader r =  com.ExecuteReader();
			try 
			{
				if (r.Read())
				{
					for (int i=0; i<r.FieldCount; i++)
						h[r.GetName(i).ToUpper()] = r.GetValue(i);
				}
			}
			catch{}
			r.Close();
			conn.Close();
			return h;
		}
		
		/// <summary>
		/// Returns the current-date function text for SQL Server or Oracle, and an empty string for
		/// any other m_iDBType.
		/// </summary>
		public static string GetDateSql()
		{
			if (m_iDBType == SQLSVR)
				return "GETDATE()";
			else if (m_iDBType == ORACLE)
				return "sysdate";
			else return "";
		}

		/// <summary>
		/// Fills a BGDYSX from the first five columns of each row, so the SELECT must list DYBH,
		/// DYSX, HLFX, BM and MC in that order.
		/// </summary>
		public static void GetBGSX(ArrayList array, string sql)
		{
			array.Clear();
			OleDbConnection con = ConnectDB();
			OleDbCommand com = new OleDbCommand(sql, con);
			OleDbDataReader rd = com.ExecuteReader();
			try
			{
				while (rd.Read())
				{
					BGDYSX dysx = new BGDYSX();
					dysx.DYBH = GetRecorderString(rd, 0);
					dysx.DYSX = GetRecorderString(rd, 1);
					dysx.HLFX = GetRecorderString(rd, 2);
					dysx.BM   = GetRecorderString(rd, 3);
					dysx.MC   = GetRecorderString(rd, 4);
					array.Add(dysx);
				}
			}
			catch{}

			rd.Close();
			con.Close();
		}

		/// <summary>
		///该函数得到数据库中根据sql语句读出来是表格
		/// </summary>
		/// <returns>返回查询得到的表格</returns>
		public static System.Data.DataTable GetTable(string strSQL)
		{
			// A failed Fill is only shown in a message box. The name lookup on Tables then returns
			// null if the table was never created, so callers may get null.
			OleDbConnection conn = Global.ConnectDB();
			
			DataSet	dset = new DataSet();
			
			OleDbCommand CMD = conn.CreateCommand();
			
			OleDbDataAdapter FromDateset=new OleDbDataAdapter();
			FromDateset.SelectCommand=CMD;
			CMD.CommandText=strSQL;

			try
			{
				FromDateset.Fill(dset, "table");								
			}
			catch(Exception Ex)
			{
				MessageBox.Show(Ex.Message);
			}
			conn.Close();
				
			return dset.Tables["table"];		
		}

		#region 数据表结构更新update.cfg
		/// <summary>
		/// 数据表结构更新update.cfg
		/// </summary>
		public static void UpdateDateBase()
		{
			// Records whether any command ran; only then can the stored version move forward.
			bool bCommand = false;
			
			// 读取版本号
			m_strVer = GetSingValue("select sj from tbyyjbxx where mc ='版本号'");
			// With no stored version, it starts at "1.0" and inserts that row.
			if (m_strVer == "")
			{
				m_strVer = "1.0";
				ExecuteSQL("insert into  tbYYJBXX (mc,sj) values('版本号','" + m_strVer + "') ");
			}
		

			ArrayList arrZt = new ArrayList();
			ArrayList arrTn = new ArrayList();

			string sGet = "";
			// The program name picks the table-name pattern, and Oracle lists tables through TAB
			// instead. For any other name, arrTn stays empty and no update commands run.
			if (m_strPrograme == "syvenex")
			{
				sGet = " select TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME LIKE 'tb%_bggl' order by TABLE_NAME";
				if (m_iDBType == ORACLE)
					sGet = " select TNAME FROM tab WHERE TNAME LIKE 'tb%_bggl' order by TNAME";

				Global.FillArrayList1(arrTn,sGet);
			}
			else if (m_strPrograme == "凯唱直报报表")
			{
				sGet = " select TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME LIKE 'tb%_data' order by TABLE_NAME";
				if (m_iDBType == ORACLE)
					sGet = " select TNAME FROM tab WHERE TNAME LIKE 'tb%_data' order by TNAME";

				Global.FillArrayList1(arrTn,sGet);
			}
			else if (m_strPrograme == "凯唱供应室物料管理系统")
			{
				sGet = " select TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME LIKE 'tb%_DJ_QLD_ZB' order by TABLE_NAME";
				if (m_iDBType == ORACLE)
					sGet = " select TNAME FROM tab WHERE TNAME LIKE 'tb%_DJ_QLD_ZB' order by TNAME";

				Global.FillArrayList1(arrTn,sGet);
			}

			foreach(string sCell in arrTn)
			{
				// Table names are "tb" + code + "_" + suffix, so the code is what lies between
				// "tb" and the first underscore. Codes shorter than 6 characters are ignored.
				string sCellCode = sCell;
				sCellCode = sCellCode.Substring(2);
				sCellCode = sCellCode.Substring(0, sCellCode.IndexOf("_"));
				if (sCellCode.Length < 6) continue;
				arrZt.Add(sCellCode);
			}
			
			string curdir = System.AppDomain.CurrentDomain.BaseDirectory;
			string file_path = curdir + "\\update.cfg";
			
			// Without update.cfg, it returns before the progress form is shown and before any
			// version write-back.
			if(!System.IO.File.Exists(file_path)) return;
			
			formProgress = new FormProgressNew();
			formProgress.LoadData("正在进行数据表更新，请稍候……"); 
			formProgress.progressBar.Minimum = 0;
	
			formProgress.Refresh();
			
			System.IO.StreamReader reader = System.IO.File.OpenText(file_path);
			string sLine;
			string sVersion = "0";
			string sOldVersion = "0";
			// In update.cfg, a line containing VERSION starts a block, with its number after the
			// colon. A line that also contains END is skipped. Lines starting with "!" are
			// comments, except !CHANGEPWD and !ADDPY. All other lines are upper-cased before they
			// run.
			while((sLine = reader.ReadLine()) != null)
			{
				sLine = sLine.Trim();
				if (sLine == "")
				{
					continue;
				}

				if (sLine[0] == '!' && sLine.ToUpper() != "!CHANGEPWD" 
					&& sLine.ToUpper().IndexOf("!ADDPY") == -1)
				{
					continue;
				}

				sLine = sLine.ToUpper();


				if (sLine.IndexOf("VERSION") != -1 && sLine.IndexOf("END") != -1)
				{
					continue;
				}

				if (sLine.IndexOf("VERSION") != -1)
				{
					string [] sArr = sLine.Split(':');
					if(sArr.GetLength(0) <= 1)
					{
						continue;
					}
					sVersion = sArr[1];
					sVersion = sVersion.Trim();
					if ((sVersion == null)||(sVersion == "")) sVersion = "0";

					continue;
				}

				// A line runs only when its block version is greater than the stored version by
				// more than 0.000001. For example, with stored "1.2", block "1.3" runs and block
				// "1.2" is skipped. Lines before any VERSION keep "0" and never run.
				if (float.Parse(sVersion) - float.Parse(m_strVer) > 0.000001)
				{
					sOldVersion = sVersion;
					
					formProgress.Show();

					
					
					// The last 6 characters of a unit code are the year (4) and month (2); the
					// rest replaces %Z. For example, "001202401" gives %Z "001", %Y "2024" and %M
					// "01".
					foreach(string sCell in arrZt)
					{

						string sCellCode = sCell.Substring(0,sCell.Length-6);
						
						string year = sCell.Substring(sCell.Length-6,4);			
						string month = sCell.Substring(sCell.Length-6+4,2);
						string sCellCommand = sLine.Replace("%Z",sCellCode);
						sCellCommand = sCellCommand.Replace("%Y",year);
						sCellCommand = sCellCommand.Replace("%M",month);


						// sGet now holds the last command built. A command identical to the one
						// before is skipped, so a line without placeholders runs for the first
						// unit only.
						if (sGet == sCellCommand) 
							continue;
						else
							sGet = sCellCommand;
						// The format is "!ADDPY table key name", needing at least four
						// space-separated parts. It adds a py column, ignoring errors, then reads
						// key plus name and writes the name's spelling from GetChineseSpell into
						// py for each key.
						if (sCellCommand.IndexOf("!ADDPY") != -1)
						{
							ArrayList arrayPy = new ArrayList();
							ArrayList arrPy = new ArrayList();

							arrPy = SplitString(sCellCommand," ");

							if(arrPy.Count>=4)
							{
								string tablename = o2s(arrPy[1]);
								string keyName = o2s(arrPy[2]);
								string pyname = o2s(arrPy[3]);
								string cmdsql = " alter table "+tablename+" add py varchar(200) ";
									
								ExecuteSQL_noerr(cmdsql);

								cmdsql = " select "+keyName+"+'  '+"+pyname+" from "+tablename;
								arrayPy.Clear();
							
								Global.FillArrayList1(arrayPy,cmdsql);

								foreach(string temp in arrayPy)
								{
									string Code = GetCodeFromText(temp);
									pyname = GetChineseSpell(GetNameFromText(temp).Trim());
									cmdsql = " update "+tablename+" set py='"+pyname.Replace("'","''")+"' where "+keyName+"='"+Code.Replace("'","''")+"'";
									ExecuteSQL_noerr(cmdsql);
								}
							}
						}
						else
							ExecuteSQL_noerr(sCellCommand);
						bCommand = true;
					}
				}

			}
			reader.Close();
			
			// The version written back is the last block version found in the file, and only if it
			// is newer and a command ran; with no unit tables yet the blocks stay due.
			if(bCommand && float.Parse(sVersion) - float.Parse(m_strVer) > 0.000001)
				m_strVer = sVersion;

			formProgress.Close();
			formProgress.Dispose();
			// The version row is written even when m_strVer is unchanged.
			ExecuteSQL("UPDATE tbYYJBXX SET SJ = '" + m_strVer + "' WHERE MC = '版本号'");
		}
		#endregion


	}
}
