/*
 * Tests that drive the 成本核算 allocation menu end to end and check what it writes to the period
 * tables. Period builds one PostgreSQL period from scratch, with rows chosen so each split comes
 * out in round numbers, and then starts the main form. Run clicks a menu item and answers the
 * batch chooser from a timer. It then waits for any background job and collects, then closes,
 * every message box. Rows and State read the tables back as strings, so whole result sets compare
 * with Assert.Equal.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using VELRETRO;
using Xunit;

namespace VELRETRO.Tests
{
    /// <summary>
    /// The allocation jobs of the 成本核算 menu, run through the menu item and the batch chooser's OK path on a
    /// period made by 创建本期数据表 plus the rows below.
    /// </summary>
    public class AllocationTests
    {
        /// <summary>
        /// Each menu caption the tests click is written into tbQX_zt for user postgres under the
        /// 成本核算 path; Run asserts that the clicked item is enabled.
        /// </summary>
        static readonly string[] Items = {
            "支出成本处理", "处理已经归集成本", "辅助成本", "间接效益成本", "科内转移",
            "撤销支出分配数据", "撤销辅助分配数据", "撤销间接效益分配数据", "撤销科内转移数据",
            "处理收入数据", "清除收入分配数据", "清除分配依据中的作废项", "清除分配依据中的不存在项" };

        /// <summary>
        /// Account set 01, period 202403: departments 0101 内科 and 0102 外科, staff 001 and 003 in 内科 and 002 in
        /// 外科; scheme F1 with fixed ratios and workload bases; the hospital's name and organisation code.
        /// </summary>
        internal static FormMain Period(string schema)
        {
            // Each test passes a different schema name (vt_alloc_zc, vt_alloc_fz, ...), so no two
            // tests build their period under the same name.
            Database.WithPeriodTables(schema);
            foreach (string item in Items)
                Sql("insert into tbQX_zt (zt, gh, qx) values('01', 'postgres', 'syvenex|成本核算|" + item + "')");
            Sql("insert into tbyyjbxx (mc, sj) values('医院名称', '测试医院')");
            Sql("insert into tbyyjbxx (mc, sj) values('组织机构代码', '12345678-9')");
            // The table prefix for account set 01 and period 202403; every period table below is
            // this prefix plus a suffix.
            string t = "tb01202403";
            Sql("insert into " + t + "_zrzx (bm, mc, nbbm, jjcbzx) values('0101', '内科', '0101', 0)");
            Sql("insert into " + t + "_zrzx (bm, mc, nbbm, jjcbzx) values('0102', '外科', '0102', 0)");
            Sql("insert into " + t + "_rydy (gh, xm, zrzx, nbbm, zrzx_code) values('001', '张三', '内科', '001', '0101')");
            Sql("insert into " + t + "_rydy (gh, xm, zrzx, nbbm, zrzx_code) values('003', '王五', '内科', '003', '0101')");
            Sql("insert into " + t + "_rydy (gh, xm, zrzx, nbbm, zrzx_code) values('002', '李四', '外科', '002', '0102')");
            Sql("insert into " + t + "_zcxm (dm, mc) values('Z01', '水电费')");
            Sql("insert into " + t + "_zcxm (dm, mc) values('Z02', '物业费')");
            Sql("insert into " + t + "_bggl (no, type, mc) values('B1', '支出', '院级支出')");
            // bases: department workload 1:1, staff workload 1:1 inside each department
            Sql("insert into " + t + "_ftyj (bm, mc, lx, sjly) values('YJ1', '科室工作量', '科室分配依据', '按工作(受益)量分配')");
            Sql("insert into " + t + "_ftyj (bm, mc, lx, sjly) values('YJ2', '个人工作量', '个人分配依据', '按工作(受益)量分配')");
            Sql("insert into " + t + "_hssj_k (xmbm, type, zrzx, datetime, bgly, sj) values('YJ1', '支出分配依据', '0101', '20240301', 'G1', 1)");
            Sql("insert into " + t + "_hssj_k (xmbm, type, zrzx, datetime, bgly, sj) values('YJ1', '支出分配依据', '0102', '20240301', 'G1', 1)");
            foreach (string[] ry in new[] { new[] { "0101", "001" }, new[] { "0101", "003" }, new[] { "0102", "002" } })
                Sql("insert into " + t + "_hssj_r (xmbm, type, zrzx, rygh, datetime, bgly, sj) values('YJ2', '支出分配依据', '" + ry[0] + "', '" + ry[1] + "', '20240301', 'G1', 1)");
            foreach (string xm in new[] { "Z01", "Z02" })
            {
                // The zrzx_bm '##' row spreads each item over departments by YJ1; the
                // per-department rows below then spread it over that department's staff by YJ2.
                Sql("insert into " + t + "_fpyjbl (zc_bh, zc_lx, fpfw, xm_bm, zrzx_bm, fpyj_bm, bl) values('F1', '支出', '科室', '" + xm + "', '##', 'YJ1', 100)");
                foreach (string ks in new[] { "0101", "0102" })
                    Sql("insert into " + t + "_fpyjbl (zc_bh, zc_lx, fpfw, xm_bm, zrzx_bm, fpyj_bm, bl) values('F1', '支出', '个人', '" + xm + "', '" + ks + "', 'YJ2', 100)");
            }
            // fixed ratios: Z01 120% of an even share to 内科 and 80% to 外科, Z02 even
            Sql("insert into " + t + "_fpbl (zc_bh, zc_lx, fpfw, xm_bm, zrzx_bm, bl) values('F1', '支出', '个人', 'Z01', '0101', 120)");
            Sql("insert into " + t + "_fpbl (zc_bh, zc_lx, fpfw, xm_bm, zrzx_bm, bl) values('F1', '支出', '个人', 'Z01', '0102', 80)");
            // auxiliary centre 0201 (jjcbzx 1) and indirect-benefit centre 0301 (jjcbzx 2), each with one staff member
            // and a department-level batch (B2, B3); both spread to 内科 and 外科 by department workload YJ3 (3:1), then
            // to their staff by YJ2
            Sql("insert into " + t + "_zrzx (bm, mc, nbbm, jjcbzx) values('0201', '供应室', '0201', 1)");
            Sql("insert into " + t + "_zrzx (bm, mc, nbbm, jjcbzx) values('0301', '检验科', '0301', 2)");
            Sql("insert into " + t + "_rydy (gh, xm, zrzx, nbbm, zrzx_code) values('004', '赵六', '供应室', '004', '0201')");
            Sql("insert into " + t + "_rydy (gh, xm, zrzx, nbbm, zrzx_code) values('005', '钱七', '检验科', '005', '0301')");
            Sql("insert into " + t + "_bggl (no, type, mc) values('B2', '支出', '供应室支出')");
            Sql("insert into " + t + "_bggl (no, type, mc) values('B3', '支出', '检验科支出')");
            Sql("insert into " + t + "_ftyj (bm, mc, lx, sjly) values('YJ3', '服务量', '科室分配依据', '按工作(受益)量分配')");
            Sql("insert into " + t + "_hssj_k (xmbm, type, zrzx, datetime, bgly, sj) values('YJ3', '支出分配依据', '0101', '20240301', 'G1', 3)");
            Sql("insert into " + t + "_hssj_k (xmbm, type, zrzx, datetime, bgly, sj) values('YJ3', '支出分配依据', '0102', '20240301', 'G1', 1)");
            // Each array holds the centre, its staff member, its cost item, the scheme's cost type
            // (zc_lx), the cyks type and the suffix of its participant table (cyry_fz or
            // cyry_llxtcb).
            foreach (string[] ks in new[] { new[] { "0201", "004", "Z03", "辅助", "间接成本", "fz" }, new[] { "0301", "005", "Z04", "理论协同成本", "间接效益", "llxtcb" } })
            {
                Sql("insert into " + t + "_hssj_r (xmbm, type, zrzx, rygh, datetime, bgly, sj) values('YJ2', '支出分配依据', '" + ks[0] + "', '" + ks[1] + "', '20240301', 'G1', 1)");
                Sql("insert into " + t + "_fpyjbl (zc_bh, zc_lx, fpfw, xm_bm, zrzx_bm, fpyj_bm, bl) values('F1', '支出', '个人', '" + ks[2] + "', '" + ks[0] + "', 'YJ2', 100)");
                Sql("insert into " + t + "_fpyjbl (zc_bh, zc_lx, fpfw, xm_bm, zrzx_bm, fpyj_bm, bl) values('F1', '" + ks[3] + "', '科室', '" + ks[0] + "', '##', 'YJ3', 100)");
                // All three clinical staff take part in both centres' sharing, with sfcy 1 and
                // jsxs 1.
                foreach (string[] ry in new[] { new[] { "0101", "001" }, new[] { "0101", "003" }, new[] { "0102", "002" } })
                    Sql("insert into " + t + "_cyry_" + ks[5] + " (fzks_bm, zrzx_bm, ry_gh, rynm, sfcy, jsxs) values('" + ks[0] + "', '" + ry[0] + "', '" + ry[1] + "', '" + ry[1] + "', 1, 1)");
                foreach (string ks2 in new[] { "0101", "0102" })
                {
                    // 内科 and 外科 are each listed as receiving departments of the centre, with a
                    // per-staff YJ2 row for the second stage.
                    Sql("insert into " + t + "_cyks (xm, zrzx, lx) values('" + ks[0] + "', '" + ks2 + "', '" + ks[4] + "')");
                    Sql("insert into " + t + "_fpyjbl (zc_bh, zc_lx, fpfw, xm_bm, zrzx_bm, fpyj_bm, bl) values('F1', '" + ks[3] + "', '个人', '" + ks[0] + "', '" + ks2 + "', 'YJ2', 100)");
                }
            }
            // B2 holds 200 on item Z03 at 0201, and B3 holds 400 on item Z04 at 0301; these are
            // the amounts the auxiliary and indirect-benefit tests divide.
            Sql("insert into " + t + "_hssj_k (xmbm, xmnm, type, zrzx, zrzxnm, datetime, bgly, sj) values('Z03', 'Z03', '支出', '0201', '0201', '20240301', 'B2', 200)");
            Sql("insert into " + t + "_hssj_k (xmbm, xmnm, type, zrzx, zrzxnm, datetime, bgly, sj) values('Z04', 'Z04', '支出', '0301', '0301', '20240301', 'B3', 400)");
            // in-department transfer: 001 hands Z01 over (knzy 2) to 003 (knzy 1) in 内科, by YJ2
            Sql("insert into " + t + "_cyry_zc (xm_bm, zrzx_bm, ry_gh, rynm, knzy) values('Z01', '0101', '001', '001', 2)");
            Sql("insert into " + t + "_cyry_zc (xm_bm, zrzx_bm, ry_gh, rynm, knzy) values('Z01', '0101', '003', '003', 1)");
            Sql("insert into " + t + "_knzy (zc_bh, zc_lx, xm_lx, zrzx_bm, fpyj_bm, bl) values('F1', '支出', '支出项目', '0101', 'YJ2', 100)");
            // income batch S1: S01 900 at 内科, shared over its staff by income workload YJ5 (001: 2, 003: 1)
            Sql("insert into " + t + "_bggl (no, type, mc) values('S1', '收入', '科室收入')");
            Sql("insert into " + t + "_ftyj (bm, mc, lx, sjly) values('YJ5', '收入工作量', '个人分配依据', '按工作(受益)量分配')");
            // Weights of 2 for 001 and 1 for 003, so 900 divides as 600 and 300.
            Sql("insert into " + t + "_hssj_r (xmbm, type, zrzx, rygh, datetime, bgly, sj) values('YJ5', '收入分配依据', '0101', '001', '20240301', 'G1', 2)");
            Sql("insert into " + t + "_hssj_r (xmbm, type, zrzx, rygh, datetime, bgly, sj) values('YJ5', '收入分配依据', '0101', '003', '20240301', 'G1', 1)");
            Sql("insert into " + t + "_fpyjbl (zc_bh, zc_lx, fpfw, xm_bm, zrzx_bm, fpyj_bm, bl) values('F1', '收入', '个人', 'S01', '0101', 'YJ5', 100)");
            Sql("insert into " + t + "_fpbl (zc_bh, zc_lx, fpfw, xm_bm, zrzx_bm, bl) values('F1', '收入', '个人', 'S01', '0101', 100)");
            Sql("insert into " + t + "_hssj_k (xmbm, xmnm, type, zrzx, zrzxnm, datetime, bgly, sj) values('S01', 'S01', '收入', '0101', '0101', '20240301', 'S1', 900)");
            // the hospital-level expense batch B1
            Sql("insert into " + t + "_hssj_y (xmbm, xmnm, type, datetime, bgly, sj) values('Z01', 'Z01', '支出', '20240301', 'B1', 1000)");
            Sql("insert into " + t + "_hssj_y (xmbm, xmnm, type, datetime, bgly, sj) values('Z02', 'Z02', '支出', '20240301', 'B1', 300)");
            // The form starts only after every row is in place, so what it reads when it opens is
            // the finished period.
            return Program.Start();
        }

        internal static void Sql(string sql)
        {
            // A result of -1 from Global.ExecuteSQL fails the test at the statement that caused
            // it, not later at a mismatched result.
            Assert.NotEqual(-1, Global.ExecuteSQL(sql));
        }

        /// <summary>
        /// Clicks the menu item; in the chooser it opens, picks the scheme, ticks the batches whose text contains one
        /// of tick and presses OK; waits for the job. Returns the texts of the message boxes shown, which it closes.
        /// </summary>
        internal static List<string> Run(FormMain form, string caption, string scheme, params string[] tick)
        {
            // Texts of the message boxes, in the order in which they were first seen.
            List<string> boxes = new List<string>();
            // Kept so that a new progress form after the click shows that a background job was
            // started.
            FormProgressNew before = Global.formProgress;
            // A Windows Forms timer ticks on this thread, so it fires inside the message loop of a
            // modal chooser that PerformClick opens.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            // Each tick, every 50 ms, closes pending message boxes and answers any chooser not yet
            // handled.
            timer.Tick += delegate
            {
                CloseBoxes(boxes);
                foreach (Form f in OpenForms())
                {
                    FormChooseBG chooser = f as FormChooseBG;
                    // A chooser is handled once; its Tag marks it, so later ticks that still see
                    // it open leave it alone.
                    if (chooser == null || !chooser.Visible || chooser.Tag != null)
                        continue;
                    chooser.Tag = "done";
                    chooser.comboZC.SelectedItem = scheme;
                    // Ticks every batch whose text contains any entry of tick; with no tick
                    // arguments, nothing is ticked.
                    for (int i = 0; i < chooser.listBG.Items.Count; i++)
                        foreach (string t in tick)
                            if (chooser.listBG.Items[i].ToString().Contains(t))
                                chooser.listBG.SetItemChecked(i, true);
                    // posted, so that a message box it shows leaves this tick and the timer free to close it
                    chooser.BeginInvoke(new MethodInvoker(delegate
                    {
                        // If OK does not end the dialog, for example because no batch was ticked,
                        // the chooser is closed so that PerformClick can return.
                        chooser.buttonOK_Click(null, EventArgs.Empty);
                        if (chooser.DialogResult != DialogResult.OK)
                            chooser.Close();
                    }));
                }
            };
            timer.Start();
            try
            {
                // Find returns null when no item has that caption, and the next line then throws,
                // failing the test.
                DevExpress.XtraBars.BarItem menu = form.barManager.Items.Find(b => b.Caption == caption);
                Assert.True(menu.Enabled);
                menu.PerformClick();
                // An unchanged progress form means no job started, as in
                // TickingNothingRunsNothing; otherwise the worker thread is joined in 100 ms
                // waits.
                if (Global.formProgress != before)
                    while (!Global.formProgress.m_thread.Join(100))
                        CloseBoxes(boxes);
            }
            finally
            {
                // Disposed in finally, so the timer stops firing into later tests even when an
                // assertion above fails.
                timer.Dispose();
            }
            return boxes;
        }

        static Form[] OpenForms()
        {
            // A copy, so closing forms during the loops that use it cannot change the collection
            // being walked.
            Form[] forms = new Form[Application.OpenForms.Count];
            ((System.Collections.ICollection)Application.OpenForms).CopyTo(forms, 0);
            return forms;
        }

        /// <summary>Closes the message boxes shown on any thread, keeping their texts.</summary>
        static void CloseBoxes(List<string> boxes)
        {
            foreach (Form f in OpenForms())
                if (f.GetType().Name == "MessageBoxForm" && f.IsHandleCreated && f.Visible)
                {
                    // A box can be seen on several ticks before it closes; the Tag makes sure its
                    // text is recorded only once.
                    if (f.Tag == null)
                    {
                        // The message text is read from the box form's non-public msgbox_text
                        // field; if the field is absent, the form's Text is taken instead.
                        System.Reflection.FieldInfo text = f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        boxes.Add(text == null ? f.Text : (string)text.GetValue(f));
                    }
                    f.Tag = "closed";
                    // The close is posted to the box's own thread, because a box shown by the
                    // worker thread belongs to that thread.
                    f.BeginInvoke(new MethodInvoker(f.Close));
                }
        }

        /// <summary>Collects the batch (处理已经归集成本), then runs the step on it with the scheme.</summary>
        static void CollectAndRun(FormMain form, string step, string scheme, string batch)
        {
            // Collection always runs with scheme F1, whatever scheme the step uses; neither run
            // may show a message box.
            Assert.Empty(Run(form, "处理已经归集成本", "F1", batch));
            Assert.Empty(Run(form, step, scheme, batch));
        }

        /// <summary>The rows of a query, each as its columns joined by spaces, numbers rounded to cents.</summary>
        internal static List<string> Rows(string sql)
        {
            List<string> rows = new List<string>();
            foreach (System.Data.DataRow r in Global.GetTable(sql).Rows)
            {
                List<string> cells = new List<string>();
                foreach (object o in r.ItemArray)
                    cells.Add(o is double ? Math.Round((double)o, 2).ToString(System.Globalization.CultureInfo.InvariantCulture) : Global.o2s(o).Trim());
                rows.Add(string.Join(" ", cells));
            }
            return rows;
        }

        [Fact]
        public void WholeExpenseRunSharesTheBatchByFixedRatiosAndBases()
        {
            FormMain form = Period("vt_alloc_zc");
            // The run must finish without a single message box.
            Assert.Empty(Run(form, "支出成本处理", "F1", "B1"));
            // Z01 1000: 内科 120% and 外科 80% of an even share, 600/400; Z02 300: 150/150; then even over each department's staff
            Assert.Equal(new[] { "Z01 0101 001 300", "Z01 0101 003 300", "Z01 0102 002 400", "Z02 0101 001 75", "Z02 0101 003 75", "Z02 0102 002 150" },
                Rows("select xmbm, zrzx, rygh, sj from tb01202403_zc_r where xmlx='支出' and bgly='B1' and sj<>0 order by 1, 2, 3"));
            // Every B1 row of hssj_y is marked processed (sfcl 1).
            Assert.Equal(new[] { "1" }, Rows("select distinct sfcl from tb01202403_hssj_y where bgly='B1'"));
        }

        [Fact]
        public void AuxiliaryStepSpreadsTheCentresCostByItsBasis()
        {
            FormMain form = Period("vt_alloc_fz");
            Assert.Empty(Run(form, "处理已经归集成本", "F1", "B2"));
            // After collection, B2's 200 sits whole on 0201's only staff member, 004.
            Assert.Equal(new[] { "0201 004 200" }, Rows("select zrzx, rygh, sj from tb01202403_zc_r where bgly='B2'"));
            Assert.Empty(Run(form, "辅助成本", "F1", "B2"));
            // 200 to 内科 and 外科 at 3:1, then evenly over 内科's staff
            Assert.Equal(new[] { "0101 001 75", "0101 003 75", "0102 002 50" },
                Rows("select zrzx, rygh, fzcb_zr_sj from tb01202403_zc_r where bgly='B2' and xmlx='辅助' order by 1, 2"));
            // The source row records the 200 that was spread and has cl_fzcb set to 1.
            Assert.Equal(new[] { "200 1" }, Rows("select fzcb_zc_sj, cl_fzcb from tb01202403_zc_r where bgly='B2' and xmlx='支出'"));
        }

        [Fact]
        public void IndirectBenefitStepSpreadsTheCentresCostByItsBasis()
        {
            FormMain form = Period("vt_alloc_jj");
            CollectAndRun(form, "间接效益成本", "F1", "B3");
            // 400 goes to 内科 and 外科 at 3:1 under YJ3, giving 300 and 100; 内科's 300 then splits
            // evenly, 150 to each of 001 and 003.
            Assert.Equal(new[] { "0101 001 150", "0101 003 150", "0102 002 100" },
                Rows("select zrzx, rygh, jjcb_zr_sj from tb01202403_zc_r where bgly='B3' and xmlx='间接效益' order by 1, 2"));
        }

        [Fact]
        public void InDepartmentStepMovesTheTransferorsCostToTheReceiver()
        {
            FormMain form = Period("vt_alloc_kn");
            CollectAndRun(form, "科内转移", "F1", "B1");
            // Under F1, 001's share of Z01 is 300 (内科's 600 split in two); all of it leaves 001 as
            // knzc_sj, and nothing comes in.
            Assert.Equal(new[] { "Z01 001 300 0" }, Rows("select xmbm, rygh, knzc_sj, knzr_sj from tb01202403_zc_r where bgly='B1' and xmlx='支出' and knzc_sj<>0"));
            // The 300 comes back as a new 科内转入 row for receiver 003, flagged cl_knzy 1.
            Assert.Equal(new[] { "Z01 0101 003 300 1" }, Rows("select xmbm, zrzx, rygh, knzr_sj, cl_knzy from tb01202403_zc_r where bgly='B1' and xmlx='科内转入'"));
        }

        /// <summary>What the allocation steps write: _zc_R (unset indirect-benefit columns read as 0), the ratio tables, sfcl.</summary>
        static List<string> State()
        {
            List<string> rows = Rows("select xmbm, xmlx, zrzx, rygh, bgly, sj, fzcb_zc_sj, fzcb_zr_sj, knzc_sj, knzr_sj, coalesce(jjcb_zc_sj, 0),"
                + " coalesce(jjcb_zr_sj, 0), cl_fzcb, cl_knzy, coalesce(cl_jjcb, 0) from tb01202403_zc_r order by 1, 2, 3, 4, 5");
            // The sort keys give each table a fixed row order, so equal contents always produce
            // equal lists.
            rows.AddRange(Rows("select * from tb01202403_fpxs_k order by 1, 2, 3, 4, 6"));
            rows.AddRange(Rows("select * from tb01202403_fpxs_r order by 1, 2, 3, 4, 5, 7"));
            rows.AddRange(Rows("select * from tb01202403_zc_r_fz order by 1, 2, 3, 4, 5, 7"));
            rows.AddRange(Rows("select 'Y', bgly, sfcl from tb01202403_hssj_y union all select 'K', bgly, sfcl from tb01202403_hssj_k order by 1, 2, 3"));
            return rows;
        }

        [Fact]
        public void EachUndoReturnsTheTablesToTheirStateBeforeItsStep()
        {
            FormMain form = Period("vt_alloc_undo");
            // State of the period before anything is collected; the final undo must restore it
            // exactly.
            List<string> before = State();
            Assert.Empty(Run(form, "处理已经归集成本", "F1", "B1", "B2", "B3"));
            List<string> collected = State();
            // Collection must change something; otherwise the equalities below would prove
            // nothing.
            Assert.NotEqual(before, collected);
            // Each entry holds a step, its undo and the batch it runs on; the undo must bring the
            // tables back to the collected state, not to the original one.
            foreach (string[] step in new[] { new[] { "辅助成本", "撤销辅助分配数据", "B2" }, new[] { "间接效益成本", "撤销间接效益分配数据", "B3" }, new[] { "科内转移", "撤销科内转移数据", "B1" } })
            {
                Assert.Empty(Run(form, step[0], "F1", step[2]));
                Assert.NotEqual(collected, State());
                Assert.Empty(Run(form, step[1], "F1", step[2]));
                Assert.Equal(collected, State());
            }
            // Undoing the expense allocation of all three batches also undoes their collection.
            Assert.Empty(Run(form, "撤销支出分配数据", "F1", "B1", "B2", "B3"));
            Assert.Equal(before, State());
        }

        [Fact]
        public void IncomeIsSharedOverStaffByItsRatiosAndItsUndoRemovesIt()
        {
            FormMain form = Period("vt_alloc_sr");
            // The only box shown is the completion message 处理完毕.
            Assert.Equal(new[] { "处理完毕" }, Run(form, "处理收入数据", "F1", "S1"));
            Assert.Equal(new[] { "S01 0101 001 600", "S01 0101 003 300" }, Rows("select xmbm, zrzx, rygh, sj from tb01202403_sr_r where bgly='S1' order by 3"));
            Assert.Equal(new[] { "1" }, Rows("select sfcl from tb01202403_hssj_k where bgly='S1'"));
            // Clearing removes every row of sr_r, not only those of S1, and sets S1 back to
            // unprocessed.
            Assert.Empty(Run(form, "清除收入分配数据", "F1", "S1"));
            Assert.Empty(Rows("select * from tb01202403_sr_r"));
            Assert.Equal(new[] { "0" }, Rows("select sfcl from tb01202403_hssj_k where bgly='S1'"));
        }

        [Fact]
        public void AuxiliaryStepTakesANetIncomeBasisFromTheCentresParticipants()
        {
            FormMain form = Period("vt_alloc_fzsr");
            string t = "tb01202403";
            // scheme F2: 供应室 spread by the net income of its participants (cyry_fz), staff of cost class 01 医生
            Sql("insert into " + t + "_sxdy (dxlx, sxlx, dm, mc) values('员工角色', '成本分类', '01', '医生')");
            // Every staff row, the participants included, gets cost class 医生, the class that YJ6's
            // ryfl 01 names.
            Sql("update " + t + "_rydy set cbfl='医生'");
            Sql("insert into " + t + "_ftyj (bm, mc, lx, sjly, ryfl, tj) values('YJ6', '净收入', '科室分配依据', '按收入分配', '01', '参与分配的净收入')");
            // an income basis whose condition is not filled in yet, used by no scheme
            Sql("insert into " + t + "_ftyj (bm, mc, lx, sjly, ryfl, tj) values('YJ7', '项目收入', '科室分配依据', '按收入分配', '01', '')");
            Sql("insert into " + t + "_fpyjbl (zc_bh, zc_lx, fpfw, xm_bm, zrzx_bm, fpyj_bm, bl) values('F2', '辅助', '科室', '0201', '##', 'YJ6', 100)");
            foreach (string ks in new[] { "0101", "0102" })
                Sql("insert into " + t + "_fpyjbl (zc_bh, zc_lx, fpfw, xm_bm, zrzx_bm, fpyj_bm, bl) values('F2', '辅助', '个人', '0201', '" + ks + "', 'YJ2', 100)");
            // Net income per department: 内科 500 + 300 = 800, 外科 200.
            foreach (string[] sr in new[] { new[] { "0101", "001", "500" }, new[] { "0101", "003", "300" }, new[] { "0102", "002", "200" } })
                Sql("insert into " + t + "_sr_r (xmbm, zrzx, rygh, datetime, bgly, sj) values('S01', '" + sr[0] + "', '" + sr[1] + "', '202403', 'S1', " + sr[2] + ")");
            CollectAndRun(form, "辅助成本", "F2", "B2");
            // 200 at 800:200, then evenly over 内科's staff
            Assert.Equal(new[] { "0101 001 80", "0101 003 80", "0102 002 40" },
                Rows("select zrzx, rygh, fzcb_zr_sj from tb01202403_zc_r where bgly='B2' and xmlx='辅助' order by 1, 2"));
        }

        [Fact]
        public void TickingNothingRunsNothing()
        {
            FormMain form = Period("vt_alloc_none");
            FormProgressNew before = Global.formProgress;
            // With nothing ticked, the chooser's own message is the only box, and no progress form
            // appears.
            Assert.Equal(new[] { "没有选择要处理的报表" }, Run(form, "支出成本处理", "F1"));
            Assert.Same(before, Global.formProgress);
            // Every row of hssj_y stays unprocessed.
            Assert.Equal(new[] { "0" }, Rows("select distinct sfcl from tb01202403_hssj_y"));
        }

        [Fact]
        public void ClearingASchemeRemovesAllItsSettings()
        {
            FormMain form = Period("vt_alloc_clear");
            // A row of a second scheme, F2, which clearing F1 must leave alone.
            Sql("insert into tb01202403_fpbl (zc_bh, zc_lx, fpfw, xm_bm, zrzx_bm, bl) values('F2', '支出', '个人', 'Z01', '0101', 100)");
            // No batch is ticked; this job acts on the scheme chosen in the chooser.
            Assert.Empty(Run(form, "清除分配依据中的作废项", "F1"));
            // After the clear, only the F2 row is left across both ratio tables.
            Assert.Equal(new[] { "F2" }, Rows("select zc_bh from tb01202403_fpbl union all select zc_bh from tb01202403_fpyjbl"));
            // The participant tables cyks, cyry_fz, cyry_llxtcb and cyry_zc are emptied as well.
            Assert.Equal(new[] { "0 0 0 0" }, Rows("select (select count(*) from tb01202403_cyks), (select count(*) from tb01202403_cyry_fz),"
                + " (select count(*) from tb01202403_cyry_llxtcb), (select count(*) from tb01202403_cyry_zc)"));
        }

        [Fact]
        public void CleaningASchemeRemovesTheRowsOfADeletedDepartmentOnly()
        {
            FormMain form = Period("vt_alloc_clean");
            // Removes 外科 from the department list while its ratio, basis and participant rows stay
            // behind.
            Sql("delete from tb01202403_zrzx where bm='0102'");
            Assert.Empty(Run(form, "清除分配依据中的不存在项", "F1"));
            // Only 外科's fixed ratio for Z01 goes; 内科's row stays.
            Assert.Equal(new[] { "Z01 0101" }, Rows("select xm_bm, zrzx_bm from tb01202403_fpbl"));
            Assert.Equal(new[] { "Z01 0101", "Z02 0101" }, Rows("select xm_bm, zrzx_bm from tb01202403_fpyjbl where zc_lx='支出' and fpfw='个人' and xm_bm in ('Z01', 'Z02') order by 1"));
            // Each centre keeps 内科 as a receiving department and loses 外科.
            Assert.Equal(new[] { "0201 0101", "0301 0101" }, Rows("select xm, zrzx from tb01202403_cyks order by 1"));
        }

        [Fact]
        public void IndirectBenefitStepSpreadsTheDrugBatchesSuppliesCostOverIncome()
        {
            FormMain form = Period("vt_alloc_yp");
            string t = "tb01202403";
            // batch *3: supplies W01 100 at the pharmacy 0401 (药品, jjcbzx 2); spread by the staff's income S02 of a
            // main sheet S2 (001: 300, 002: 100), as tbyyjbxx_zt pairs them (ypft_cbxm_wc / ypft_srxm_wc)
            Sql("insert into " + t + "_zrzx (bm, mc, nbbm, jjcbzx, mzsx) values('0401', '药房', '0401', 2, '药品')");
            Sql("insert into " + t + "_rydy (gh, xm, zrzx, nbbm, zrzx_code) values('006', '孙八', '药房', '006', '0401')");
            Sql("insert into " + t + "_hssj_r (xmbm, type, zrzx, rygh, datetime, bgly, sj) values('YJ2', '支出分配依据', '0401', '006', '20240301', 'G1', 1)");
            Sql("insert into " + t + "_fpyjbl (zc_bh, zc_lx, fpfw, xm_bm, zrzx_bm, fpyj_bm, bl) values('F1', '支出', '个人', 'W01', '0401', 'YJ2', 100)");
            Sql("insert into " + t + "_hssj_k (xmbm, xmnm, type, zrzx, zrzxnm, datetime, bgly, sj) values('W01', 'W01', '支出', '0401', '0401', '20240301', '*3', 100)");
            // These two entries pair cost item W01 with income item S02 for account set 01.
            Sql("insert into tbyyjbxx_zt (zt, mc, sj) values('01', 'ypft_cbxm_wc1', 'W01')");
            Sql("insert into tbyyjbxx_zt (zt, mc, sj) values('01', 'ypft_srxm_wc1', 'S02')");
            // S2 is a main income sheet (zcfl 主表); its rows give the weights 001: 300 and 002:
            // 100.
            Sql("insert into " + t + "_bggl (no, type, zcfl, mc) values('S2', '收入', '主表', '门诊收入')");
            Sql("insert into " + t + "_hssj_r (xmbm, type, zrzx, rygh, datetime, bgly, sj) values('S02', '收入', '0101', '001', '20240301', 'S2', 300)");
            Sql("insert into " + t + "_hssj_r (xmbm, type, zrzx, rygh, datetime, bgly, sj) values('S02', '收入', '0102', '002', '20240301', 'S2', 100)");
            CollectAndRun(form, "间接效益成本", "F1", "*3");
            // 100 at 300:100 gives 75 to 001 in 内科 and 25 to 002 in 外科, each recorded with 0401 as
            // zrzx_from.
            Assert.Equal(new[] { "W01 间接效益 0401 0101 001 75", "W01 间接效益 0401 0102 002 25" },
                Rows("select xmbm, xmlx, zrzx_from, zrzx, rygh, sj from " + t + "_zc_r_fz order by 4"));
            // The run leaves a 药品成本分摊 row in rwxx with sj 1, and the undo below removes it
            // together with the zc_r_fz rows.
            Assert.Equal(new[] { "1" }, Rows("select sj from " + t + "_rwxx where mc='药品成本分摊'"));
            Assert.Empty(Run(form, "撤销间接效益分配数据", "F1", "*3"));
            Assert.Empty(Rows("select * from " + t + "_zc_r_fz"));
            Assert.Empty(Rows("select sj from " + t + "_rwxx where mc='药品成本分摊'"));
        }
    }
}
