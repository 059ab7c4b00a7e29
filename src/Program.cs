/*
 * Starts the program by reading the login settings and retrying the connection until it opens or
 * the login dialog is cancelled. On a new database it creates the system tables, then loads the
 * first account set's code and current period into Global. It then builds the main window, and
 * Main runs that window only when Start returns one.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("VELRETRO.Tests")]

namespace VELRETRO
{
	public static class Program
	{
		/// <summary>
		/// 程序入口
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			FormMain form = Start();
			if (form != null)
				Application.Run(form);
		}

		/// <summary>
		/// 读登录设置、表结构配置、当前账套和会计期，建主窗口；连不上数据库时提示并打开登录设置，取消时返回 null
		/// </summary>
		public static FormMain Start()
		{
			Global.m_strPrograme = "syvenex";
			Global.GetConnStringFromReg();
			OleDbConnection conn = Global.ConnectDB();
			// 连不上时提示，再打开登录设置：确定后按新设置重连，取消则结束
			while (conn == null)
			{
				MessageBox.Show("不能连接数据库，请检查数据库登录设置：" + Global.m_strServer + " / " + Global.m_strDataBase);
				if (new FormDBLogin().ShowDialog() != DialogResult.OK)
					return null;
				Global.GetConnStringFromReg();
				conn = Global.ConnectDB();
			}
			conn.Close();
			if (!Global.GetDateTable())
				return null;
			// 新数据库：先建系统表
			if (!Global.IsTableExist("tb_HIS_ZT"))
			{
				Global.CreateDB(false);
				// Waits for the creation thread on the progress form to finish, so tb_HIS_ZT
				// exists before the query below reads it.
				Global.formProgress.m_thread.Join();
			}

			DataTable zt = Global.GetTable("select bh, dqsj from tb_HIS_ZT order by bh");
			if (zt != null && zt.Rows.Count > 0)
			{
				string dqsj = Global.o2s(zt.Rows[0]["dqsj"]).Trim();
				Global.m_strZT = Global.o2s(zt.Rows[0]["bh"]).Trim();
				Global.m_strDate = dqsj.Substring(0, 6);
				// A dqsj of eight or more characters keeps its day part; a six-character one gets
				// day "01" appended to its first six.
				Global.m_strDateD = dqsj.Length >= 8 ? dqsj.Substring(0, 8) : Global.m_strDate + "01";
			}
			Global.GetTableName();
			// 这些文件里没有登录窗口：操作员（工号）取登录设置的用户名
			Global.m_strOperator = Global.strUserCode = Global.m_strUser;
			return new FormMain();
		}
	}
}
