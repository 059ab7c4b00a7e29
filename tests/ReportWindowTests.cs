/*
 * Drives the report window through the main menu and its buttons, against a database that Start
 * prepares for each test. It checks the sheet's cells after a compute and the rows written by
 * save, batch and delete. Report stores each report's definition, its exported HTML layout, its
 * formula text and its print attributes. Compute opens the window, picks the report and unit,
 * clicks 计算 and waits for the progress thread. A click that opens a modal dialog blocks the test
 * until the dialog closes, so OnDialog answers it from a timer. The static lists record what
 * Dispose releases, and xUnit calls Dispose after each test.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.Office.Interop.Owc11;
using VELRETRO;
using Xunit;

namespace VELRETRO.Tests
{
    /// <summary>The report window (报表 menu), each job through its button.</summary>
    public class ReportWindowTests : System.IDisposable
    {
        static readonly string Dir = Path.GetTempPath();
        /// <summary>
        /// Static, because the static helpers OnDialog and Start fill these lists; Dispose empties
        /// them after every test.
        /// </summary>
        static readonly List<Timer> timers = new List<Timer>();
        static readonly List<Form> shown = new List<Form>();

        /// <summary>After each test: its dialog timers disposed and its main window closed.</summary>
        public void Dispose()
        {
            // A timer that never found a modal window would otherwise keep ticking and act on a
            // dialog in a later test.
            timers.ForEach(t => t.Dispose());
            timers.Clear();
            shown.ForEach(f => f.Close());
            shown.Clear();
        }

        /// <summary>Started on period 202403 with the 报表 items allowed; unit 0101 内科 in _KHDY and the budget's unit table.</summary>
        static FormMain Start(string schema)
        {
            Database.WithPeriodTables(schema);
            // Each row allows one 报表 item for user postgres under zt 01.
            Global.ExecuteSQL("insert into tbQX_zt (zt, gh, qx) values('01', 'postgres', 'syvenex|报表|考核报表')");
            Global.ExecuteSQL("insert into tbQX_zt (zt, gh, qx) values('01', 'postgres', 'syvenex|报表|预算报表')");
            // The unit goes into both unit tables, so comboUnit has an entry whichever menu opens
            // the window; Compute selects index 0.
            Global.ExecuteSQL("insert into " + Global.str_t_khdy + " (bm, mc) values('0101', '内科')");
            Global.ExecuteSQL("insert into " + Global.str_ys_zrzx + " (bm, mc) values('0101', '内科')");
            FormMain main = Program.Start();
            main.Show();
            shown.Add(main);
            return main;
        }

        /// <summary>
        /// Report bh in bggl with its layout (cells "A1=text") and formula file (lines) in tables, version 20240101,
        /// and the print attributes of its columns in bgdysx ("1-0 责任中心名称 列 ", "2-0 项目代码 行 1001").
        /// </summary>
        static void Report(string bggl, string tables, string bgdysx, string bh, string type, string fpfs, string[] cells, string[] formulas, params string[] attributes)
        {
            Global.ExecuteSQL("insert into " + bggl + " (no, type, mc, fspl, fpfs) values('" + bh + "', '" + type + "', '报表" + bh + "', '', '" + fpfs + "')");
            SpreadsheetClass sheet = new SpreadsheetClass();
            foreach (string c in cells)
                Global.SetRangeText(sheet.ActiveSheet, c.Substring(0, c.IndexOf("=")), c.Substring(c.IndexOf("=") + 1));
            // Files are named by report number only. Y3 overwrites its files three times, which is
            // harmless because each file is saved to the database before the next export.
            string frame = Path.Combine(Dir, bh + "frame.htm"), qsgs = Path.Combine(Dir, bh + "qsgs.txt");
            sheet.Export(frame, SheetExportActionEnum.ssExportActionNone, SheetExportFormat.ssExportHTML);
            File.WriteAllLines(qsgs, formulas);
            Global.ExecuteSQL("insert into " + tables + " (no, type, version) values('" + bh + "', '" + type + "', '20240101')");
            // The update matches on no and type but not version, so a report stored twice under
            // the same number and type in one table would have both rows updated.
            Assert.True(Global.SaveFileToDB("update " + tables + " set frame=@image where no='" + bh + "' and type='" + type + "'", "image", frame));
            Assert.True(Global.SaveFileToDB("update " + tables + " set qsgs=@image where no='" + bh + "' and type='" + type + "'", "image", qsgs));
            foreach (string a in attributes)
            {
                // "2-0 项目代码 行 1001" splits into 2-0, 项目代码, 行 and 1001. The trailing space in "1-0
                // 责任中心名称 列 " gives an empty fourth part. A spec with fewer than four parts throws
                // IndexOutOfRangeException.
                string[] p = a.Split(' ');
                Global.ExecuteSQL("insert into " + bgdysx + " values('" + bh + "', '" + type + "', '" + p[0] + "', '" + p[1] + "', '" + p[2] + "', '" + p[3] + "', '')");
            }
        }

        /// <summary>Opens the window from the menu, picks the report and unit, and clicks 计算.</summary>
        static FormReport Compute(FormMain main, bool budget, string bh)
        {
            (budget ? main.barButtonItemReportYS : main.barButtonItemReportKH).PerformClick();
            // The window opened by the click is the last MDI child.
            FormReport form = (FormReport)main.MdiChildren[main.MdiChildren.Length - 1];
            // FindString matches a prefix, so the two trailing spaces keep K1 from matching K10.
            // Passing "Y3  考核查询" narrows the match to the entry that continues with that type.
            form.comboReport.SelectedIndex = form.comboReport.FindString(bh + "  ");
            form.comboUnit.SelectedIndex = 0;
            form.buttonCompute.PerformClick();
            // The compute runs on the progress window's thread; joining it makes sure the cells
            // are filled before the asserts read them.
            Global.formProgress.m_thread.Join();
            return form;
        }

        static string Cell(FormReport form, string cell)
        {
            // An empty cell comes back as "", as the no-report test relies on.
            return Global.o2s(form.axSpreadsheet.ActiveSheet.get_Range(cell, cell).get_Value(XlRangeValueType.xlRangeValueDefault));
        }

        /// <summary>Acts on the next modal window (message box, dialog) from a timer on the window thread.</summary>
        static void OnDialog(System.Action<Form> act)
        {
            // A Windows Forms timer ticks through the message loop, and that loop keeps running
            // inside a modal dialog. So the tick can reach the dialog while PerformClick is still
            // blocked.
            Timer timer = new Timer { Interval = 300 };
            timers.Add(timer);
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                    if (f.Modal)
                    {
                        // The timer is stopped before act runs, so a later tick during act, for
                        // example while a preview prints, can't act a second time.
                        timer.Stop();
                        act(f);
                        return;
                    }
            };
            // The timer must start before the click, because PerformClick returns only after the
            // dialog closes.
            timer.Start();
        }

        /// <summary>Assessment rows: 120 for 内科 on 0305 (department) and 30 for 007 on 0306 (person), report K0.</summary>
        static void AssessmentData()
        {
            // 120 goes to unit 0101 on 0305 in the department table and 30 to person 007 on 0306
            // in the person table, both under report K0.
            Global.ExecuteSQL("insert into tb01202403_khsj_k values('1001', '考核', '0101', '20240305', 'K0', '120', 0)");
            Global.ExecuteSQL("insert into tb01202403_khsj_r values('1001', '考核', '0101', '007', '20240306', 'K0', '30', 0)");
        }

        [Fact]
        public void AssessmentReportsComputeForEachKind()
        {
            FormMain main = Start("vt_rw_kh");
            AssessmentData();
            Report(Global.str_t_bggl, " tb01202403_Tables ", " tb01202403_bgdysx ", "K1", "考核查询", "固定式",
                new[] { "A1=科室", "B1=门诊收入", "C1=两倍", "A2=内科" }, new[] { "B2=/X1001/K0101", "B3=/X1001/BK0", "C2=B2*2" },
                "1-0 责任中心名称 列 ", "2-0 项目代码 行 1001");
            Report(Global.str_t_bggl, " tb01202403_Tables ", " tb01202403_bgdysx ", "K2", "考核查询", "活动式",
                new[] { "A1=科室代码", "B1=科室", "C1=门诊收入" }, new[] { "/X1001=/X1001/BK0" },
                "1-0 责任中心代码 列 ", "2-0 责任中心名称 列 ", "3-0 项目代码 行 1001");
            Report(Global.str_t_bggl, " tb01202403_Tables ", " tb01202403_bgdysx ", "K3", "考核查询", "账簿式",
                new[] { "A1=日期", "B1=摘要", "C1=门诊收入" }, new[] { "/X1001=/X1001/BK0" },
                "1-0 日期 列 ", "2-0 摘要 列 ", "3-0 项目代码 行 1001");

            FormReport form = Compute(main, false, "K1");
            // 150 is 120 + 30 and C2 doubles it to 300; B3 sums report K0's rows, giving 150 as
            // well.
            Assert.Equal(new[] { "内科", "150", "300", "150" }, new[] { Cell(form, "A2"), Cell(form, "B2"), Cell(form, "C2"), Cell(form, "B3") });
            form = Compute(main, false, "K2");
            // The 活动式 report writes one row per unit; A3 stays empty because 0101 is the only
            // unit.
            Assert.Equal(new[] { "0101", "内科", "150", "" }, new[] { Cell(form, "A2"), Cell(form, "B2"), Cell(form, "C2"), Cell(form, "A3") });
            form = Compute(main, false, "K3");
            // The 账簿式 report writes one row per dated record: 120 on 20240305 and 30 on 20240306.
            Assert.Equal(new[] { "20240305", "120", "20240306", "30" }, new[] { Cell(form, "A2"), Cell(form, "C2"), Cell(form, "A3"), Cell(form, "C3") });
        }

        [Fact]
        public void BudgetReportsComputeForEachKind()
        {
            FormMain main = Start("vt_rw_ys");
            Global.ExecuteSQL("insert into " + Global.str_ys_data_k + " values('1001', '考核', '0101', '202403', 'Y0', '', 120)");
            Global.ExecuteSQL("insert into " + Global.str_ys_data_r + " values('1001', '考核', '0101', '007', '202403', 'Y0', '', 30)");
            Report(Global.str_ys_bggl, Global.str_ys_tables, Global.str_ys_bgdysx, "Y1", "预算查询", "固定式",
                new[] { "A1=科室", "B1=门诊收入", "C1=两倍", "A2=内科" }, new[] { "B2=/X1001/K0101", "C2=B2*2" },
                "1-0 责任中心名称 列 ", "2-0 项目代码 行 1001");
            Report(Global.str_ys_bggl, Global.str_ys_tables, Global.str_ys_bgdysx, "Y2", "考核查询", "活动式",
                new[] { "A1=科室代码", "B1=科室", "C1=门诊收入" }, new[] { "/X1001=/X1001/BY0" },
                "1-0 责任中心代码 列 ", "2-0 责任中心名称 列 ", "3-0 项目代码 行 1001");
            Report(Global.str_ys_bggl, Global.str_ys_tables, Global.str_ys_bgdysx, "Y3", "考核查询", "账簿式",
                new[] { "A1=日期", "B1=摘要", "C1=门诊收入" }, new[] { "/X1001=/X1001/BY0", "D5=C5+1" },
                "1-0 日期 列 ", "2-0 摘要 列 ", "3-0 项目代码 行 1001");

            // 账簿式 reads its collection formulas from the period's version table, its fixed ones from 预算查询
            Report(Global.str_ys_bggl, " tb01202403_Tables ", " tb01202403_bgdysx ", "Y3", "考核查询", "账簿式",
                new[] { "A1=日期" }, new[] { "/X1001=/X1001/BY0" });
            // The fixed formula C5 is read from this 预算查询 row.
            Report(Global.str_ys_bggl, Global.str_ys_tables, Global.str_ys_bgdysx, "Y3", "预算查询", "账簿式",
                new[] { "A1=日期" }, new[] { "C5=/X1001/K0101" });
            FormReport form = Compute(main, true, "Y1");
            // As for K1, 120 + 30 gives 150 and the doubled cell gives 300.
            Assert.Equal(new[] { "内科", "150", "300" }, new[] { Cell(form, "A2"), Cell(form, "B2"), Cell(form, "C2") });
            form = Compute(main, true, "Y2");
            Assert.Equal(new[] { "0101", "内科", "30" }, new[] { Cell(form, "A2"), Cell(form, "B2"), Cell(form, "C2") });
            form = Compute(main, true, "Y3  考核查询");
            // A1 and C1 come from the layout stored at 281, the only Y3 layout that has C1. C5
            // gets 120 + 30 = 150, and D5 = C5 + 1 gives 151.
            Assert.Equal(new[] { "日期", "门诊收入", "150", "151" }, new[] { Cell(form, "A1"), Cell(form, "C1"), Cell(form, "C5"), Cell(form, "D5") });

            // Y4's item Y100 collects the period's income (预算经营数据来源 01) by two rules, 外科's, then 内科's
            Global.ExecuteSQL("insert into tbyyjbxx_zt (zt, mc, sj) values('01', '预算经营数据来源', '01')");
            // Y100 is the budget item that the rules below collect, and the Y4 layout maps it to
            // column 3.
            Global.ExecuteSQL("insert into " + Global.str_ys_yszb + " (bm, mc, sjlx) values('Y100', '收入', '0')");
            Global.ExecuteSQL("insert into " + Global.str_t_sr_xm + " (dm, mc) values('S01', '挂号')");
            // 100 is booked to unit 0101 and 40 to 0102, both on 20240301 under source S1.
            Global.ExecuteSQL("insert into tb01202403_hssj_r (xmbm, type, zrzx, rygh, datetime, bgly, sj) values('S01', '收入', '0101', '001', '20240301', 'S1', 100)");
            Global.ExecuteSQL("insert into tb01202403_hssj_r (xmbm, type, zrzx, rygh, datetime, bgly, sj) values('S01', '收入', '0102', '002', '20240301', 'S1', 40)");
            // Both rules belong to group 3, ordered 1 then 2: the first for unit 0102, the second
            // for 0101.
            Global.ExecuteSQL("insert into " + Global.str_t_xmcb_gs + " values('3', 1, '/XY100;/K0102=')");
            Global.ExecuteSQL("insert into " + Global.str_t_xmcb_gs + " values('3', 2, '/XY100;/K0101=')");
            Report(Global.str_ys_bggl, Global.str_ys_tables, Global.str_ys_bgdysx, "Y4", "考核查询", "活动式",
                new[] { "A1=科室代码", "B1=科室", "C1=收入" }, new[] { "!归集规则" },
                "1-0 责任中心代码 列 ", "2-0 责任中心名称 列 ", "3-0 项目代码 行 Y100");
            form = Compute(main, true, "Y4");
            // Row 2 shows unit 0101 with its 100; the 40 booked to 0102 doesn't land there.
            Assert.Equal(new[] { "0101", "100" }, new[] { Cell(form, "A2"), Cell(form, "C2") });
        }

        [Fact]
        public void ComputeWithNoReportSaysSoAndDoesNothing()
        {
            FormMain main = Start("vt_rw_none");
            main.barButtonItemReportKH.PerformClick();
            // Index 0, because this window is the only MDI child.
            FormReport form = (FormReport)main.MdiChildren[0];
            // Kept so the test can show that no new progress window, and so no job, was started.
            FormProgressNew before = Global.formProgress;
            string said = null;
            OnDialog(f =>
            {
                // Searches the dialog's private string fields for the text, so the check doesn't
                // depend on the message window's type.
                foreach (System.Reflection.FieldInfo fi in f.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance))
                    if (fi.GetValue(f) as string == "请选择报表") said = "请选择报表";
                // Setting DialogResult on a modal form closes it and lets the click return.
                f.DialogResult = DialogResult.OK;
            });
            form.buttonCompute.PerformClick();
            Assert.Equal("请选择报表", said);
            Assert.Same(before, Global.formProgress);
            Assert.Equal("", Cell(form, "A1"));
        }

        /// <summary>Report K4 (考核, 科室级): layout 科室 | 门诊收入 (1001), formula summing report K0's rows.</summary>
        static FormReport DepartmentReport(string schema)
        {
            FormMain main = Start(schema);
            AssessmentData();
            Report(Global.str_t_bggl, " tb01202403_Tables ", " tb01202403_bgdysx ", "K4", "考核", "科室级",
                new[] { "A1=科室", "B1=门诊收入" }, new[] { "/X1001=/X1001/BK0" }, "1-0 责任中心名称 列 ", "2-0 项目代码 行 1001");
            // Report K4 is computed for unit 0101 from report K0's rows.
            return Compute(main, false, "K4");
        }

        [Fact]
        public void SaveWritesTheSheetsRowsAndSkipsAnUnknownUnit()
        {
            FormReport form = DepartmentReport("vt_rw_save");
            Assert.Equal("门诊收入", Cell(form, "B1"));
            // 内科 with 88 replaces row 2. 儿科 with 5 goes in row 3, and 儿科 is in none of the unit
            // tables set up by Start.
            Global.SetRangeText(form.axSpreadsheet.ActiveSheet, "A2", "内科");
            Global.SetRangeText(form.axSpreadsheet.ActiveSheet, "B2", 88);
            Global.SetRangeText(form.axSpreadsheet.ActiveSheet, "A3", "儿科");
            Global.SetRangeText(form.axSpreadsheet.ActiveSheet, "B3", 5);
            form.buttonSave.PerformClick();
            // The 内科 row is saved under code 0101 with the period's first day, 20240301. The count
            // of 1 shows the 儿科 row was skipped.
            Assert.Equal("0101 1001 88", Global.GetSingValue("select zrzx + ' ' + xmbm + ' ' + sj from tb01202403_khsj_k where bgly='K4' and datetime='20240301'"));
            Assert.Equal("1", Global.GetSingValue("select count(*) from tb01202403_khsj_k where bgly='K4'"));
        }

        [Fact]
        public void BatchArchivesAndSavesEachDay()
        {
            FormReport form = DepartmentReport("vt_rw_batch");
            // A two-day range, so the batch runs once for each day.
            form.textDate.Text = "20240305";
            form.textDateTo.Text = "20240306";
            form.buttonBatch.PerformClick();
            Global.formProgress.m_thread.Join();
            // Each day gets one archive row with a stored frame, dated by datetime_cz.
            Assert.Equal("20240305 20240306", Global.GetSingValue("select min(datetime_cz) + ' ' + max(datetime_cz) from tb01202403_bgxx where no='K4' and frame is not null"));
            Assert.Equal("2", Global.GetSingValue("select count(*) from tb01202403_bgxx where no='K4'"));
            // Each day's compute gives unit 0101 its 150 and saves it under that day.
            Assert.Equal("0101 20240305 150, 0101 20240306 150", Global.GetSingValue("select string_agg(zrzx + ' ' + datetime + ' ' + sj, ', ' order by datetime) from tb01202403_khsj_k where bgly='K4'"));
        }

        [Fact]
        public void PreviewPrintAndPageSetupRunOnTheWindowsSheet()
        {
            FormReport form = DepartmentReport("vt_rw_print");
            int pages = 0;
            OnDialog(f =>
            {
                // Printing the preview's document into memory counts its pages without drawing on
                // screen.
                System.Drawing.Printing.PreviewPrintController preview = new System.Drawing.Printing.PreviewPrintController();
                ((PrintPreviewDialog)f).Document.PrintController = preview;
                ((PrintPreviewDialog)f).Document.Print();
                pages = preview.GetPreviewPageInfo().Length;
                f.Close();
            });
            form.buttonPreview.PerformClick();
            Assert.Equal(1, pages);

            string printer = null;
            OnDialog(f =>
            {
                printer = f.Text;
                ((IButtonControl)f.AcceptButton).PerformClick();
            });
            form.buttonPrint.PerformClick();
            Assert.Equal("Print", printer);

            // Clicking btn_Add in the page setup dialog writes the page settings row that the
            // assert below looks for.
            OnDialog(f => ((Button)f.Controls.Find("btn_Add", true)[0]).PerformClick());
            form.buttonPageSet.PerformClick();
            Assert.Equal("1", Global.GetSingValue("select count(*) from " + Global.str_t_BGPageSet + " where no='K4' and type='考核' and pleft=25 and dybl=100"));
        }

        [Fact]
        public void FormulasCheckMarksAWrongOneAndComputeWritesTwoCells()
        {
            FormReport form = DepartmentReport("vt_rw_formula");
            Global.SetRangeText(form.axSpreadsheet.ActiveSheet, "B2", 10);
            Global.SetRangeText(form.axSpreadsheet.ActiveSheet, "B3", 20);
            System.Collections.ArrayList errors = new System.Collections.ArrayList();
            OnDialog(f =>
            {
                FormFormula dialog = (FormFormula)f;
                dialog.richTextFormula.Text = "C2=B2+1\nC3=B3*2\nC4=B2@1";
                dialog.buttonCheck.PerformClick();
                errors.AddRange(dialog.listError.Items);
                dialog.richTextFormula.Select(18 + 4, 1);
                errors.Add(dialog.richTextFormula.SelectionColor.ToArgb() == System.Drawing.Color.Red.ToArgb());
                // The wrong line is removed before clicking 计算; 10 + 1 gives C2 = 11 and 20 × 2
                // gives C3 = 40.
                dialog.richTextFormula.Text = "C2=B2+1\nC3=B3*2";
                dialog.buttonCacu.PerformClick();
                dialog.Close();
            });
            form.buttonFormula.PerformClick();
            Assert.Equal(new object[] { "3行  非法字符串", true }, errors.ToArray());
            Assert.Equal(new[] { "11", "40" }, new[] { Cell(form, "C2"), Cell(form, "C3") });
        }

        [Fact]
        public void DeleteRemovesTheReportsRowsAfterConfirmation()
        {
            FormReport form = DepartmentReport("vt_rw_delete");
            // One row belongs to K4 and one to report K9, so the delete can be shown to touch only
            // its own report.
            Global.ExecuteSQL("insert into tb01202403_hisdata_k (xmbm, type, zrzx, datetime, bgly, sj) values('1001', '收入', '0101', '20240301', 'K4', 5)");
            Global.ExecuteSQL("insert into tb01202403_hisdata_k (xmbm, type, zrzx, datetime, bgly, sj) values('1001', '收入', '0101', '20240301', 'K9', 7)");
            Global.ExecuteSQL("insert into tb01202403_bgxx (no, type, datetime_cz) values('K4', '考核', '20240301')");
            // Answering No must leave both rows in place.
            OnDialog(f => f.DialogResult = DialogResult.No);
            form.buttonDelete.PerformClick();
            Assert.Equal("2", Global.GetSingValue("select count(*) from tb01202403_hisdata_k"));
            OnDialog(f => f.DialogResult = DialogResult.Yes);
            form.buttonDelete.PerformClick();
            // After Yes, only K9's row is left and K4's archive row is gone.
            Assert.Equal("K9", Global.GetSingValue("select string_agg(bgly, ',') from tb01202403_hisdata_k"));
            Assert.Equal("0", Global.GetSingValue("select count(*) from tb01202403_bgxx"));
        }
    }
}
