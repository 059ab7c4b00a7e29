/*
 * Drives menu jobs end to end against a fresh PostgreSQL schema per test. Each test seeds a
 * period's tables, clicks a menu item or starts a job, waits on the job thread held by
 * Global.formProgress, and then checks the database, the progress text or the profile. Dialogs are
 * answered from outside the job. Wait polls the open forms, closing message boxes and collecting
 * their texts. OnDialog arms a WinForms timer that finds a dialog by title, lets the test act on
 * it and presses its accept button. Timers go into a static list so Dispose can release them after
 * each test.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.CSharp;
using VELRETRO;
using Xunit;

namespace VELRETRO.Tests
{
    /// <summary>The month-end and maintenance jobs under 系统维护, and the plug-ins under 二次开发.</summary>
    public class MonthEndTests : IDisposable
    {
        /// <summary>
        /// Static because OnDialog is static; xUnit builds a new instance for each test and calls
        /// Dispose on it, which empties the list.
        /// </summary>
        static readonly List<System.Windows.Forms.Timer> timers = new List<System.Windows.Forms.Timer>();

        /// <summary>After each test: its dialog timers disposed.</summary>
        public void Dispose()
        {
            // A timer whose dialog never appeared is still ticking, and disposing it stops it from
            // acting on a later test's forms.
            timers.ForEach(t => t.Dispose());
            timers.Clear();
        }

        /// <summary>Waits for the running job; closes the message boxes it shows meanwhile and returns their texts.</summary>
        static List<string> Wait()
        {
            List<string> boxes = new List<string>();
            // The thread is read once, so Wait must be called after the click or RunJob that
            // starts the job; otherwise it follows whatever thread formProgress last held.
            Thread job = Global.formProgress.m_thread;
            while (job.IsAlive)
            {
                // DoEvents handles this thread's window messages, so forms owned by this thread
                // can show and close while the job runs.
                Application.DoEvents();
                // ToArray takes a snapshot, because closing a form inside the loop changes
                // Application.OpenForms.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                    if (f.GetType().Name == "MessageBoxForm")
                    {
                        // The text is read through reflection from the private msgbox_text field
                        // of the type named MessageBoxForm; if that field is absent, GetField
                        // returns null and GetValue throws.
                        boxes.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                        // Invoke runs Close on the thread that owns the box, which need not be
                        // this one.
                        f.Invoke((Action)f.Close);
                    }
                // Polls every 50 ms and returns only after the job thread has ended.
                Thread.Sleep(50);
            }
            // One last pump handles messages posted by the job's final steps before the caller
            // reads any results.
            Application.DoEvents();
            return boxes;
        }

        /// <summary>Acts on the dialog titled title once the next menu click shows it.</summary>
        static void OnDialog(string title, Action<Form> act)
        {
            // A WinForms timer ticks through this thread's message loop, so it also fires while a
            // modal dialog opened by the menu click is pumping messages.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timers.Add(timer);
            // Checks ten times a second; each timer handles a single dialog and then stops.
            timer.Interval = 100;
            timer.Tick += delegate
            {
                // Matches on exact caption and visibility; while no such dialog exists, the timer
                // keeps ticking until Dispose.
                foreach (Form f in Application.OpenForms)
                    if (f.Text == title && f.Visible)
                    {
                        // Stopped before act runs, so a later tick can't handle the same dialog a
                        // second time.
                        timer.Stop();
                        // The test fills the dialog first, and the dialog's AcceptButton is then
                        // clicked to confirm it.
                        act(f);
                        ((Button)f.AcceptButton).PerformClick();
                        return;
                    }
            };
            timer.Start();
        }

        /// <summary>The period's tables, and the staff number may use 系统维护 / item.</summary>
        static FormMain WithItem(string catalog, string item)
        {
            // Period tables come first; Program.Start runs again after the permission insert, so
            // the returned form is built with that right.
            Database.WithPeriodTables(catalog);
            // The item name is appended to the rights string 'syvenex|系统维护|'.
            Global.ExecuteSQL("insert into tbQX_zt (zt, gh, qx) values('01', 'postgres', 'syvenex|系统维护|" + item + "')");
            return Program.Start();
        }

        [Fact]
        public void CalcuDataTotalShowsThePeriodsIncomeAndExpenseTotals()
        {
            FormMain form = WithItem("vt_total", "计算数据");
            string t = "tb01202403";
            Global.ExecuteSQL("insert into " + t + "_srxm (dm, mc, hsfl) values('A01', '挂号', '会计核算收入'), ('A02', '药品', '其他')");
            Global.ExecuteSQL("insert into " + t + "_zcxm (dm, mc, hsfl) values('Z01', '工资', '会计核算支出')");
            Global.ExecuteSQL("insert into " + t + "_hisdata_k (xmbm, type, zrzx, datetime, bgly, sj) values('A01', '收入', '0101', '20240305', '1', 100), ('A02', '收入', '0101', '20240305', '1', 50), ('Z01', '支出', '0101', '20240305', '1', 30)");
            Global.ExecuteSQL("insert into " + t + "_hisdata_r (xmbm, type, zrzx, rygh, datetime, bgly, sj) values('A01', '收入', '0101', '001', '20240306', '1', 20)");
            Global.ExecuteSQL("insert into " + t + "_lxsr (ywbh, line, xm, je) values('Y1', 1, 'A01  挂号', 5.5), ('Y1', 2, 'A02  药品', 7)");
            Global.ExecuteSQL("insert into " + t + "_lxsr_fb (ywbh, line, ready) values('Y1', 1, '1')");
            Global.ExecuteSQL("insert into " + t + "_lxzc (ywbh, line, xm, je) values('Y2', 1, 'Z01  工资', 2)");

            // Only 125.50 from the values 100, 50, 20, 5.5 and 7 can come from 100 + 20 + 5.5: the
            // A01 rows and the first 零星 line. 总收入 adds the 5.50 again to make 131.00, and expense
            // is 30 + 2 = 32.00.
            form.barButtonItemCalcuDataTotal.PerformClick();
            Wait();
            // The job writes its results as lines of the progress text box, and each assertion
            // matches one whole line.
            string[] lines = Global.formProgress.textBox.Lines;
            Assert.Contains("收入总数:125.50", lines);
            Assert.Contains("零星收入协同收入:5.50", lines);
            Assert.Contains("总收入:131.00", lines);
            Assert.Contains("支出总数:32.00", lines);
        }

        [Fact]
        public void SetHSSJTotalFillsTheChosenReportsTotalsTables()
        {
            FormMain form = WithItem("vt_hssjtotal", "核算数据合计");
            string t = "tb01202403";
            Global.ExecuteSQL("insert into " + t + "_bggl (no, type, mc) values('101', '1', '科室收支'), ('102', '1', '其他')");
            // income: the report has allocated rows, copied as they are; expense: summed from the collected rows
            Global.ExecuteSQL("insert into " + t + "_sr_r (xmbm, xmnm, zrzx, zrzxnm, rygh, rynm, datetime, bgly, yssj, gdbl, fpyjbl, sj) values('A01', '挂号', '0101', '内科', '001', '张三', '20240301', '101', 10, 1, 1, 10)");
            Global.ExecuteSQL("insert into " + t + "_hssj_r_kj (xmbm, xmnm, zrzx, zrzxnm, rygh, rynm, datetime, bgly, type, sj) values('Z01', '工资', '0101', '内科', '001', '张三', '20240301', '101', '支出', 30), ('Z01', '工资', '0101', '内科', '001', '张三', '20240301', '101', '支出', 12), ('Z01', '工资', '0101', '内科', '001', '张三', '20240301', '102', '支出', 99)");
            Global.ExecuteSQL("insert into " + t + "_hssj_k_kj (xmbm, xmnm, zrzx, zrzxnm, datetime, bgly, type, sj) values('Z01', '工资', '0101', '内科', '20240301', '101', '支出', 8)");

            List<object> offered = new List<object>();
            // Armed before the click, since the dialog opens during it; the offered items are
            // recorded before the first one, report 101, is chosen.
            OnDialog("报表", f =>
            {
                ComboBox box = (ComboBox)f.Controls["comboBoxBG"];
                offered.AddRange(box.Items.Cast<object>());
                box.SelectedIndex = 0;
            });
            form.barButtonItemSetHSSJTotal.PerformClick();
            // Each item is the report's no and mc, joined by two spaces, and both type '1' reports
            // are listed.
            Assert.Equal(new object[] { "101  科室收支", "102  其他" }, offered.ToArray());
            Assert.Equal("10", Global.GetSingValue("select sum(sj) from " + t + "_SR_R_Total where bgly='101' and rygh='001'"));
            // 30 + 12 comes from the two report-101 rows of staff 001; the 99 row belongs to
            // report 102 and is left out.
            Assert.Equal("42", Global.GetSingValue("select sj from " + t + "_ZC_R_Total where bgly='101' and rygh='001'"));
            // The _k_kj row has no staff column, so its 8 is filed under rygh 'RYGH'.
            Assert.Equal("8", Global.GetSingValue("select sj from " + t + "_ZC_R_Total where bgly='101' and rygh='RYGH'"));
            // One expense row per staff value: 001 and RYGH.
            Assert.Equal("2", Global.GetSingValue("select count(*) from " + t + "_ZC_R_Total"));
        }

        [Fact]
        public void CJZZAc990PostsTheDraftVouchersToTheLedgerWithTheNextNumbers()
        {
            FormMain form = WithItem("vt_cjzz", "凭证转账");
            string t = "tb01202403";
            // The job reads the ledger's connection, its account set and its operator from these
            // name/value rows.
            Global.ExecuteSQL("insert into " + t + "_rwxx (mc, sj) values('服务器名称', '127.0.0.1'), ('用户名', 'postgres'), ('用户密码', 'postgres'), ('账套名称', 'zt001  医院账套'), ('操作员', '01  张三')");
            Global.ExecuteSQL("drop schema if exists ac990zw cascade");
            Global.ExecuteSQL("create schema ac990zw");
            // A separate connection to the ac990zw schema runs the ledger's create script and is
            // then closed; later statements reach the ledger tables as ac990zw.* through the
            // default connection.
            var ledger = Global.ConnectDB("Provider=SQLOLEDB;Data Source=127.0.0.1;Initial Catalog=ac990zw;User ID=postgres;Password=postgres");
            Global.ExecuteSQL(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/Ledger/ac990zw.sql")), ledger);
            ledger.Close();
            // Voucher 5 sits in 2024-03 and voucher 9 in 2024-02; the new vouchers are expected to
            // continue from 5, which shows that numbering follows year and month.
            Global.ExecuteSQL("insert into ac990zw.zt001_pzgl_m (pzh, kjn, kjy) values(5, 2024, 3), (9, 2024, 2)");

            // no draft vouchers: the job says so and writes nothing
            form.barButtonItemCJZZ.PerformClick();
            // Wait returns the texts of the boxes it closed; here there is exactly one.
            Assert.Equal(new[] { "凭证底稿中没有凭证" }, Wait());
            Assert.Equal("2", Global.GetSingValue("select count(*) from ac990zw.zt001_pzgl_m"));

            Global.ExecuteSQL("insert into " + t + "_pzdg (pzno, ywms, dm, pzrq, xm, xmlb, je, kmdm) values"
                + "(1, '门诊收入', '5001', '20240331', '挂号', '收入', 100.5, '6001'), (1, '门诊收入', '5002', '20240331', '挂号', '支出', 100.5, ''), (2, '工资', '5101', '20240315', '工资', '支出', 30, '5101x')");
            Global.ExecuteSQL("insert into " + t + "_kmdz (xmlb, kmdm, xm, dfkm) values('收入', '门诊收入', '挂号', '主营业务收入')");
            form.barButtonItemCJZZ.PerformClick();
            Assert.Equal(new[] { "凭证转账完成" }, Wait());
            // Draft voucher 1 becomes 6 and draft voucher 2 becomes 7. The date 20240331 is
            // written as 2024.03.31, and zzr is the name part of the operator value '01  张三'.
            Assert.Equal("6 2024.03.31 张三|7 2024.03.15 张三", Global.GetSingValue(
                "select string_agg(pzh || ' ' || pzrq || ' ' || zzr, '|' order by pzh) from ac990zw.zt001_pzgl_m where kjn=2024 and kjy=3 and pzh > 5"));
            // fx is 1 on the 收入 line and 0 on the 支出 lines. kmmc 主营业务收入 appears only on the line
            // whose xmlb, ywms and xm equal the kmdz row's xmlb, kmdm and xm.
            Assert.Equal("6 6001 主营业务收入 1 1 100.5|6 5002  1 0 100.5|7 5101x  1 0 30", Global.GetSingValue(
                "select string_agg(pzh || ' ' || kmdm || ' ' || kmmc || ' ' || kjfl || ' ' || fx || ' ' || jdje, '|' order by pzh, fx desc) from ac990zw.zt001_pzgl_d where kjn=2024 and kjy=3"));
        }

        [Fact]
        public void ConvertDataRunsTheScriptFromTheSourceToTheTarget()
        {
            FormMain form = Database.WithPeriodTables("vt_convert");
            Global.ExecuteSQL("insert into tb01202403_zrzx (bm, mc) values('0101', '内科'), ('0102', '外科'), ('0201', '药房')");
            Global.ExecuteSQL("drop schema if exists vt_convert_to cascade");
            Global.ExecuteSQL("create schema vt_convert_to");
            Global.ExecuteSQL("create table vt_convert_to.tbks (bm varchar(50), mc varchar(100))");
            Global.ExecuteSQL("insert into vt_convert_to.tbks (bm, mc) values('9999', '旧')");
            // The 源 and 目标 profile keys name the source schema and the target schema for
            // ConvertData.
            foreach (string side in new[] { "源", "目标" })
            {
                Global.SetProfileValue("数据库登录", side + "服务器地址", "127.0.0.1");
                Global.SetProfileValue("数据库登录", side + "数据库", side == "源" ? "vt_convert" : "vt_convert_to");
                Global.SetProfileValue("数据库登录", side + "数据库用户", "postgres");
                Global.SetProfileValue("数据库登录", side + "数据库密码", "postgres");
            }
            string file = Path.GetTempFileName();
            // The first line clears the target, including its seeded 9999 row. The COPY line runs
            // its select on the source, then the insert once per row, with ?0 and ?1 taken from
            // that row's columns. Only 0101 and 0102 match like '01%'.
            File.WriteAllLines(file, new[] {
                "delete from $tbks",
                "COPY(select bm, mc from tb01202403_zrzx where bm like '01%' order by bm;insert into $tbks (bm, mc) values('?0', '?1'))" });

            form.ConvertData(file);
            Wait();
            // The rows land in vt_convert_to.tbks, so $tbks resolves to a table on the target
            // side.
            Assert.Equal("0101 内科|0102 外科", Global.GetSingValue("select string_agg(bm || ' ' || mc, '|' order by bm) from vt_convert_to.tbks"));
            // After the job, the current database is still the source one.
            Assert.Equal("vt_convert", Global.m_strDataBase);
        }

        [Fact]
        public void RegisterShowsTheMachineCodeAndAMadeUpCodeIsRefusedByTheJobs()
        {
            FormMain form = WithItem("vt_register", "注册");
            // The program's basic-information rows that the registration code works from.
            Global.ExecuteSQL("insert into tbyyjbxx (mc, sj) values('医院名称', '测试医院'), ('组织机构代码', '12345678-9')");
            string shown = null;
            OnDialog("注册", f =>
            {
                shown = f.Controls["textBoxEncodeName"].Text;
                f.Controls["textBoxRegCode"].Text = "ABCDEFGH12345678";
            });
            form.barButtonItemRegister.PerformClick();
            try
            {
                // The dialog shows the same 16-character machine code that GetEncodeName returns.
                Assert.Equal(Global.GetEncodeName(), shown);
                Assert.Equal(16, shown.Length);
                Assert.Equal("ABCDEFGH12345678", Global.GetProfileValue("注册信息", "注册码", ""));
                // opened again only to read the machine code: 确定 keeps the stored code
                OnDialog("注册", f => { });
                form.barButtonItemRegister.PerformClick();
                Assert.Equal("ABCDEFGH12345678", Global.GetProfileValue("注册信息", "注册码", ""));

                // a second period ends the trial; the made-up code doesn't pass: the job stops before its first step
                Global.ExecuteSQL("create table tb01202404_SR_R (xmbm varchar(50))");
                // Started through RunJob, so Wait can follow its thread the same way it follows a
                // menu job.
                FormMain.RunJob("", pro => Global.ProcessSR(new ArrayList(), "01", pro));
                Wait();
                Assert.Equal("", Global.formProgress.textBox.Text);
            }
            finally
            {
                // Cleared whatever the outcome, so the made-up code doesn't stay in the profile
                // for later tests.
                Global.SetProfileValue("注册信息", "注册码", "");
            }
        }

        [Fact]
        public void APlugInsMenuItemRunsItsMethod()
        {
            string dll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VtPlugIn.dll");
            // The plug-in references the program's assembly so it can call Global.ExecuteSQL. It
            // is compiled before Database.Started, so it is in place when Program.Start builds the
            // menus.
            CompilerParameters parameters = new CompilerParameters(new[] { "System.dll", typeof(Global).Assembly.Location }, dll);
            CompilerResults built = new CSharpCodeProvider().CompileAssemblyFromSource(parameters,
                "namespace VELRETRO { public class VtPlugIn {\n"
                + " public System.Collections.ArrayList ClsGetMenuAndEx() { System.Collections.ArrayList a = new System.Collections.ArrayList(); a.Add(new object[] { \"插件示例\", \"Run\" }); return a; }\n"
                + " public void Run() { Global.ExecuteSQL(\"insert into tbyyjbxx (mc, sj) values('插件', '已运行')\"); } } }");
            // Any compile error fails here, before a database is touched.
            Assert.Empty(built.Errors);
            try
            {
                Database.Started("vt_plugin");
                Global.ExecuteSQL("insert into tbQX_zt (zt, gh, qx) values('01', 'postgres', 'syvenex|二次开发|插件示例')");
                FormMain form = Program.Start();
                // The plug-in's entry is expected as the first link of barSubItemMyMenu, with the
                // first string of its menu pair as the caption.
                DevExpress.XtraBars.BarItem item = form.barSubItemMyMenu.LinksPersistInfo[0].Item;
                Assert.Equal("插件示例", item.Caption);
                Assert.True(item.Enabled);

                // Clicking the item runs the method named by the second string of the pair, "Run".
                item.PerformClick();
                // Run goes through the program's own Global.ExecuteSQL, so its row lands in the
                // logged-in vt_plugin schema.
                Assert.Equal("已运行", Global.GetSingValue("select sj from tbyyjbxx where mc='插件'"));
            }
            finally
            {
                // Deleted even when an assertion fails, because each run compiles the file again.
                File.Delete(dll);
            }
        }
    }
}
