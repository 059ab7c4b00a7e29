/*
 * Starts the program on a fresh schema through Database.Started and checks the period settings it
 * takes. It then runs the menu job that creates the period's tables, enables menu items per staff
 * number, and runs UpdateDateBase before and after the period's tables exist. Menu jobs run on the
 * progress window's thread, so the tests join m_thread before reading results.
 */
using System.Threading;
using System.Windows.Forms;
using VELRETRO;
using Xunit;

namespace VELRETRO.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartTakesThePeriodAndCreatesItsTablesFromTheMenu()
        {
            FormMain form = Database.Started("vt_start");
            Assert.Equal("01", Global.m_strZT);
            Assert.Equal("202403", Global.m_strDate);
            Assert.Equal("20240301", Global.m_strDateD);
            Assert.Equal(" tb01202403_RWXX ", Global.str_t_rwxx);

            form.barButtonItemCreateZT.PerformClick();
            Global.formProgress.m_thread.Join();
            Assert.Equal("202403", Global.GetSingValue("select sj from " + Global.str_t_rwxx + " where mc='账套日期'"));
            Assert.True(Global.IsTableExist("tb01202403_zc_r"));

            // the job's end leaves its progress window to its own timer, which shows it finished and closes it
            FormProgressNew progress = Global.formProgress;
            // Polls for up to 300 × 50 ms, about 15 seconds. DoEvents is needed because the
            // progress window's timer ticks only while messages are pumped.
            for (int i = 0; i < 300 && progress.Visible; i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Assert.False(progress.Visible);
        }

        [Fact]
        public void MenuSettingEnablesEachStaffNumbersItems()
        {
            FormMain form = Database.Started("vt_menu");
            Assert.True(form.barButtonItemCreateZT.Enabled);
            Assert.False(form.barButtonItemUpdateDB.Enabled);

            // Turned off first, so the assert below shows the item's state after MenuSetting runs.
            form.barButtonItemCreateZT.Enabled = false;
            // Staff 002's settings leave barButtonItemCreateZT off and turn barButtonItemUpdateDB
            // on, the reverse of the state at start.
            Global.MenuSetting("syvenex", form.barManager, "002");
            Assert.False(form.barButtonItemCreateZT.Enabled);
            Assert.True(form.barButtonItemUpdateDB.Enabled);
        }

        [Fact]
        public void UpdateDateBaseRunsTheNewerBlocksForEachPeriod()
        {
            // before any period's tables exist the blocks have nothing to update, and they stay due
            FormMain form = Database.Started("vt_update");
            Global.UpdateDateBase();
            // With no period tables, the version stays 1.0.
            Assert.Equal("1.0", Global.GetSingValue("select sj from tbyyjbxx where mc='版本号'"));

            form.barButtonItemCreateZT.PerformClick();
            Global.formProgress.m_thread.Join();
            Global.ExecuteSQL("insert into " + Global.str_t_zrzx + " (bm, mc) values('0101', '内科门诊')");

            Global.UpdateDateBase();
            Assert.Equal("3.2", Global.GetSingValue("select sj from tbyyjbxx where mc='版本号'"));
            // NKMZ is made of the pinyin initials of 内科门诊.
            Assert.Equal("NKMZ", Global.GetSingValue("select py from " + Global.str_t_zrzx + " where bm='0101'"));
        }
    }
}
