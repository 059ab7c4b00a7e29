/*
 * Checks that creating a June and then a July period in 2024 builds each month's tables while the
 * year's tables keep their rows. Each step rewrites the period row, starts the main form, clicks
 * create and waits for its progress thread.
 */
using VELRETRO;
using Xunit;

namespace VELRETRO.Tests
{
    public class PeriodTableTests
    {
        static FormMain CreateZT(string dqsj)
        {
            Global.ExecuteSQL("update tb_HIS_ZT set bh='02', dqsj='" + dqsj + "'");
            FormMain form = Program.Start();
            form.barButtonItemCreateZT.PerformClick();
            // Joining the progress thread makes the asserts see only finished tables.
            Global.formProgress.m_thread.Join();
            return form;
        }

        [Fact]
        public void CreateZTMakesTheYearTablesOnceAndEachMonthsTables()
        {
            Database.Started("vt_year");
            Global.ExecuteSQL("update tbQX_zt set zt='02'");

            CreateZT("20240601");
            Assert.True(Global.IsTableExist("tb02202406_zrzx"));
            // Year table names join code 02 and year 2024, without the month.
            Assert.Equal("tb022024_YS_bggl", Global.str_ys_bggl);
            Assert.Equal(1, Global.ExecuteSQL("insert into " + Global.str_ys_zrzx + " (bm, mc, sjbm) values('0101', '内科', '')"));
            Assert.Equal(1, Global.ExecuteSQL("insert into " + Global.str_ys_data_k + " (xmbm, type, zrzx, datetime, bgly, sjsx, sj) values('1001', '预算', '0101', '2024', 'B1', '', 12)"));

            CreateZT("20240701");
            Assert.True(Global.IsTableExist("tb02202407_zrzx"));
            // Rows inserted after June still read back, so the July create kept the year tables.
            Assert.Equal("内科", Global.GetSingValue("select mc from " + Global.str_ys_zrzx + " where bm='0101'"));
            Assert.Equal(12, Global.GetSingValueDouble("select sj from " + Global.str_ys_data_k));
        }
    }
}
