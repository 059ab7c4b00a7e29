using System.IO;
using System.Windows.Forms;
using Microsoft.Office.Interop.Owc11;
using VELRETRO;
using Xunit;

namespace VELRETRO.Tests
{
    /// <summary>The report window (报表 menu), each job through its button.</summary>
    public class ReportWindowTests
    {
        static readonly string Dir = Path.GetTempPath();

        /// <summary>Started on period 202403 with the 报表 items allowed; unit 0101 内科 in _KHDY and the budget's unit table.</summary>
        static FormMain Start(string schema)
        {
            Database.WithPeriodTables(schema);
            Global.ExecuteSQL("insert into tbQX_zt (zt, gh, qx) values('01', 'postgres', 'syvenex|报表|考核报表')");
            Global.ExecuteSQL("insert into tbQX_zt (zt, gh, qx) values('01', 'postgres', 'syvenex|报表|预算报表')");
            Global.ExecuteSQL("insert into " + Global.str_t_khdy + " (bm, mc) values('0101', '内科')");
            Global.ExecuteSQL("insert into " + Global.str_ys_zrzx + " (bm, mc) values('0101', '内科')");
            FormMain main = Program.Start();
            main.Show();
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
            string frame = Path.Combine(Dir, bh + "frame.htm"), qsgs = Path.Combine(Dir, bh + "qsgs.txt");
            sheet.Export(frame, SheetExportActionEnum.ssExportActionNone, SheetExportFormat.ssExportHTML);
            File.WriteAllLines(qsgs, formulas);
            Global.ExecuteSQL("insert into " + tables + " (no, type, version) values('" + bh + "', '" + type + "', '20240101')");
            Assert.True(Global.SaveFileToDB("update " + tables + " set frame=@image where no='" + bh + "'", "image", frame));
            Assert.True(Global.SaveFileToDB("update " + tables + " set qsgs=@image where no='" + bh + "'", "image", qsgs));
            foreach (string a in attributes)
            {
                string[] p = a.Split(' ');
                Global.ExecuteSQL("insert into " + bgdysx + " values('" + bh + "', '" + type + "', '" + p[0] + "', '" + p[1] + "', '" + p[2] + "', '" + p[3] + "', '')");
            }
        }

        /// <summary>Opens the window from the menu, picks the report and unit, and clicks 计算.</summary>
        static FormReport Compute(FormMain main, bool budget, string bh)
        {
            (budget ? main.barButtonItemReportYS : main.barButtonItemReportKH).PerformClick();
            FormReport form = (FormReport)main.MdiChildren[main.MdiChildren.Length - 1];
            form.comboReport.SelectedIndex = form.comboReport.FindString(bh + "  ");
            form.comboUnit.SelectedIndex = 0;
            form.buttonCompute.PerformClick();
            Global.formProgress.m_thread.Join();
            return form;
        }

        static string Cell(FormReport form, string cell)
        {
            return Global.o2s(form.axSpreadsheet.ActiveSheet.get_Range(cell, cell).get_Value(XlRangeValueType.xlRangeValueDefault));
        }

        [Fact]
        public void Scratch()
        {
            FormMain main = Start("vt_rw_scratch");
            Global.ExecuteSQL("insert into tb01202403_khsj_k values('1001', '考核', '0101', '202403', 'K0', '120', 0)");
            Report(Global.str_t_bggl, " tb01202403_Tables ", " tb01202403_bgdysx ", "K1", "考核查询", "固定式",
                new[] { "A1=科室", "B1=门诊收入", "A2=内科" },
                new[] { "B2=/X1001/K0101", "B3=/X1001/BK0", "B4=/X1001", "B5=/X1001/K0101/BK0", "C2=B2*2" },
                "1-0 责任中心名称 列 ", "2-0 项目代码 行 1001");
            FormReport form = Compute(main, false, "K1");
            foreach (string c in new[] { "A1", "B1", "A2", "B2", "B3", "B4", "B5", "C2" })
                System.Console.WriteLine(c + " = " + Cell(form, c));
 System.Console.WriteLine("" + typeof(ClassKHCacu).GetField("m_strTableName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null) + typeof(ClassKHCacu).GetField("m_strDateTimeCur", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null));
            System.Console.WriteLine(Global.m_strLastErr + " items " + form.comboReport.Items.Count + " sel " + form.comboReport.SelectedIndex + " " + form.comboReport.Text + " units " + form.comboUnit.Items.Count + form.m_arrayBGDYSX.Count);
        }
    }
}
