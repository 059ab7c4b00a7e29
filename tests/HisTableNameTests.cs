/*
 * Opens the app assembly's SqlConnection, reached through the extern alias, on a started database.
 * Checks that Class_GetHSSJ returns a space-padded table name built from account set and period.
 */
extern alias app;
using System;
using VELRETRO;
using Xunit;
using SqlConnection = app::System.Data.SqlClient.SqlConnection;

namespace VELRETRO.Tests
{
    public class HisTableNameTests
    {
        [Fact]
        public void CurrentPeriodReadsTheTotalTables()
        {
            Database.Started("vt_hssj");
            SqlConnection conn = new SqlConnection("Data Source=127.0.0.1;Initial Catalog=vt_hssj;User ID=postgres;Password=postgres");
            conn.Open();
            Assert.Equal(" tb01202403_SR_R_Total ", Class_GetHSSJ.GetHSSJ_SR_R("01", "202403", conn));
            Assert.Equal(" tb01202402_ZC_R ", Class_GetHSSJ.GetHSSJ_ZC_R("01", "202402", conn));
            // A quote in the account set must throw ArgumentException rather than return a name.
            Assert.Throws<ArgumentException>(() => Class_GetHSSJ.GetHSSJ_SR_R("01' or '1'='1", "202403", conn));
            conn.Close();
        }
    }
}
