/*
 * Keeps the program's shared settings in static fields and provides database helpers plus the
 * cost-allocation run and its undo routines. The settings include database type, connection parts,
 * login, account set, date range and current scheme. The helpers check whether tables exist by
 * querying INFORMATION_SCHEMA (or Oracle's tab view), move files into and out of BLOB columns,
 * export query results to text, and write group totals into zs. ProcessZC_FB_CB checks
 * registration, rebuilds the str_rt_* work tables, and runs the Y, K and R steps for each item. It
 * then copies the results and sets sfcl to 1. The ProcessZC_DEL_* routines reverse this by
 * resetting sfcl and flags and deleting result rows by bgly. Callers set str_zc and str_zc_lx
 * first, because GetTableName() runs after them and the type string is used in the filters.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using ICSharpCode.SharpZipLib.Zip ;
using System.Management;
using DevExpress.XtraGrid.Columns;
using Microsoft.Office.Interop.Owc11;
using DevExpress.XtraGrid.Views.Layout;
using DevExpress.XtraEditors.Repository;


namespace VELRETRO
{
	public partial class Global
	{
        #region 定义变量
        /// <summary>
        /// 变量声明
        /// </summary>
		public static int m_iDBType;
        public static string strConnString;
        public static string m_strServer;
        public static string m_strDataBase;
        /// <summary>
        /// 登陆日志类型
        /// </summary>
        public static string m_strLogType;

        public static string m_strUser;
        public static string m_strPWD;
        public static string m_strVer;
        /// <summary>
        /// 账套
        /// </summary>
        public static string m_strZT;
        public static string m_strDate;
        /// <summary>
        /// 开始日期
        /// </summary>
        public static string m_strDateD;
        /// <summary>
        /// 结束日期
        /// </summary>
        public static string m_strDateB;
        public static string m_strHSType;
        /// <summary>
        /// 操作员
        /// </summary>
        public static string m_strOperator;
        /// <summary>
        /// 支出项目来源HIS
        /// </summary>
        public static bool m_bZRZX_is_HIS;
        public static bool m_bSRXM_is_HIS;
        public static bool m_bZCXM_is_HIS;
        /// <summary>
        /// 人员数据来源HIS
        /// </summary>
        public static bool m_bRYJS_is_HIS;
        /// <summary>
        /// 服务器端支持小数据量计算（当数据库和程序在一台机器上，且小于10000条记录时用）
        /// </summary>
        public static int m_iXSJD;

		public static Worksheet m_wk;
		public static string str_ys_zrzx;
		public static string str_ys_yszb ;
		public static string str_ys_yszbdy ;
		public static string str_ys_gkksdef ;
		public static string str_ys_zxxm ;
		public static string str_ys_bggl ;
		public static string str_ys_bgxx ;
		public static string str_ys_tables ;
		public static string str_ys_bgdysx ;
		public static string str_ys_bbqx ;
		public static string str_ys_data_k ;
		public static string str_ys_data_r ;
		/// <summary>
		/// 数据库类型（m_iDBType 的取值）
		/// </summary>
		public const int SQLSVR = 0, ORACLE = 1, SYBASEASE = 2;
		/// <summary>
		/// 程序名称（注册表根键）
		/// </summary>
		public static string m_strPrograme;
		public static string strUserName, strUserCode;
		/// <summary>
		/// SQL出错时是否提示、是否写日志
		/// </summary>
		public static bool m_bShowError, m_bWriteLog;
		public static System.IO.StreamWriter m_sw_log;
		public static string m_strLastErr;
		/// <summary>
		/// 当前分配方案（zc_bh）及类型（支出/收入）
		/// </summary>
		public static string str_zc, str_zc_lx, m_strFpyjZCLX;
		public static bool m_bYPFT, m_bKNZY, m_bError, m_bsr_zrzx;
		public static Hashtable m_htFPYJ_lx = new Hashtable();
		public static Hashtable htZRZX_ZL = new Hashtable();
		/// <summary>
		/// These two names start with fixed values, while most string fields here stay null until
		/// assigned elsewhere.
		/// </summary>
		public static string m_strTT_zy = "tb_temp_ry_zy", m_strTT_mz = "tb_temp_ry_mz";
		public static Object[] m_myMenu;
		/// <summary>
		/// Starts as null; nothing in this file assigns it.
		/// </summary>
		internal static VELRETRO.FormProgressNew formProgress=null;
		/// <summary>
		/// Win32 SendARP from iphlpapi.dll. It writes the hardware address for DestIP into pMacAddr
		/// and sets PhyAddrLen to the number of bytes written. ExactSpelling stops the runtime from
		/// trying A/W suffixed names.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("iphlpapi.dll", ExactSpelling = true)]
		public static extern int SendARP(Int32 DestIP,Int32 SrcIP,[System.Runtime.InteropServices.Out]byte[] pMacAddr,ref   Int32 PhyAddrLen);

		#endregion

        #region 表操作函数 

        /// <summary>
        /// 判断关联BGLY表是否存在。
        /// 参见 [IsTableExist( string table )重载函数]
        /// </summary>
        /// <param name="table"> </param>
        /// <param name="conn"> </param>
        /// <returns> <c>true</c> 如果 存在的话；否则 <c>false</c></returns>
		public static bool IsTableExist (string table, OleDbConnection  conn )
		{
			// Any count above zero counts as present. The name is matched with LIKE, so '_' and
			// '%' in the argument act as wildcards; for example, "tb_1" also matches "tbx1".
			if (GetTableCount(table,conn)>0)
				return true;
			else
				return false;
		}
        /// <summary>
        /// 判断关联BGLY表是否存在。
        /// 参见 [IsTableExist( string table )重载函数]
        /// </summary>
        /// <param name="table"> </param>
        /// <returns> <c>true</c> 如果存在的话；否则 <c>false</c></returns>
        public static bool IsTableExist(string table)
        {
            // Opens a private connection only for this check and closes it before returning the
            // result.
            OleDbConnection conn = ConnectDB();
            bool b = IsTableExist(table, conn);
            conn.Close();
            return b;
        }

		/// <summary>
        /// 取得名称匹配的表的个数。
		/// </summary>
		/// <param name="stable"> 表名 </param>
		/// <param name="conn"> 数据库连接 </param>
		/// <returns></returns>
		public static int GetTableCount(string stable,OleDbConnection conn)
		{    
			  // The default query uses INFORMATION_SCHEMA, which SQL Server and similar servers
			  // provide. The name is escaped with QuoteSqlText so an embedded quote cannot end the
			  // literal.
			  string  strsql=" Select count(*) from  INFORMATION_SCHEMA.TABLES where table_Name like '"+QuoteSqlText(stable)+"'";
			  // Oracle has no INFORMATION_SCHEMA here, so the tab view is used, and both sides are
			  // lowered so the match ignores case.
			  if (m_iDBType==ORACLE)
				  strsql=" select  count(*) from tab where lower(tname) like lower('" + QuoteSqlText(stable) + "')";
			  int iT=GetSingValueInt(strsql,conn);

			  return iT;
		}

		/// <summary>
		/// Same two queries as GetTableCount, but this one returns the matching names through
		/// FillArrayList1 into sa instead of a count.
		/// </summary>
		public static void GetTableNames(string stable,ArrayList sa)
		{    
			string  strsql=" Select table_Name from  INFORMATION_SCHEMA.TABLES where table_Name like '"+QuoteSqlText(stable)+"'";
			if (m_iDBType==ORACLE)
				strsql=" select  tname from tab where lower(tname) like lower('" + QuoteSqlText(stable) + "')";
			FillArrayList1(sa,strsql);
		}

		/// <summary>
		/// Convenience overload that opens its own connection and closes it after counting.
		/// </summary>
		public static int GetTableCount(string stable)
		{    
			OleDbConnection conn = ConnectDB();
			int iT=GetTableCount(stable,conn);
			conn.Close();
			return iT;
		}

		/// <summary>
		/// Doubles each single quote so a value can sit inside a '...' literal; for example, O'Hara
		/// becomes O''Hara. A null stays null, and concatenating null into a string adds nothing,
		/// so the literal becomes ''.
		/// </summary>
		private static string QuoteSqlText(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}
		#endregion
		#region 确立核算科目级别
		public static int GetKMJB(string kmdm,string sType)
		{
			// Returns the smallest jb, as an integer, among rows of type sType whose dm starts
			// with kmdm. The doubled '%%' works like a single '%' in LIKE, so kmdm "5101" matches
			// "5101" and "510101".
			string   strsql=" select min(cast(jb as int)) from "+str_t_kmdm;
			strsql=strsql+" where lb='"+QuoteSqlText(sType)+"' and dm like '"+QuoteSqlText(kmdm)+"%%'";

			return GetSingValueInt(strsql);
   		}
		#endregion
		#region 建立工作流程表

		/// <summary>
		/// 生成工作流程表。
		/// </summary>
		private static void CreateRandomTable()
		{
			// Dropping first lets the run repeat without "table already exists" errors from an
			// earlier run that did not finish.
			DropRandomTable();
	
			// The K work table is keyed on XMBM, BGLY, ZRZX and DateTime, so inserting a second
			// row with the same key fails.
			ExecuteSQL( " Create Table "+str_rt_K+"   (XMBM Varchar (50),XMNM varchar (50),ZRZX varchar(50),ZRZXNM varchar(50),DateTime Varchar(50),BGLY Varchar(50),YSSJ float, GDBL float,FPYJBL float,SJ float primary key (XMBM,BGLY,ZRZX,DateTime))");
			// For the "收入" type, str_rt_R has no primary key, so repeated rows are allowed.
			// Otherwise it is keyed on five columns including RYGH. str_rt_R100 never has a key.
			if (str_zc_lx=="收入")
			{
				ExecuteSQL( " Create Table "+str_rt_R+"   (XMBM Varchar (50),XMNM varchar (50),ZRZX varchar(50),ZRZXNM varchar(50),RYGH varchar(50),RYNM varchar(50),DateTime Varchar(50),BGLY Varchar(50),YSSJ float, GDBL float,FPYJBL float,SJ float )");
				ExecuteSQL( " Create Table "+str_rt_R100+"   (XMBM Varchar (50),XMNM varchar (50),ZRZX varchar(50),ZRZXNM varchar(50),RYGH varchar(50),RYNM varchar(50),DateTime Varchar(50),BGLY Varchar(50),YSSJ float, GDBL float,FPYJBL float,SJ float )");
			}
			else
			{
				ExecuteSQL( " Create Table "+str_rt_R+"   (XMBM Varchar (50),XMNM varchar (50),ZRZX varchar(50),ZRZXNM varchar(50),RYGH varchar(50),RYNM varchar(50),DateTime Varchar(50),BGLY Varchar(50),YSSJ float, GDBL float,FPYJBL float,SJ float  primary key (XMBM,BGLY,ZRZX,RYGH,DateTime))");
				ExecuteSQL( " Create Table "+str_rt_R100+"   (XMBM Varchar (50),XMNM varchar (50),ZRZX varchar(50),ZRZXNM varchar(50),RYGH varchar(50),RYNM varchar(50),DateTime Varchar(50),BGLY Varchar(50),YSSJ float, GDBL float,FPYJBL float,SJ float )");
			}

			// The fp tables carry xmbm, zrzx, fpyj, yssj and zs. These are the columns CalcuZS
			// groups on, sums and writes back to.
			ExecuteSQL( " Create Table "+str_rt_fpK+"   (XMBM Varchar (50),ZRZX varchar(50),                 FPYJ Varchar(50),YSSJ float, ZS float,FPYJBL float , sjly varchar(50) primary key (xmbm,ZRZX,FPYJ))");
			ExecuteSQL( " Create Table "+str_rt_fpR+"   (XMBM Varchar (50),ZRZX varchar(50),RYGH varchar(50),FPYJ varchar(50),YSSJ float, ZS float,FPYJBL float,  sjly varchar(50) primary key (xmbm,ZRZX,RYGH,FPYJ))");


			ExecuteSQL( " Create Table "+str_rt_K_FZ+"   (XMBM Varchar (50),XMNM varchar (50),ZRZX varchar(50),ZRZXNM varchar(50),DateTime Varchar(50),BGLY Varchar(50),YSSJ float, GDBL float,FPYJBL float,SJ float primary key (XMBM,ZRZX,DateTime,BGLY))");
			ExecuteSQL( " Create Table "+str_rt_R_FZ+"   (XMBM Varchar (50),XMNM varchar (50),ZRZX varchar(50),ZRZXNM varchar(50),RYGH varchar(50),RYNM varchar(50),DateTime Varchar(50),BGLY Varchar(50),YSSJ float, GDBL float,FPYJBL float,SJ float primary key (XMBM,ZRZX,RYGH,DateTime,BGLY))");


			ExecuteSQL( " Create Table "+str_rt_fpK_FZ+"   (XMBM Varchar (50),ZRZX varchar(50),                 FPYJ Varchar(50),YSSJ float, ZS float,FPYJBL float , sjly varchar(50) primary key (xmbm,ZRZX,FPYJ))");
			ExecuteSQL( " Create Table "+str_rt_fpR_FZ+"   (XMBM Varchar (50),ZRZX varchar(50),RYGH varchar(50),FPYJ varchar(50),YSSJ float, ZS float,FPYJBL float,  sjly varchar(50) primary key (xmbm,ZRZX,RYGH,FPYJ))");

			// The gzl tables keep only an sl amount per FPYJ, item and centre (and zrgr for the R
			// table).
			ExecuteSQL( " Create Table "+str_rt_fpK_gzl+"   (FPYJ Varchar (50),xmbm varchar(50),ZRZX varchar(50),   sl float  primary key (ZRZX,FPYJ,xmbm))");
			ExecuteSQL( " Create Table "+str_rt_fpR_gzl+"   (FPYJ Varchar (50),xmbm varchar(50),ZRZX varchar(50), zrgr varchar(50),  sl float  primary key (ZRZX,FPYJ,zrgr,xmbm))");

			ExecuteSQL( " Create Table "+str_rt_sr_K+"    (XMBM Varchar (50),XMNM varchar (50),ZRZX varchar(50),ZRZXNM varchar(50),DateTime Varchar(50),BGLY Varchar(50),YSSJ float, GDBL float,FPYJBL float,SJ float, ZY varchar(200), YWBH varchar(50) primary key (XMBM,BGLY,ZRZX,DateTime))");
			ExecuteSQL( " Create Table "+str_rt_sr_R+"   (XMBM Varchar (50),XMNM varchar (50),ZRZX varchar(50),ZRZXNM varchar(50),RYGH varchar(50),RYNM varchar(50),DateTime Varchar(50),BGLY Varchar(50),YSSJ float, GDBL float,FPYJBL float,SJ float, ZY varchar(200), YWBH varchar(50) primary key (XMBM,BGLY,ZRZX,RYGH,DateTime))");


			ExecuteSQL( " Create Table "+str_rt_zc_K+"   (XMBM Varchar (50),XMNM varchar (50),ZRZX varchar(50),ZRZXNM varchar(50),DateTime Varchar(50),BGLY Varchar(50),YSSJ float, GDBL float,FPYJBL float,SJ float, ZY varchar(200), YWBH varchar(50) primary key (XMBM,BGLY,ZRZX,DateTime))");
			// The widest work table. The cost and CL_ columns default to 0, and the undo routines
			// set them back to 0. XMLX is in the key, so one item can hold '支出', '辅助' and other
			// xmlx rows side by side.
			ExecuteSQL( " Create Table "+str_rt_zc_R+"   (XMBM Varchar (50),XMNM varchar (50),XMLX varchar(50),ZRZX varchar(50),ZRZXNM varchar(50),RYGH varchar(50),RYNM varchar(50),DateTime Varchar(50),BGLY Varchar(50),YSSJ float, GDBL float,FPYJBL float,SJ float default 0,FZCB_ZC_SJ float default 0,FZCB_FPYJBL float default 0,FZCB_ZR_SJ float default 0,KNZC_SJ float default 0,KNZR_FPYJBL float default 0,KNZR_SJ float  default 0, CL_FZCB int default 0,  CL_KNZY int default 0 ,  CL_PZ int default 0, ZY varchar(200), YWBH varchar(50) ,JJCB_ZC_SJ float ,JJCB_FPYJBL float ,JJCB_ZR_SJ float ,CL_JJCB int primary key (XMBM,XMLX,BGLY,ZRZX,RYGH,DateTime))");

			ExecuteSQL( " Create Table "+str_rt_fpxs_K+" (XMBM Varchar (50),xmlx varchar(50),ZRZX varchar(50),                 FPYJ Varchar(50),FPYJBL float , bgly varchar(50),datetime varchar(50) primary key (xmbm,xmlx,ZRZX,FPYJ,bgly,datetime))");
			ExecuteSQL( " Create Table "+str_rt_fpxs_R+"   (XMBM Varchar (50),xmlx varchar(50),ZRZX varchar(50),RYGH varchar(50),FPYJ varchar(50),FPYJBL float,  bgly varchar(50),datetime varchar(50) primary key (xmbm,xmlx,ZRZX,RYGH,FPYJ,bgly,datetime))");

			// Uses bracketed identifiers. The key includes both zrzx_from and zrzx, so each source
			// and target centre pair is a separate row.
			ExecuteSQL( " Create Table "+str_rt_zc_r_fxfz+"   ([XMBM] [varchar] (50)  NOT NULL ,\txmlx varchar (50),[ZRZX_FROM] [varchar] (50)  NOT NULL ,\t[ZRZX] [varchar] (50)  NOT NULL   ,[RYGH] [varchar] (50)  NOT NULL  ,\t[DateTime] [varchar] (50)  NOT NULL ,[BGLY] [varchar] (50)  NOT NULL ,[SJ] [float] default 0  primary key ([XMBM],zrzx_from,[BGLY],[ZRZX],[RYGH],[DateTime]))");
		}

        #endregion

        #region BLOB字段插入文件函数
        
        /// <summary>
        ///  存放ODBC中图形或文件数据
        /// </summary> 
        /// <param name="sql"> 处理SQl语句 </param>
        /// <param name="item"> 图像数据值键名 </param>
        /// <param name="strFileName"> 图像数据存放的地址(文件名)</param>
        public static bool SaveFileToDB(string sql,string item,string strFileName)
        {
            //打开数据连接，生成数据库连接查询对象
            if (m_iDBType == ORACLE)
                sql = sql.Replace("@", ":");
            else
                sql = sql.Replace("@" + item, "?");

            // The command runs on this connection, and it is closed after ExecuteNonQuery.
            OleDbConnection conn = ConnectDB();
            OleDbCommand cmd = new OleDbCommand(sql, conn);

            //打开文件并装入字节数组
            FileStream fs = new FileStream(strFileName, FileMode.Open, FileAccess.Read);
            // The buffer is sized to the whole file length, and the file is loaded into memory in
            // one read before the parameter is built.
            byte[] FileData = new byte[fs.Length];
            fs.Read(FileData, 0, FileData.Length);
            fs.Close();

            //给查询字符串添加参数并把图形数据装入其中
            OleDbParameter param;
            // For Oracle the parameter is named item without '@', matching the ':' form made
            // above. Other databases use "@"+item. OleDb binds parameters by position, so the
            // single parameter fills the single marker.
            if (m_iDBType == ORACLE) // Oracle
            {
                param = new OleDbParameter(item, OleDbType.VarBinary, FileData.Length);
                cmd.Parameters.Add(param).Value = FileData ;
            }
            else //SQLServer   Access
            {
                item = "@" + item;
                param = new OleDbParameter(item, OleDbType.VarBinary, FileData.Length);
                param.Value = FileData;
                cmd.Parameters.Add(param);
            }

            //执行查询，保存图像数据到指定数据库
            int retval = cmd.ExecuteNonQuery();

            conn.Close();

            // Succeeds only when exactly one row is affected; zero rows or several rows both
            // return false.
            if (retval == 1) { return true; }
            else { return false; }

        }

		/// <summary>
		/// Reads column 0 of the first row into a file. A query that returns no row makes Read()
		/// false and the following GetBytes throw. That case, and any failure while writing the
		/// file, is caught and returns false.
		/// </summary>
		public static bool SaveFileFromDB(string sql,string strFileName)
		{
			//打开数据连接，生成数据库连接查询对象
			OleDbConnection conn = ConnectDB();
			OleDbCommand cmd = new OleDbCommand(sql,conn);			
			//执行查询，把数据保存到指定文件
			OleDbDataReader rd =cmd.ExecuteReader(CommandBehavior.SequentialAccess);
			try
			{
				rd.Read();
				// With a null buffer, GetBytes returns the total byte length of the field, which
				// sizes the array. The second call then copies the bytes, starting again at offset
				// 0 as SequentialAccess allows.
				byte[] FileData = new byte[rd.GetBytes(0,0,null,0,int.MaxValue)];
				rd.GetBytes(0,0,FileData,0,FileData.Length);
				rd.Close();
				// FileMode.Create overwrites an existing file.
				FileStream fs = new FileStream(strFileName,FileMode.Create,FileAccess.Write);
				fs.Write(FileData,0,FileData.Length);
				fs.Close();

			}
			catch
			{
				rd.Close();        
				conn.Close();
				return false;
			}      
			// The connection opened above is closed on both paths.
			conn.Close();
			return true;
		}

		public static void SaveData(string filename,string sql,string title)
		{
			// Resets the attributes first so that a read-only file can be replaced by
			// FileMode.Create below.
			if (System.IO.File.Exists(filename))
				System.IO.File.SetAttributes(filename,FileAttributes.Normal);

			FileStream fs = new FileStream(filename,FileMode.Create,FileAccess.Write);						
			// Encoding.Unicode writes UTF-16 with a byte-order mark at the start of the file.
			StreamWriter sw = new StreamWriter(fs,System.Text.Encoding.Unicode);

			// The title becomes the first line. After it comes one line per row.
			sw.WriteLine(title);
			OleDbConnection conn =null;
			OleDbDataReader  rd=null;
			GetReaders(sql,ref conn,ref rd);
			// Only column 0 of each row is written, so the query should put the wanted text first.
			while (rd.Read())
				sw.WriteLine(Global.GetRecorderString(rd,0));
			rd.Close();
			conn.Close();
			sw.Close();
			fs.Close();
		}

        #endregion

		#region 分配数计算
		/// <summary>
		/// Writes each group's sum of yssj into the zs column of every row in that group. For
		/// example, "R" rows with the same xmbm, zrzx and fpyj and yssj values 2 and 3 both get zs
		/// = 5. Any other sType groups only by xmbm and fpyj, so the sum spans all zrzx values.
		/// </summary>
		public static void CalcuZS(string sTable,string sType)
		{
			
			string strsql;
			
			if (sType=="R")
				strsql=" select xmbm,zrzx,fpyj,sum(yssj) from "+sTable+" group by xmbm,zrzx,fpyj ";
			else
				strsql=" select xmbm,fpyj,sum(yssj) from "+sTable+" group by xmbm,fpyj ";
				
			OleDbConnection conn=null;
			OleDbDataReader rd=null;
			// The reader stays open while the update statements run through ExecuteSQL inside the
			// loop.
			GetReaders(strsql,ref conn,ref rd);
			try
			{
				while (rd.Read())
				{
					string strXmbm,strZrzx,strFpyj;
					double dZs;

					if (sType=="R")
					{
						//项目编码，责任中心	分配依据
						strXmbm=GetRecorderString(rd,0);
						strZrzx =GetRecorderString(rd,1);
						strFpyj =GetRecorderString(rd,2);
						dZs=GetRecorderDouble(rd,3);
					
						strsql = " update " +sTable + " set zs = "+dZs;
						strsql =strsql+ " where xmbm='"+QuoteSqlText(strXmbm)+"' and fpyj='"+QuoteSqlText(strFpyj)+"' and zrzx='"+QuoteSqlText(strZrzx)+"'";
						ExecuteSQL(strsql);
					}
					else
					{
						strXmbm=GetRecorderString(rd,0);
						strFpyj=GetRecorderString(rd,1);
						dZs=GetRecorderDouble(rd,2);
					
						strsql = " update " +sTable + " set zs = "+dZs;
						strsql =strsql+ " where xmbm='"+QuoteSqlText(strXmbm)+"' and fpyj='"+QuoteSqlText(strFpyj)+"' ";
						ExecuteSQL(strsql);
					}
				}
			}
			catch (OleDbException oe)
			{
				ShowSqlError(oe);
			}
			finally
			{
				rd.Close();
			}
            conn.Close();

		}
		#endregion
		#region 支出成本撤销处理过程
		/// <summary>
		/// 处理撤销已经归集成本
		/// </summary>
		/// <param name="aBG"></param>
		public static void ProcessZC_DEL_CB(ArrayList aBG,string strZC,FormProgressNew dPro)
		{

			// These shared fields are set before GetTableName(), and str_zc_lx also limits the
			// sfcl resets below to '支出' rows.
			str_zc=strZC;
			str_zc_lx="支出";
			string strsqlz =null;			
			GetTableName();
			dPro.ShowText("正在处理 撤销支出分配数据.....");
			foreach 	(CBGCL oCB in aBG)
			{
				dPro.ShowTextNoRetrun("正在处理 撤销"+oCB.m_sBH+"支出分配数据.....");  

				// Every filter below pairs bgly with the item's month: the first six characters of
				// DateTime must equal m_sDate.
				string sBH = QuoteSqlText(oCB.m_sBH);
				string sDate = QuoteSqlText(oCB.m_sDate);
				// Types R, K and Y each reset sfcl in their own table. Any other type resets all
				// three tables, without the type condition.
				if (oCB.m_sType=="R")
				{
					strsqlz =" update " +str_t_hssj_R+" set sfcl = 0 where bgly = '"+ sBH+"' and type = '"+str_zc_lx +"' and substring(DateTime,1,6) ='"+sDate+"'";
					ExecuteSQL(strsqlz);
				}
				else
					if (oCB.m_sType=="K")
				{
					strsqlz =" update " +str_t_hssj_K+" set sfcl = 0 where bgly = '"+ sBH+"' and type = '"+str_zc_lx +"' and substring(DateTime,1,6) ='"+sDate+"'";
					ExecuteSQL(strsqlz);
				}
			else
				if (oCB.m_sType=="Y")
			{
				strsqlz =" update " +str_t_hssj_Y+" set sfcl = 0 where bgly = '"+ sBH+"' and type = '"+str_zc_lx +"' and substring(DateTime,1,6) ='"+sDate+"'";
				ExecuteSQL(strsqlz);
			}
			else
				{
					strsqlz =" update " +str_t_hssj_Y+" set sfcl = 0 where bgly = '"+ sBH+"' and substring(DateTime,1,6) ='"+sDate+"'";
					ExecuteSQL(strsqlz);
					strsqlz =" update " +str_t_hssj_K+" set sfcl = 0 where bgly = '"+ sBH+"' and substring(DateTime,1,6) ='"+sDate+"'";
					ExecuteSQL(strsqlz);
					strsqlz =" update " +str_t_hssj_R+" set sfcl = 0 where bgly = '"+ sBH+"' and substring(DateTime,1,6) ='"+sDate+"'";
					ExecuteSQL(strsqlz);
				}
				// After the flags are reset, every result row for this bgly and month is removed
				// from the fxfz, zc_R and both fpxs tables, whatever its xmlx.
				strsqlz =" delete from "+ str_t_zc_r_fxfz+ "  where bgly = '"+ sBH+"' and substring(DateTime,1,6) ='"+sDate+"'";
				ExecuteSQL(strsqlz);
				
                strsqlz =" delete from " +str_t_zc_R+"  where bgly = '"+ sBH+"' and substring(DateTime,1,6) ='"+sDate+"'";
				ExecuteSQL(strsqlz);

				strsqlz =" delete from " +str_t_fpxs_R+" where bgly = '"+ sBH+"' and substring(DateTime,1,6) ='"+sDate+"'";
				ExecuteSQL(strsqlz);
				strsqlz =" delete from " +str_t_fpxs_K+" where bgly = '"+ sBH+"' and substring(DateTime,1,6) ='"+sDate+"'";
				ExecuteSQL(strsqlz);

				dPro.ShowText("OK");
			}

			dPro.ShowText("OK");
		}
		#endregion
		#region 科室级卫生部成本处理过程

		/// <summary>
		/// 处理撤销辅助分摊
		/// </summary>
		/// <param name="aBG"></param>
		public static void ProcessZC_DEL_FZ(ArrayList aBG,string strZC,FormProgressNew dPro)
		{
			// This routine does not assign str_zc or str_zc_lx. strZC is only passed on to
			// ProcessZC_DEL_KN at the end.
			string strsqlz =null;			
			
			GetTableName();
			dPro.ShowText("正在处理 撤销辅助分配数据.....");
			foreach 	(CBGCL oCB in aBG)
			{
				dPro.ShowTextNoRetrun("正在处理 撤销"+oCB.m_sBH+".....");  
				string sBH = QuoteSqlText(oCB.m_sBH);
				string sDate = QuoteSqlText(oCB.m_sDate);
				// Clears the cl_fzcb flag and amount on all rows for the item and month before the
				// '辅助' rows themselves are deleted.
				strsqlz =" update " +str_t_zc_R+" set cl_fzcb=0,fzcb_zc_sj=0 where bgly = '"+ sBH+"' and substring(DateTime,1,6) ='"+sDate+"'";
				ExecuteSQL(strsqlz);


				strsqlz =" delete from " +str_t_zc_R+" where bgly = '"+ sBH+"' and  xmlx = '辅助'  and substring(DateTime,1,6) ='"+sDate+"'";
				ExecuteSQL(strsqlz);

				strsqlz =" delete from " +str_t_fpxs_R+" where bgly = '"+ sBH+"' and  xmlx = '辅助'  and substring(DateTime,1,6) ='"+sDate+"'";
				ExecuteSQL(strsqlz);
				strsqlz =" delete from " +str_t_fpxs_K+" where bgly = '"+ sBH+"' and  xmlx = '辅助'  and substring(DateTime,1,6) ='"+sDate+"'";
				ExecuteSQL(strsqlz);
				// Here fxfz rows are deleted for the whole month, with no xmlx condition.
				strsqlz =" delete from "+ str_t_zc_r_fxfz+ "  where bgly = '"+ sBH+"'  and substring(DateTime,1,6) ='"+sDate+"'";
				ExecuteSQL(strsqlz);
				dPro.ShowText("OK");
			}
         	dPro.ShowText("OK");
			// Undoing the '辅助' step always goes on to undo the '科内' step for the same items.
			ProcessZC_DEL_KN(aBG,strZC,dPro);
		}
		#endregion
		//处理撤销间接效益分摊
		#region 处理撤销间接效益分摊
		public static void ProcessZC_DEL_JJXY(ArrayList aBG,string strZC,FormProgressNew dPro)
		{
			string strsqlz =null;	
			// Collects the items whose m_sBH is "*3" or "*4"; only they trigger the extra cleanup
			// at the end.
			ArrayList aBG1=new ArrayList ();
			foreach    (CBGCL oCB in aBG)
			{
				if (oCB.m_sBH=="*3" ||oCB.m_sBH=="*4")
				{
					aBG1.Add(oCB);
				}
			}
			GetTableName();
			dPro.ShowText("正在处理 撤销间接效益分配数据.....");
			foreach 	(CBGCL oCB in aBG)
			{
				dPro.ShowTextNoRetrun("正在处理 撤销"+oCB.m_sBH+".....");  
				string sBH = QuoteSqlText(oCB.m_sBH);
				// None of these statements filter by date, so rows for the bgly are removed or
				// reset in every month.
				strsqlz =" delete from " +str_t_zc_R+" where bgly = '"+ sBH+"' and  xmlx = '间接效益' ";
				ExecuteSQL(strsqlz);
				strsqlz =" update " +str_t_zc_R+" set cl_jjcb=0, jjcb_zc_sj=0 where bgly = '"+ sBH+"'";
				ExecuteSQL(strsqlz);
				strsqlz =" delete from " +str_t_fpxs_R+" where bgly = '"+ sBH+"' and  xmlx = '间接效益'  ";
				ExecuteSQL(strsqlz);
				strsqlz =" delete from " +str_t_fpxs_K+" where bgly = '"+ sBH+"' and  xmlx = '间接效益'  ";
				ExecuteSQL(strsqlz);
				// Three xmlx values are treated as belonging to this step in the fxfz table.
				strsqlz =" delete from "+ str_t_zc_r_fxfz+ "  where bgly = '"+ sBH+"' and  (xmlx = '间接效益' or xmlx='间接医疗' or xmlx='间接') ";
				ExecuteSQL(strsqlz);
				dPro.ShowText("OK");
			}
		
			// Skipped for an empty list, so ProcessZC_DEL_KN never runs with an empty IN list from
			// this path.
			if (aBG.Count>0)
			 ProcessZC_DEL_KN(aBG,strZC,dPro);
			if (aBG1.Count>0)
			{
				// Runs only when a "*3" or "*4" item was in the list, and also removes the
				// '药品成本分摊' entry from str_t_rwxx.
				ProcessZC_Star_yp_del();
				strsqlz=" delete from "+str_t_rwxx+" where mc ='药品成本分摊'";
				ExecuteSQL(strsqlz);
			}
		}

		#endregion
		#region 处理撤销科内转移

		public static void ProcessZC_DEL_KN(ArrayList aBG,string strZC,FormProgressNew dPro)
		{
			string strsqlz =null;	
			GetTableName() ;
			// Builds an IN list. Items A and B give ('A','B',''), where the trailing '' closes the
			// last comma; an empty list gives ('').
			string bgly="(";
			foreach 	(CBGCL oCB in aBG)
			  bgly+="'" +QuoteSqlText(oCB.m_sBH)+"',";
			  // The foreach covers only the previous line. The braces that follow form a plain
			  // block that runs once, after the list is complete.
			  bgly+="'')";
			{
				dPro.ShowTextNoRetrun("撤销科内转移数据......");  

				// No date condition applies, so every month of the listed bgly values is reset.
				strsqlz =" update " +str_t_zc_R+" set cl_knzy=0, knzc_sj=0 where bgly in "+ bgly+" ";
				ExecuteSQL(strsqlz);

				strsqlz =" delete from " +str_t_zc_R+" where bgly in "+ bgly+"  and  (xmlx = '科内辅助' or xmlx = '科内转入')  ";
				ExecuteSQL(strsqlz);

				strsqlz =" delete from " +str_t_fpxs_R+" where bgly in "+ bgly+"  and  (xmlx = '科内辅助' or xmlx = '科内转入')   ";
				ExecuteSQL(strsqlz);
				strsqlz =" delete from " +str_t_fpxs_K+" where bgly in "+ bgly+"  and  (xmlx = '科内辅助' or xmlx = '科内转入')   ";
				ExecuteSQL(strsqlz);
				dPro.ShowText("OK");
			}
		}

		#endregion
        #region 支出成本处理过程 FB
        /// <summary>
        /// 处理已经归集成本
        /// </summary>
        /// <param name="aBG"></param>
        public static void ProcessZC_FB_CB(ArrayList aBG, string strZC, FormProgressNew dPro)
        {
            // The run continues only if myCheck ends up true; otherwise the method returns without
            // any progress message.
            bool myCheck = false;

            #region 注册码检测

            //检查注册码
            string serial = GetSerialNoFromReg();
            string regcode = GetRegCode();
            string regcode_only = GetRegCode_Only();
            // Passes when the registry serial is non-empty and equals either non-empty code from
            // GetRegCode or GetRegCode_Only.
            if (serial != "" && regcode != "" && (serial == regcode || serial == regcode_only))
                myCheck = true;

            if (!myCheck)//未通过序列号验证，检查准备要归集的账套数
            {
                ArrayList zt = new ArrayList();
                ArrayList tb = new ArrayList();

                FillArray(zt, " select bh from tb_HIS_ZT ");
                // Each account set's lookup uses the pattern 'tb' + bh + seven '_' wildcards +
                // 'SR_R', and the results from all sets go into tb.
                for (int i = 0; i < zt.Count; i++)
                {
                    //检查某账套含有几个Table
                    FillArray(tb, "SELECT TABLE_NAME  FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME LIKE 'tb" + QuoteSqlText(zt[i].ToString()) + "_______SR_R'", zt[i].ToString());
                }
                // The check passes only if at most one matching table exists across all sets. For
                // example, two sets with one table each give a count of 2, and the run stops.
                if (tb.Count > 1)//超出验证条件
                    myCheck = false;
                else
                    myCheck = true;
            }

            if (!myCheck)
                return;

            #endregion

            str_zc = strZC;
            str_zc_lx = "支出";

            // Table names are set from str_zc and str_zc_lx, then the work tables are dropped and
            // recreated empty.
            GetTableName();
            GetRandomTableName();

            DropRandomTable();
            CreateRandomTable();

            bool bFailed = false;
            foreach (CBGCL oCB in aBG)
            {
                // Each item starts from empty work tables, so results from one item do not carry
                // into the Y, K and R steps of the next.
                ClearRandomTable();

                // The steps run in order Y, K, R. The first failure stops the loop and skips the
                // copy for that item and all later items.
                if (!ProcessZC_Y(oCB, dPro))
                {
                    dPro.ShowText("院级成本处理错误");
                    bFailed = true;
                    break;
                }

                if (!ProcessZC_K(oCB, dPro))
                {
                    dPro.ShowText("科室级成本处理错误");
                    bFailed = true;
                    break;
                }

                if (!ProcessZC_R(oCB, dPro))
                {
                    dPro.ShowText("个人级处理错误");
                    bFailed = true;
                    break;
                }

                //将RT的R的数据提取到支出表里
                string strsqlz = " insert into " + Global.str_rt_zc_R + "(xmbm,xmnm,xmlx,zrzx,zrzxnm,rygh,rynm,datetime,bgly,yssj,gdbl,fpyjbl,sj) "
                    + " select xmbm,xmnm,'支出',zrzx,zrzxnm,rygh,rynm,datetime,bgly,yssj,gdbl,fpyjbl,sj   from " + Global.str_rt_R;
                ExecuteSQL(strsqlz);
            }

            // Final results are written and sfcl flags set only when every item succeeded. This
            // mirrors ProcessZC_DEL_CB, which sets sfcl back to 0.
            if (!bFailed)
            {
                SetRealDateFromRT(dPro);

                //已成本处理部门置标志
                foreach (CBGCL oCB in aBG)
                {
                    string strsqlz = null;
                    string sBH = QuoteSqlText(oCB.m_sBH);
                    string sDate = QuoteSqlText(oCB.m_sDate);
                    if (oCB.m_sType == "R")
                    {
                        strsqlz = " update " + Global.str_t_hssj_R + " set sfcl = 1 where bgly = '" + sBH + "' and type = '" + Global.str_zc_lx + "' and substring(DateTime,1,6) ='" + sDate + "'";
                    }
                    else if (oCB.m_sType == "K")
                    {
                        strsqlz = " update " + Global.str_t_hssj_K + " set sfcl = 1 where bgly = '" + sBH + "' and type = '" + Global.str_zc_lx + "' and substring(DateTime,1,6) ='" + sDate + "'";
                    }
                    else if (oCB.m_sType == "Y")
                    {
                        strsqlz = " update " + Global.str_t_hssj_Y + " set sfcl = 1 where bgly = '" + sBH + "' and type = '" + Global.str_zc_lx + "' and substring(DateTime,1,6) ='" + sDate + "'";
                    }
                    else
                    {
                        // As in the undo routine, an unknown type marks all three tables without
                        // the type condition. The continue then skips the single ExecuteSQL after
                        // the if chain.
                        strsqlz = " update " + Global.str_t_hssj_Y + " set sfcl = 1 where bgly = '" + sBH + "' and substring(DateTime,1,6) ='" + sDate + "'";
                        ExecuteSQL(strsqlz);
                        strsqlz = " update " + Global.str_t_hssj_K + " set sfcl = 1 where bgly = '" + sBH + "' and substring(DateTime,1,6) ='" + sDate + "'";
                        ExecuteSQL(strsqlz);
                        strsqlz = " update " + Global.str_t_hssj_R + " set sfcl = 1 where bgly = '" + sBH + "' and substring(DateTime,1,6) ='" + sDate + "'";
                        ExecuteSQL(strsqlz);

                        continue;
                    }

                    ExecuteSQL(strsqlz);
                }
                dPro.ShowText("处理完毕");
            }

            // The work tables are dropped on both the success path and the failure path.
            DropRandomTable();
        }
        #endregion
	}
}
