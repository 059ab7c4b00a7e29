/*
 * Builds a report sheet and turns it into print items with ClassPrint.CreatePrintCellInfo. It then
 * counts the pages that ClassPrint lays out, first at the stored scale and again after the page
 * settings row's dyfs column is set to 1. Pages reaches the private PrintDocument by reflection
 * and swaps in a PreviewPrintController, so printing renders into memory with no dialog or
 * printer. The extern alias takes OleDbConnection from the assembly referenced under the app
 * alias.
 */
extern alias app;
using System.Drawing.Printing;
using System.Reflection;
using Microsoft.Office.Interop.Owc11;
using VELRETRO;
using Xunit;
using OleDbConnection = app::System.Data.OleDb.OleDbConnection;

namespace VELRETRO.Tests
{
    public class PrintTests
    {
        /// <summary>A merged title over A1:C1, then 100 bordered body rows, and a footer below them in A103.</summary>
        static Worksheet Report()
        {
            Worksheet sheet = new SpreadsheetClass().ActiveSheet;
            Global.SetRangeText(sheet, "A1", "收入报表");
            Global.Merge(sheet.get_Range("A1", "C1"));
            for (int row = 2; row <= 101; row++)
            {
                Global.SetRangeText(sheet, "A" + row, "科室" + row);
                Global.SetRangeText(sheet, "B" + row, row * 10);
            }
            sheet.get_Range("A2", "C101").Borders.LineStyle = XlLineStyle.xlContinuous;
            Global.SetRangeText(sheet, "A103", "制表人");
            return sheet;
        }

        /// <summary>
        /// The pages that the program's own PrintPage handler lays out, counted without a dialog; a second job on the
        /// same printer, as when printing from the preview, lays out the same pages.
        /// </summary>
        static int Pages(string tbcell, string tbline, OleDbConnection conn)
        {
            ClassPrint print = new ClassPrint(tbcell, tbline, Global.str_t_BGPageSet, "R1", "收入", conn);
            // prntDoc is private, so the NonPublic | Instance lookup is needed; if the field is
            // renamed, GetField returns null and GetValue throws.
            PrintDocument doc = (PrintDocument)typeof(ClassPrint).GetField("prntDoc", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(print);
            PreviewPrintController preview = new PreviewPrintController();
            doc.PrintController = preview;
            doc.Print();
            int pages = preview.GetPreviewPageInfo().Length;
            // The same controller is reused, so the second GetPreviewPageInfo reports only the
            // second job's pages.
            doc.Print();
            Assert.Equal(pages, preview.GetPreviewPageInfo().Length);
            return pages;
        }

        [Fact]
        public void CellsMergesAndBordersBecomePrintItemsAndPagesFollowTheScale()
        {
            Database.WithPeriodTables("vt_print");
            OleDbConnection conn = Global.ConnectDB();
            // The page settings row for R1 and 收入 has to exist before CreatePrintCellInfo and
            // Pages read it.
            Global.ExecuteSQL("insert into " + Global.str_t_BGPageSet + " values('R1','收入',1,0,0,0,0,0,100,'A1:C1',9,0,'A103')");
            Worksheet sheet = Report();
            string cell = Global.GetTempTableName(), line = Global.GetTempTableName();

            ClassPrint.CreatePrintCellInfo(sheet, Global.str_t_BGPageSet, "R1", "收入", cell, line, conn);
            Assert.Equal("1 收入报表 216", Global.GetSingValue("select cast(celltype as varchar) + ' ' + celltext + ' ' + cast(r - l as varchar) from " + cell + " where cell='A1:C1'"));
            // B2 holds row 2 times 10, so 20, as written by the loop in Report.
            Assert.Equal("0 20 2 16777215", Global.GetSingValue("select cast(celltype as varchar) + ' ' + celltext + ' ' + cast(ha as varchar) + ' ' + cast(bclr as varchar) from " + cell + " where cell='B2'"));
            // 1200 matches 100 bordered rows × 3 columns × 4 cell edges.
            Assert.Equal("1200", Global.GetSingValue("select count(*) from " + line + " where linetype=0"));
            Assert.Equal(2, Pages(cell, line, conn));

            Global.ExecuteSQL("update " + Global.str_t_BGPageSet + " set dyfs=1");
            // Fresh temp tables keep the second run's items apart from the first run's.
            cell = Global.GetTempTableName(); line = Global.GetTempTableName();
            ClassPrint.CreatePrintCellInfo(sheet, Global.str_t_BGPageSet, "R1", "收入", cell, line, conn);
            Assert.Equal(1, Pages(cell, line, conn));
            conn.Close();
        }
    }
}
