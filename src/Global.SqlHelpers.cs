/*
 * Wraps OLE DB access for the partial Global class: it opens connections, runs non-query
 * statements, reads a single scalar or row, and fills lists, hashtables and WinForms or DevExpress
 * combo and list boxes from query results. Many methods come in two forms. One opens its own
 * connection through ConnectDB() with strConnString and closes it at the end. The other uses a
 * connection the caller passes in and leaves it open. Shared static settings steer the error
 * paths: m_bWriteLog with m_sw_log gates WriteSQLlog, m_bShowError decides whether an
 * OleDbException reaches ShowSqlError's message box, and some overloads store failure text in
 * m_strLastErr. The GetRecorder* helpers turn column values into strings or numbers, and _T/_T_
 * rewrite SQL Server-style text when m_iDBType is ORACLE.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.Resources;
using System.Runtime.CompilerServices;

namespace VELRETRO
{
	public partial class Global
	{
		/// <summary>
		/// Replaces whatever the caller's variable holds with a freshly opened connection. On any
		/// exception, or if the connection is not Open afterwards, it sets the variable to null, so
		/// callers must test for null rather than catch.
		/// </summary>
		public static void ConnectDB(ref OleDbConnection conn,string connstr)
		{
			// The previous object is disposed before the variable is reassigned, so the caller's
			// old connection cannot be used after this call.
			if( conn != null ) conn.Dispose() ;
			try 
			{
				conn = new OleDbConnection(connstr);
				conn.Open();
				if (conn.State != ConnectionState.Open)
					conn = null;
			}
			catch
			{
				// A bad connection string or an unreachable server ends up here as well, so
				// nothing is thrown to the caller.
				conn = null;
			} 
		}
		//联接数据库
		public static OleDbConnection ConnectDB()
		{
			// The empty connection created here is only a placeholder: the ref overload disposes
			// it at once, and the result is either an open connection or null.
			OleDbConnection conn = new OleDbConnection() ;
			ConnectDB(ref conn,strConnString) ;
			return conn ;
		}

		//联接数据库
		public static OleDbConnection ConnectDB(string connstr)
		{
			OleDbConnection conn = new OleDbConnection() ;
			ConnectDB(ref conn,connstr) ;
			return conn ;
		}
		/// <summary>
		/// Returns the row count from ExecuteNonQuery, or -1 when an OleDbException occurs. The
		/// caller's connection is reopened if needed but is never closed here.
		/// </summary>
		public static int ExecuteSQL(string sql,OleDbConnection conn)
		{
			if (m_bWriteLog && m_sw_log != null)
				WriteSQLlog(sql); 
			int ret=-1;
			
			// A connection in the Broken state has to be closed before it can be opened again,
			// which is why Close comes before Open.
			if (conn.State != ConnectionState.Open) 
			{
				conn.Close();
				conn.Open();
			}      
			OleDbCommand cmd = new OleDbCommand(sql, conn);
			// A timeout of 0 makes the command wait without limit, so long DDL or bulk statements
			// are not cut off.
			cmd.CommandTimeout = 0;
			try
			{
				ret = cmd.ExecuteNonQuery();
			}
			catch (OleDbException e)
			{
				// With m_bShowError off, every failure returns -1 silently.
				if (!m_bShowError)   // 要求不弹框框
					return -1 ;
				
				// The match runs on the upper-cased text and tests substrings, so any statement
				// that contains one of these words anywhere (for example a column named
				// CREATEDATE) also skips the message box.
				sql= sql.ToUpper();
				if (sql.IndexOf("CREATE")!=-1 || sql.IndexOf("ALTER")!=-1 || sql.IndexOf("DROP")!=-1 ||
					sql.IndexOf("SP_ADDLINKEDSERVER") !=-1)
					ret = -1 ;   // 不弹框框
				else
				{
					ShowSqlError(e);
				}
			} 
			return ret;
		}
        /// <summary>
        /// Same flow as ExecuteSQL(sql, conn) except that an OleDbException always yields -1 with
        /// no message box; other exception types still propagate.
        /// </summary>
        public static  int ExecuteSQL_noerr(string sql,OleDbConnection conn)
        {
            if (m_bWriteLog && m_sw_log != null)
                WriteSQLlog(sql); 
            int ret=-1;
			
            if (conn.State != ConnectionState.Open) 
            {
                conn.Close();
                conn.Open();
            }      
            OleDbCommand cmd = new OleDbCommand(sql, conn);
            cmd.CommandTimeout = 0;
            try
            {
                ret = cmd.ExecuteNonQuery();
            }
            catch (OleDbException )
            {
                ret =-1;
            } 
            return ret;
        }
        /// <summary>
        /// Opens its own connection and reports only success or failure. It returns false when the
        /// connection cannot be opened or the statement raises an OleDbException, and in that case
        /// it stores "&lt;message&gt;&amp;&amp;&lt;sql&gt;" in m_strLastErr.
        /// </summary>
        public static  bool ExecuteSQL_noerr(string sql)
        {
            if (m_bWriteLog && m_sw_log != null)
                WriteSQLlog(sql); 
            bool ret=true;
            OleDbConnection conn = ConnectDB() ;
            if (conn==null)
                return false ;
            if (conn.State != ConnectionState.Open) 
            {
                conn.Close();
                conn.Open();
            }      
            OleDbCommand cmd = new OleDbCommand(sql, conn);
            cmd.CommandTimeout = 0;
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (OleDbException e)
            {
                ret =false;
                m_strLastErr = e.Message + "&&" + sql;
            } 
            // The catch block does not return, so the connection is closed on both the success and
            // the failure path.
            conn.Close();
            return ret;
        }
		/// <summary>
		/// Transaction variant: it always shows ShowSqlError on an OleDbException, regardless of
		/// m_bShowError or the DDL keyword filter, then returns -1.
		/// </summary>
		public static int ExecuteSQL(string sql,OleDbConnection conn, OleDbTransaction myTrans)
		{
			if (m_bWriteLog && m_sw_log != null)
				WriteSQLlog(sql); 
			int ret=-1;
			
			if (conn.State != ConnectionState.Open) 
			{
				conn.Close();
				conn.Open();
			}      
			OleDbCommand cmd = new OleDbCommand(sql, conn);
			cmd.CommandTimeout = 0;
			// When the connection has a pending local transaction, ADO.NET requires the command to
			// be enlisted in it; otherwise ExecuteNonQuery throws.
			cmd.Transaction = myTrans ;
			try
			{
				ret = cmd.ExecuteNonQuery();
			}
			catch (OleDbException e)
			{
				ShowSqlError(e);
				ret =-1;
			} 
			return ret;
		}

		//执行SQL语句
		public static int ExecuteSQL(string sql)
		{
			if (m_bWriteLog && m_sw_log != null)
				WriteSQLlog(sql); 
			int ret=-1;
			OleDbConnection conn =ConnectDB() ;
			if (conn==null)
				return -1 ;
			
			if (conn.State != ConnectionState.Open) 
			{
				conn.Close();
				conn.Open();
			}      
			OleDbCommand cmd = new OleDbCommand(sql, conn);
			cmd.CommandTimeout = 0;
			try
			{
				ret = cmd.ExecuteNonQuery();
				// ExecuteNonQuery returns -1 for statements that report no row count, such as DDL.
				// Mapping that to 0 keeps -1 as the failure signal only.
				if(ret == -1)
					ret = 0;
			}
			catch (OleDbException e)
			{
                // The error text is recorded before the m_bShowError check, so m_strLastErr is set
                // whether or not a box appears.
                m_strLastErr = e.Message + "&&" + sql;
				if (!m_bShowError)   // 要求不弹框框
				{
					// The connection is closed before the early return, because the shared Close
					// at the end is skipped on this path.
					conn.Close();
					return -1 ;
				}
				
				sql= sql.ToUpper();
				if (sql.IndexOf("CREATE")!=-1 || sql.IndexOf("ALTER")!=-1 || sql.IndexOf("DROP")!=-1 ||
					sql.IndexOf("SP_ADDLINKEDSERVER") !=-1)
					ret = -1 ;   // 不弹框框
				else
				{
					ShowSqlError(e);
				}
			} 
			conn.Close();
			return ret;
		}

		//执行SQL语句
		public static int ExecuteSQL(string sql,string item,string svalue)
		{
			if (m_bWriteLog && m_sw_log != null)
				WriteSQLlog(sql); 
			int ret=-1;
			OleDbConnection conn =ConnectDB() ;
			

			if (conn.State != ConnectionState.Open) 
			{
				conn.Close();
				conn.Open();
			}     
			
			OleDbCommand cmd = new OleDbCommand(sql, conn);
			cmd.CommandTimeout = 0;
			try
			{
				cmd.Parameters.Add(item,OleDbType.VarChar,svalue.Length).Value=svalue;
				ret = cmd.ExecuteNonQuery();
				
			}
			catch (OleDbException ) 
			{
				ret =-1;
			} 
			conn.Close();
			return ret;
		}

		/// <summary>
		/// 执行SQL语句
		/// </summary>
		/// <param name="sql"></param>
		/// <param name="conn"></param>
		/// <returns></returns>
		public static string GetSingValue(string sql , OleDbConnection conn)
		{
			if (m_bWriteLog && m_sw_log != null)
				WriteSQLlog(sql); 
			string str="";
			OleDbCommand cmd = new OleDbCommand(sql, conn);
			OleDbDataReader reader = null;
			try
			{
				reader = cmd.ExecuteReader(); 
				if (reader.Read())
				{
					str = GetRecorderString(reader,0);
				}
			} 
			catch (OleDbException e) 
			{
				if (!m_bShowError)   // 要求不弹框框
					return "" ;

				sql= sql.ToUpper();
				if (sql.IndexOf("CREATE")!=-1 || sql.IndexOf("ALTER")!=-1 || sql.IndexOf("DROP")!=-1 ||
					sql.IndexOf("SP_ADDLINKEDSERVER") !=-1)
					str = "" ;   // 不弹框框
				else
				{
					ShowSqlError(e);
					str ="";
				}
			} 
			finally
			{
				// Closing the reader frees the caller's connection for its next command.
				if ( reader != null )
					reader.Close(); 
			}
			return str;
		}
        // select a, b from tb  , 查a(多个用空格分隔)
        public static string GetMultiValue(string sql)
        {
            string str="";
            OleDbConnection conn = ConnectDB() ;
            OleDbCommand cmd = new OleDbCommand(sql, conn);
            OleDbDataReader reader = cmd.ExecuteReader(); 
            try
            {
                while (reader.Read())
                {
                    str = str +GetRecorderString(reader,0) + " " ;

                }
            } 
            catch
            {
                str ="";
            } 
            finally
            {
                reader.Close(); 
            }
            conn.Close();
            return str;
        }
		// 获取多值
		public static void GetMultiValue(string sql,ArrayList sa)
		{
			OleDbConnection conn = ConnectDB() ;
			OleDbCommand cmd = new OleDbCommand(sql, conn);
			OleDbDataReader reader = cmd.ExecuteReader(); 
			try
			{
				if (reader.Read())
				{
					for (int i=0;i<reader.FieldCount;i++)
						sa.Add(GetRecorderString( reader, i)) ;

				}
			} 
			catch
			{
				sa.Clear() ;
			} 
			finally
			{
				reader.Close(); 
			}
			conn.Close();
		}

		// 获取多值, 用已经打开的数据库连接
		public static void GetMultiValue(string sql,ArrayList sa,OleDbConnection m_conn)
		{
			OleDbCommand cmd = new OleDbCommand(sql, m_conn);
			OleDbDataReader reader = cmd.ExecuteReader(); 
			try
			{
				if (reader.Read())
				{
					for (int i=0;i<reader.FieldCount;i++)
						sa.Add(GetRecorderString( reader, i)) ;
				}
			} 
			catch
			{
				sa.Clear() ;
			} 
			finally
			{
				reader.Close(); 
			}
		}
		// 获取多值
		public static void GetMultiValue_Array(string sql,ArrayList sa)
		{
			OleDbConnection conn = ConnectDB() ;
			OleDbCommand cmd = new OleDbCommand(sql, conn);
			OleDbDataReader reader = cmd.ExecuteReader(); 
			try
			{
				while (reader.Read())
				{
					ArrayList list1 = new ArrayList() ;
					for (int i=0;i<reader.FieldCount;i++)
						list1.Add(GetRecorderString( reader, i)) ;
					sa.Add(list1);
				}
			} 
			catch
			{
				sa.Clear() ;
			} 
			finally
			{
				reader.Close(); 
			}
			conn.Close();
		}

		// 获取多值, 用已经打开的数据库连接
		public static void GetMultiValue_Array(string sql,ArrayList sa,OleDbConnection m_conn)
		{
			OleDbCommand cmd = new OleDbCommand(sql, m_conn);
			OleDbDataReader reader = cmd.ExecuteReader(); 
			try
			{
				while (reader.Read())
				{
					ArrayList list1 = new ArrayList() ;
					for (int i=0;i<reader.FieldCount;i++)
						list1.Add(GetRecorderString( reader, i)) ;
					sa.Add(list1);
				}
			} 
			catch
			{
				sa.Clear() ;
			} 
			finally
			{
				reader.Close(); 
			}
		}


		/// <summary>
		/// Maps column 0 to column 1 for each row. When a key repeats, the later row overwrites the
		/// earlier one, and NULL keys become "". An error clears the table.
		/// </summary>
		public static void GetMultiValue(string sql,Hashtable sa)
		{
			OleDbConnection conn = ConnectDB() ;
			OleDbCommand cmd = new OleDbCommand(sql, conn);
			OleDbDataReader reader = cmd.ExecuteReader(); 
			try
			{
				while (reader.Read())
				{
					sa[GetRecorderString( reader, 0)] = GetRecorderString( reader, 1);
				}
			} 
			catch
			{
				sa.Clear() ;
			} 
			finally
			{
				reader.Close(); 
			}
			conn.Close();
		}

		//执行SQL语句
		public static string GetSingValue(string sql)
		{
			if (m_bWriteLog && m_sw_log != null)
				WriteSQLlog(sql); 

			string str="";
			OleDbConnection conn =ConnectDB() ;

			OleDbDataReader reader=null;
			


			OleDbCommand cmd = null;
			try
			{
				cmd = new OleDbCommand(sql, conn);
				reader = cmd.ExecuteReader(); 

				if (reader.Read())
				{
					str = GetRecorderString(reader,0);
					
				}
			} 
			catch (OleDbException e) 
			{
				// The finally block closes only the reader, so the connection has to be closed
				// here before returning.
				if (!m_bShowError)   // 要求不弹框框
					{ conn.Close(); return "" ; }

				sql= sql.ToUpper();
				if (sql.IndexOf("CREATE")!=-1 || sql.IndexOf("ALTER")!=-1 || sql.IndexOf("DROP")!=-1 ||
					sql.IndexOf("SP_ADDLINKEDSERVER") !=-1)
					str = "" ;   // 不弹框框
				else
				{
					ShowSqlError(e);
					str ="";
				}
			} 
			finally
			{
				if ( reader != null )
					reader.Close(); 

			}
			conn.Close();

			return str;
		}

		//执行SQL语句
		public static double GetSingValueDouble(string sql)
		{
			if (m_bWriteLog && m_sw_log != null)
				WriteSQLlog(sql); 
			double aa=0;
			OleDbConnection conn =ConnectDB() ;
			OleDbDataReader reader =null;

			OleDbCommand cmd = null;
			try
			{
				cmd = new OleDbCommand(sql, conn);
				reader = cmd.ExecuteReader(); 
				if (reader.Read())
				{
					aa = GetRecorderDouble(reader,0);
				}
			} 
			catch (OleDbException e) 
			{
				if (!m_bShowError)   // 要求不弹框框
					{ conn.Close(); return 0 ; }

				sql= sql.ToUpper();
				if (sql.IndexOf("CREATE")!=-1 || sql.IndexOf("ALTER")!=-1 || sql.IndexOf("DROP")!=-1 ||
					sql.IndexOf("SP_ADDLINKEDSERVER") !=-1)
					aa = 0 ;   // 不弹框框
				else
				{
					ShowSqlError(e);
					aa=0;
				}
			} 
			finally
			{
				if ( reader != null )
					reader.Close(); 
			}
			conn.Close();
			return aa;
		}

		//执行SQL语句
		public static double GetSingValueDouble(string sql, OleDbConnection m_conn)
		{
			if (m_bWriteLog && m_sw_log != null)
				WriteSQLlog(sql); 
			double aa=0;
			// Unlike the int overload below, this one opens the caller's connection if it is not
			// already open.
			if( m_conn.State != ConnectionState.Open) 
				m_conn.Open() ;
			OleDbCommand cmd = null;
			OleDbDataReader reader =null;
			try
			{
				cmd = new OleDbCommand(sql, m_conn);
				reader = cmd.ExecuteReader(); 
				if (reader.Read())
				{
					aa = GetRecorderDouble(reader,0);
				}
			} 
			catch (OleDbException e) 
			{
				if (!m_bShowError)   // 要求不弹框框
					return 0 ;
				
				sql= sql.ToUpper();
				if (sql.IndexOf("CREATE")!=-1 || sql.IndexOf("ALTER")!=-1 || sql.IndexOf("DROP")!=-1 ||
					sql.IndexOf("SP_ADDLINKEDSERVER") !=-1)
					aa = 0 ;   // 不弹框框
				else
				{
					ShowSqlError(e);
					aa=0;
				}
			} 
			finally
			{
				if ( reader != null )
					reader.Close(); 
			}
			return aa;
		}

		//执行SQL语句
		public static int GetSingValueInt(string sql)
		{
			if (m_bWriteLog && m_sw_log != null)
				WriteSQLlog(sql); 
			int aa=0;
			OleDbConnection conn =ConnectDB() ;
			OleDbDataReader reader =null;

			OleDbCommand cmd = null;
			try
			{
				cmd = new OleDbCommand(sql, conn);
				reader = cmd.ExecuteReader(); 
				if (reader.Read())
				{
					aa = GetRecorderInt(reader,0);
				}
			} 
			catch (OleDbException e) 
			{
				if (!m_bShowError)   // 要求不弹框框
					{ conn.Close(); return 0 ; }

				sql= sql.ToUpper();
				if (sql.IndexOf("CREATE")!=-1 || sql.IndexOf("ALTER")!=-1 || sql.IndexOf("DROP")!=-1 ||
					sql.IndexOf("SP_ADDLINKEDSERVER") !=-1)
					aa = 0 ;   // 不弹框框
				else
				{
					ShowSqlError(e);
					aa=0;
				}
			} 
			finally
			{
				if ( reader != null )
					reader.Close(); 
			}
			conn.Close();
			return aa;
		}
		/// <summary>
		/// Runs on the caller's connection without opening it, so the connection must already be
		/// open.
		/// </summary>
		public static int GetSingValueInt(string sql,OleDbConnection m_conn)
		{
			if (m_bWriteLog && m_sw_log != null)
				WriteSQLlog(sql); 
			int aa=0;
			OleDbCommand cmd = null;
			OleDbDataReader reader =null;
			try
			{
				cmd = new OleDbCommand(sql, m_conn);
				reader = cmd.ExecuteReader(); 
				if (reader.Read())
				{
					aa = GetRecorderInt(reader,0);
				}
			} 
			catch (OleDbException e) 
			{
				if (!m_bShowError)   // 要求不弹框框
					return 0 ;

				sql= sql.ToUpper();
				if (sql.IndexOf("CREATE")!=-1 || sql.IndexOf("ALTER")!=-1 || sql.IndexOf("DROP")!=-1 ||
					sql.IndexOf("SP_ADDLINKEDSERVER") !=-1)
					aa = 0 ;   // 不弹框框
				else
				{
					ShowSqlError(e);
					aa=0;
				}
			} 
			finally
			{
				if ( reader != null )
					reader.Close(); 
			}
			return aa;
		}


		/// <summary>
		/// Chooses the getter by the column's .NET type name. Only String, Decimal, Double,
		/// DateTime and Int32 are converted; any other type, such as Int16 or Boolean, yields "",
		/// and so does NULL. Numbers and dates use the current culture's ToString format.
		/// </summary>
		public static string GetRecorderString(OleDbDataReader reader, int i)
		{
			if (reader.IsDBNull(i))
				return "";
			string sType = reader.GetFieldType(i).ToString();
			string str = "";
			if (sType == "System.String")
				str = reader.GetString(i);
			else if (sType == "System.Decimal")
				str = reader.GetDecimal(i).ToString();
			else if (sType == "System.Double")
				str = reader.GetDouble(i).ToString();
			else if (sType == "System.DateTime")
				str =reader.GetDateTime(i).ToString() ;
			else if (sType == "System.Int32")
				str =reader.GetInt32(i).ToString() ;
			return str;
		}

		/// <summary>
		/// Tries GetDouble first and falls back to GetDecimal when the column is a decimal, where
		/// GetDouble throws. NULL gives 0.
		/// </summary>
		public static double GetRecorderDouble(OleDbDataReader reader, int i)
		{
			if (reader.IsDBNull(i))
				return 0;
			double a = 0;
			try
			{
				a = reader.GetDouble(i) ;
			}
			catch
			{
				a = Convert.ToDouble(reader.GetDecimal(i)) ;
			}
			return a;
		}
		/// <summary>
		/// Rounds by formatting to a fixed number of decimals and parsing back; for example,
		/// 3.14159 with dot 2 becomes "3.14" and then 3.14. Both steps use the current culture, so
		/// the round trip matches.
		/// </summary>
		public static double GetRecorderDouble(OleDbDataReader reader, int i,int dot)
		{
			double a = 0;
			if (reader.IsDBNull(i))
				a = 0 ;
			else
			{
				try
				{
					a = reader.GetDouble(i) ;
				}
				catch
				{
					a = Convert.ToDouble(reader.GetDecimal(i)) ;
				}
			}
			return Convert.ToDouble(a.ToString("F"+dot.ToString()));
		}
		/// <summary>
		/// Reads an Int32 column directly; a decimal column is cast instead, which truncates toward
		/// zero, so 7.9 becomes 7. NULL gives 0.
		/// </summary>
		public static int GetRecorderInt(OleDbDataReader reader, int i)
		{
			if (reader.IsDBNull(i))
				return 0;
			try
			{
				return reader.GetInt32(i) ;
			}
			catch
			{
				return (int)reader.GetDecimal(i) ;
			}
		}

		//异常信息
		public static void ShowSqlError(OleDbException e)
		{
			string errText="";
			for (int i=0;i<e.Errors.Count;i++)
				errText+="Index #"+i+"\nMessage: "+e.Errors[i].Message +
					"\nSource: " + e.Errors[i].Source + "\n" ;
			MessageBox.Show(errText);
		}
		/// <summary>
		/// Fills the box with column 0 read by GetString, so that column must be a string. A
		/// non-string value throws inside the loop, and the empty catch keeps the items added up to
		/// that point.
		/// </summary>
		public static void FillComboBox(ComboBox box,string sql)
		{
			box.Items.Clear();
			OleDbConnection conn =ConnectDB() ;
			OleDbCommand cmd = new OleDbCommand(sql, conn);
			OleDbDataReader reader = cmd.ExecuteReader(); 
			try
			{
				while (reader.Read())
				{
					box.Items.Add(reader.GetString(0)) ;
				}
			}
			catch
			{
			}
			reader.Close();
			conn.Close();
		}

		/// <summary>
		/// For Oracle, upper-cases the text and replaces every '+' with '||', Oracle's
		/// concatenation operator, before applying the _T_ rewrites. Other database types get the
		/// string back unchanged, and null passes through.
		/// </summary>
		public static string _T(string s)
		{
			if( s==null ) return s ;
			if( m_iDBType==ORACLE  )
			{
				s = s.ToUpper();
				s = s.Replace("+","||") ;
				s = _T_(s);
			}
			return s;

		}
		/// <summary>
		/// For Oracle, rewrites upper-cased SQL Server syntax with plain text replacement: function
		/// names, the INFORMATION_SCHEMA.TABLES lookup, bracket quoting, SELECT ... INTO and simple
		/// CASE expressions. Other types get the text back unchanged.
		/// </summary>
		public static string _T_(string s)
		{
			if( s==null ) return s ;
			if( m_iDBType==ORACLE  )
			{
				s = s.ToUpper();
				s = s.Replace("ISNULL","NVL");
				s = s.Replace("SUBSTRING","SUBSTR");
				s = s.Replace("LEN","LENGTH");
				// Oracle treats '' as NULL, so empty literals become a single space.
				s = s.Replace("''","' '");
				s = s.Replace("0XFFFFFFFF","''") ;
				s = s.Replace("##","") ; 
				s = s.Replace("INFORMATION_SCHEMA.TABLES","tab");
				s = s.Replace("TABLE_NAME","tname");
				s = s.Replace("SUBSTRING","SUBSTR");
				s = s.Replace("CHARINDEX","INSTR");

				// Square-bracket identifiers become double-quoted identifiers.
				s = s.Replace("[","\"");
				s = s.Replace("]","\"");
				// Trimming lets the IndexOf("SELECT")==0 test recognise statements that had
				// leading whitespace.
				s = s.Trim() ;
				// select into 
				int idx1,idx2 ;
				string str1,str2,str3 ;
				// Example: "SELECT A,B INTO T1 FROM T" gives str1 " T1 ", str2 "SELECT A,B " and
				// str3 "FROM T", producing "create table  T1  as SELECT A,B FROM T".
				if (s.IndexOf("SELECT")==0)
				{
					idx1 = -1 ;
					idx2 = -1 ;
					idx1 = s.IndexOf("INTO") ;
					if (idx1 != -1)
					{
						idx2 = s.IndexOf("FROM") ;
						if (idx2 > idx1)	// 一样会有错, 不过没关系, 继续执行
						{
							str1 = s.Substring(idx1+4,idx2-idx1-4) ;
							str2 = s.Substring(0,idx1) ;
							str3 = s.Substring(idx2) ;
							s = "create table " + str1 + " as " + str2 + str3 ;
						}
					}
				}
				// case when a=1 then 1 else 0 end -> decode(a,1,1,0)
				while(s.IndexOf("CASE") != -1)
				{
					// WHEN and END are searched from the start of the whole string, not from CASE.
					// Each pass replaces one CASE, so the loop ends, and any shape it cannot parse
					// stops the loop with the rest left as it is.
					int i1 = s.IndexOf("CASE") ;
					int i2 = s.IndexOf("WHEN") ;
					int i3 = s.IndexOf("END") ;
					if( i2==-1 || i3==-1 || i2>=i3)
					{
						break ;
					}
					str1 = s.Substring(0,i1) ;
					str2 = s.Substring(i3+3) ;
					string str = s.Substring(i2+4,i3-i2-4) ;
					int j1 = str.IndexOf("THEN") ;
					if( j1==-1 )
					{
						break ;
					}
					string str_1 = str.Substring(0,j1) ;
					if( str_1.IndexOf("=")==-1 )
					{
						break ;
					}
               
					string str_11 = str_1.Substring(0,str_1.IndexOf("=")) ;
					string str_12 = str_1.Substring(str_1.IndexOf("=")+1) ;
					int j2 = str.IndexOf("ELSE") ;
					if( j2==-1 || j2<j1+4 )
					{
						break ;
					}
					string str_13 = str.Substring(j1+4,j2-j1-4) ;
					string str_2 = str.Substring(j2+4) ;
					// Example: "SELECT CASE WHEN A=1 THEN 1 ELSE 0 END FROM T" becomes "SELECT
					// decode( A,1 , 1 , 0 ) FROM T". Only the first WHEN and a single '='
					// condition are used.
					s = str1 +" decode(" + str_11 + "," + str_12 + "," + str_13 + "," + str_2 +")" + str2 ;
				}



        

			}
			return s;

		}

		/// <summary>
		/// Same as FillComboBox(box, sql) but runs on the caller's connection and leaves it open.
		/// </summary>
		public static void FillComboBox(ComboBox box,string sql,OleDbConnection conn)
		{
			box.Items.Clear();

			OleDbCommand cmd = new OleDbCommand(sql, conn);
			OleDbDataReader reader = cmd.ExecuteReader(); 
			try
			{
				while (reader.Read())
				{
					box.Items.Add(reader.GetString(0)) ;
				}
			}
			catch
			{
			}
			reader.Close();
		}
		/// <summary>
		/// DevExpress repository form: items go into box.Properties.Items, and the connection is
		/// opened and closed here.
		/// </summary>
		public static void FillComboBox(DevExpress.XtraEditors.Repository.RepositoryItemComboBox box,string sql)
		{
			box.Properties.Items.Clear();
			OleDbConnection conn =ConnectDB() ;
			OleDbCommand cmd = new OleDbCommand(sql, conn);
			OleDbDataReader reader = cmd.ExecuteReader(); 
			try
			{
				while (reader.Read())
				{
					box.Properties.Items.Add(reader.GetString(0)) ;
				}
			}
			catch
			{
			}
			reader.Close();
			conn.Close();
		}



		/// <summary>
		/// Lists the six characters that follow "tb" plus m_strZT in table names matching
		/// 'tb&lt;zt&gt;%_rwxx'; for example, with zt "01", the table "tb01ABCDEF_rwxx" gives
		/// "ABCDEF", because the substring starts at 3+len('01')=5. QuoteLiteral doubles any quote
		/// in zt so it stays inside the SQL literal.
		/// </summary>
		public static void FillComboBox_kjq( DevExpress.XtraEditors.Repository.RepositoryItemComboBox box)
		{
			string zt = QuoteLiteral(m_strZT) ;
			string sql = "SELECT substring(TABLE_NAME,3+len('"+zt+"'),6)  FROM INFORMATION_SCHEMA.TABLES "+
				" WHERE TABLE_NAME LIKE 'tb"+zt+"%_rwxx'" ;
			box.Properties.Items.Clear();
			OleDbConnection conn =ConnectDB() ;
			OleDbCommand cmd = new OleDbCommand(sql, conn);
			OleDbDataReader reader = cmd.ExecuteReader(); 
			try
			{
				while (reader.Read())
				{
					box.Properties.Items.Add(reader.GetString(0)) ;
				}
			}
			catch
			{
			}
			reader.Close();
			conn.Close();
		}

        /// <summary>
        /// Same query and filling as the repository overload, for a ComboBoxEdit control.
        /// </summary>
        public static void FillComboBox_kjq(DevExpress.XtraEditors.ComboBoxEdit box)
        {
            string zt = QuoteLiteral(m_strZT) ;
            string sql = "SELECT substring(TABLE_NAME,3+len('"+zt+"'),6)  FROM INFORMATION_SCHEMA.TABLES "+
                " WHERE TABLE_NAME LIKE 'tb"+zt+"%_rwxx'" ;
            box.Properties.Items.Clear();
            OleDbConnection conn =ConnectDB() ;
            OleDbCommand cmd = new OleDbCommand(sql, conn);
            OleDbDataReader reader = cmd.ExecuteReader(); 
            try
            {
                while (reader.Read())
                {
                    box.Properties.Items.Add(reader.GetString(0)) ;
                }
            }
            catch
            {
            }
            reader.Close();
            conn.Close();
        }

		/// <summary>
		/// Hands m_strZT and a fresh connection to the three-argument overload, then closes that
		/// connection.
		/// </summary>
		public static void FillComboBox_kjq( System.Windows.Forms.ComboBox box)
		{
			string zt = QuoteLiteral(m_strZT) ;
			string sql = "SELECT substring(TABLE_NAME,3+len('"+zt+"'),6)  FROM INFORMATION_SCHEMA.TABLES "+
				" WHERE TABLE_NAME LIKE 'tb"+zt+"%_rwxx'" ;
			box.Items.Clear();
			OleDbConnection conn =ConnectDB() ;
			FillComboBox_kjq(box,m_strZT,conn) ;
			conn.Close();
		}
		/// <summary>
		/// Same table-name pattern with the suffix taken from tb instead of rwxx, quoted with
		/// QuoteLiteral. sa is cleared before FillArrayList1 fills it.
		/// </summary>
		public static void FillArray_kjq( ArrayList sa,string tb)
		{
			string zt = QuoteLiteral(m_strZT) ;
			string sql = "SELECT substring(TABLE_NAME,3+len('"+zt+"'),6)  FROM INFORMATION_SCHEMA.TABLES "+
				" WHERE TABLE_NAME LIKE 'tb"+zt+"%_"+QuoteLiteral(tb)+"'" ;
			sa.Clear() ;
			FillArrayList1(sa,sql);
		}
		// 使用已经打开的数据库连接
		public static void FillComboBox_kjq( System.Windows.Forms.ComboBox box,string zt,OleDbConnection m_conn)
		{
			string szt = QuoteLiteral(zt) ;
			string sql = "SELECT substring(TABLE_NAME,3+len('"+szt+"'),6)  FROM INFORMATION_SCHEMA.TABLES "+
				" WHERE TABLE_NAME LIKE 'tb"+szt+"%_rwxx'" ;
			box.Items.Clear();
			OleDbCommand cmd = new OleDbCommand(sql, m_conn);
			OleDbDataReader reader = cmd.ExecuteReader(); 
			try
			{
				while (reader.Read())
				{
					box.Items.Add(reader.GetString(0)) ;
				}
			}
			catch
			{
			}
			reader.Close();
		}
		// 使用已经打开的数据库连接
		public static void FillListBox_kjq( System.Windows.Forms.ListBox box,string zt,OleDbConnection m_conn)
		{
			ArrayList sa = GetKJQ(zt,m_conn) ;
			box.Items.Clear();
			foreach (string s in sa)
				box.Items.Add( s );
		}
		/// <summary>
		/// Doubles single quotes so the value can sit inside a '...' literal; for example, a'b
		/// becomes a''b. null is returned unchanged.
		/// </summary>
		private static string QuoteLiteral(string s)
		{
			return s == null ? s : s.Replace("'","''") ;
		}
		/// <summary>
		/// Builds the rwxx table-name query for zt and returns whatever FillArrayList1 puts into a
		/// new list.
		/// </summary>
		public static ArrayList GetKJQ(string zt,OleDbConnection m_conn)
		{
			string szt = QuoteLiteral(zt) ;
			string sql = "SELECT substring(TABLE_NAME,3+len('"+szt+"'),6)  FROM INFORMATION_SCHEMA.TABLES "+
				" WHERE TABLE_NAME LIKE 'tb"+szt+"%_rwxx'" ;
			ArrayList sa = new ArrayList() ;
			FillArrayList1( sa,sql) ;
			return sa;
		}
		/// <summary>
		/// Connects to the master catalog through SQLOLEDB with the given server and credentials,
		/// and returns database names from sysdatabases in name order. When the connection fails,
		/// the list comes back empty.
		/// </summary>
		public static ArrayList GetDBs(string server,string usr,string pass)
		{
			ArrayList sa = new ArrayList() ;
			string conn1 = "Provider=SQLOLEDB;Data Source=" + server + ";Initial Catalog=master;User ID=" + usr + ";Password=" + pass ;

			OleDbConnection oleDbConnection1 = ConnectDB(conn1) ;
			if(oleDbConnection1==null)
				return sa;

			string sql2 = " select name from sysdatabases order by name " ;
			FillArrayList1(sa,sql2,oleDbConnection1) ;
			oleDbConnection1.Close() ;

			return sa;
		}


		// 填充拼音控件
		//对拼音码进行检索
		public static void FillComboBoxPY(DevExpress.XtraEditors.Repository.RepositoryItemComboBox box,string sql)
		{
			box.Items.Clear();
			string py=null;
			OleDbConnection conn =ConnectDB() ;
			OleDbCommand cmd = new OleDbCommand(sql, conn);
			OleDbDataReader reader = cmd.ExecuteReader(); 
			try
			{
				while (reader.Read())
				{
					py=GetChineseSpell(reader.GetString(1));
					box.Items.Add(py+"__"+reader.GetString(0)) ;

				}
			}
			catch
			{
			}
			reader.Close();
			conn.Close();
		}

		/// <summary>
		/// Uses GetRecorderString, so non-string columns in the handled types are shown as text
		/// instead of stopping the fill.
		/// </summary>
		public static void FillListBox(System.Windows.Forms.ListBox box,string sql)
		{
			box.Items.Clear();
			OleDbConnection conn =ConnectDB() ;
			OleDbCommand cmd = new OleDbCommand(sql, conn);
			OleDbDataReader reader = cmd.ExecuteReader(); 
			try
			{
				while (reader.Read())
				{
					box.Items.Add(GetRecorderString(reader,0)) ;
				}
			}
			catch
			{
			}
			reader.Close();
			conn.Close();
		}

		/// <summary>
		/// Same as FillListBox(box, sql) on the caller's connection, which stays open.
		/// </summary>
		public static void FillListBox(System.Windows.Forms.ListBox box,string sql,OleDbConnection conn)
		{
			box.Items.Clear();
			
			OleDbCommand cmd = new OleDbCommand(sql, conn);
			OleDbDataReader reader = cmd.ExecuteReader(); 
			try
			{
				while (reader.Read())
				{
					box.Items.Add(GetRecorderString(reader,0)) ;
				}
			}
			catch
			{
			}
			reader.Close();
		}
		/// <summary>
		/// For each row, appends column 1 as a quoted literal to sqlbool and runs it through
		/// GetSingValue, which opens a second connection while the outer reader is still open. A
		/// non-empty result prefixes the item with "+", otherwise with a space; for example, column
		/// 1 a'b gives sqlbool + "'a''b'".
		/// </summary>
		public static void FillListBoxWithPlus(System.Windows.Forms.ListBox box,string sql,string sqlbool)
		{
			box.Items.Clear();
			OleDbConnection conn =ConnectDB() ;
			OleDbCommand cmd = new OleDbCommand(sql, conn);
			OleDbDataReader reader = cmd.ExecuteReader(); 
			try
			{
				while (reader.Read())
				{
					string str = " ";
					if( GetSingValue(sqlbool + "'" + GetRecorderString(reader,1).Replace("'","''") + "'" ) !="" )
						str = "+";

					box.Items.Add(str + GetRecorderString(reader,0)) ;
				}
			}
			catch
			{
			}
			reader.Close();
			conn.Close();
		}
		/// <summary>
		/// With sqlbool null, every row's column 0 is listed. Otherwise sqlbool is an upper-cased
		/// filter, and a row is kept when GetChineseSpell of column 1 contains it or, failing that,
		/// when column 0 contains it.
		/// </summary>
		public static void FillListBoxWithPY(System.Windows.Forms.ListBox box,string sql,string sqlbool)
		{
			box.Items.Clear();
			OleDbConnection conn =ConnectDB() ;
			
			OleDbCommand cmd = new OleDbCommand(sql, conn);
			OleDbDataReader reader = cmd.ExecuteReader(); 
			try
			{
				while (reader.Read())
				{
					if (sqlbool == null )
					{
						box.Items.Add(GetRecorderString(reader,0)) ;
					}
					else
					{
						sqlbool=sqlbool.ToUpper();
						string str=GetRecorderString(reader,1);
						str=GetChineseSpell(str);
						if( str.IndexOf(sqlbool)!=-1 )
							box.Items.Add(GetRecorderString(reader,0)) ;
						else
						{
							str=GetRecorderString(reader,0) ;
							// The fallback compares the upper-cased filter with column 0 as
							// stored, so lower-case text in column 0 does not match.
							if (str.IndexOf(sqlbool)!=-1 )
							{
								box.Items.Add(GetRecorderString(reader,0)) ;
							}
						}

					}
				}
			}
			catch
			{
			}
			reader.Close();
			conn.Close();
		}		
	}
}
