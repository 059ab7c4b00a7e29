using VELRETRO;

// Global keeps the session in static fields: the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace VELRETRO.Tests
{
    /// <summary>Points the program's own login profile at the PostgreSQL database that .ci/run prepares.</summary>
    internal static class Database
    {
        public static void Login(string catalog)
        {
            Global.m_strPrograme = "syvenex";
            Global.SetProfileValue("数据库登录", "服务器", "127.0.0.1");
            Global.SetProfileValue("数据库登录", "数据库", catalog);
            Global.SetProfileValue("数据库登录", "用户名", "postgres");
            Global.SetProfileValue("数据库登录", "口令", "postgres");
            Global.SetProfileValue("数据库登录", "数据库类型", 0);
            Global.SetProfileValue("数据库登录", "登录方式", "1");
            Global.GetConnStringFromReg();
        }

        /// <summary>
        /// A new database started by the program (Start creates the system tables), then account set 01 at period
        /// 202403 with its staff permissions, started again.
        /// </summary>
        public static FormMain Started(string catalog)
        {
            Fresh(catalog);
            Program.Start();
            Global.ExecuteSQL("insert into tb_HIS_ZT (bh, mc, dqsj) values('01', '测试医院', '20240301')");
            Global.ExecuteSQL("insert into tbQX_zt (zt, gh, qx) values('01', 'postgres', 'syvenex|系统维护|创建本期数据表')");
            Global.ExecuteSQL("insert into tbQX_zt (zt, gh, qx) values('01', '002', 'syvenex|系统维护|升级数据库')");
            return Program.Start();
        }

        /// <summary>Started, and the period's tables created from the menu.</summary>
        public static FormMain WithPeriodTables(string catalog)
        {
            FormMain form = Started(catalog);
            form.barButtonItemCreateZT.PerformClick();
            Global.formProgress.m_thread.Join();
            return form;
        }

        /// <summary>Creates a new, empty database (a schema of its own) through master, then logs in to it.</summary>
        public static void Fresh(string catalog)
        {
            Login("master");
            Global.ExecuteSQL("drop schema if exists " + catalog + " cascade");
            Global.ExecuteSQL("create schema " + catalog);
            Login(catalog);
        }
    }
}
