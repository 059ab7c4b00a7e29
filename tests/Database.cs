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

        /// <summary>Logs in to a new, empty database (a schema of its own).</summary>
        public static void Fresh(string catalog)
        {
            Login(catalog);
            Global.ExecuteSQL("drop schema if exists " + catalog + " cascade");
            Global.ExecuteSQL("create schema " + catalog);
        }
    }
}
