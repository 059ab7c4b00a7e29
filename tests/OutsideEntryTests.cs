/*
 * Drives the entries an outside program calls against small seeded period tables and checks the
 * pages and cells they produce. Each test seeds rows with Global.ExecuteSQL and stores layouts and
 * formula scripts as image columns through Store. It then calls an engine entry and reads the
 * exported sheet back through Page. Page strips the styling attributes, so the assertions compare
 * only each cell's address, merge and text. The web tests share the folder Dir, where each web
 * entry writes the sheet page Temp.htm and a wrapper page Temp1.htm that points to it.
 */
extern alias app;
using System.Collections;
using System.IO;
using AxMicrosoft.Office.Interop.Owc11;
using Microsoft.Office.Interop.Owc11;
using VELRETRO;
using Xunit;
using OleDbConnection = app::System.Data.OleDb.OleDbConnection;

namespace VELRETRO.Tests
{
    /// <summary>The entries an outside program calls (examples/OutsideProgram.cs) and the SQL-style report no window calls.</summary>
    public class OutsideEntryTests
    {
        /// <summary>
        /// One folder shared by the tests in this class; each run overwrites store.txt, Temp.htm
        /// and Temp1.htm, so every check reads only files written earlier in the same test.
        /// </summary>
        static readonly string Dir = Path.Combine(Path.GetTempPath(), "outside");

        /// <summary>Stores text as the image column `column` of the rows `where` selects in `table`.</summary>
        static void Store(string table, string column, string where, string text)
        {
            string file = Path.Combine(Dir, "store.txt");
            // The text goes through a file because SaveFileToDB reads the column's content from a
            // file path bound to the @image parameter; a false result fails the test here rather
            // than later.
            File.WriteAllText(file, text);
            Assert.True(Global.SaveFileToDB("update " + table + " set " + column + "=@image where " + where, "image", file));
        }

        /// <summary>The exported sheet with only each cell's address, merge and text.</summary>
        static string Page(string file)
        {
            // Dropping these attributes keeps the Contains checks from depending on fonts, fills
            // or borders, so a styling change does not break them; a cell then reads as data-cell,
            // data-merge and its text.
            return System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(file), " data-(type|formula|format|font|fill|align|border|locked)=\"[^\"]*\"", "");
        }

        [Fact]
        public void AssessmentWebPageHoldsTheComputedFigure()
        {
            Database.WithPeriodTables("vt_web_kh");
            Directory.CreateDirectory(Dir);
            // Both data tables keep sj as text and default sfcl to 0; the inserts below fill every
            // column of the K table by position.
            Global.ExecuteSQL("create table tb01202403_khsj_k (xmbm varchar(50), type varchar(50), zrzx varchar(50), datetime varchar(50), bgly varchar(50), sj varchar(50), sfcl int default 0)");
            Global.ExecuteSQL("create table tb01202403_khsj_r (xmbm varchar(50), type varchar(50), zrzx varchar(50), rygh varchar(50), datetime varchar(50), bgly varchar(50), sj varchar(50), sfcl int default 0)");
            Global.ExecuteSQL("insert into tb01202403_khdy (bm, mc) values('0101', '内科')");
            // These two rows for item 1001 and centre 0101, 120 from K0 and 30 from K1, are what
            // the formula at B3 must total: 120 + 30 = 150.
            Global.ExecuteSQL("insert into tb01202403_khsj_k values('1001', '考核', '0101', '202403', 'K0', '120', 0)");
            Global.ExecuteSQL("insert into tb01202403_khsj_k values('1001', '考核', '0101', '202403', 'K1', '30', 0)");
            Global.ExecuteSQL("insert into tb01202403_bggl (no, type, mc, fpfs) values('K1', '考核查询', '门诊考核', '固定式')");
            Global.ExecuteSQL("insert into tb01202403_tables (no, type, version) values('K1', '考核查询', '20240101')");
            // The layout's title spans two columns, and its col width of 96 comes back as 72 in
            // the export, as the col check below shows.
            Store("tb01202403_tables", "frame", "no='K1'", "<table><col width=96><tr><td colspan=2>门诊考核</td></tr><tr><td>科室</td><td>门诊收入</td></tr><tr><td>内科</td><td></td></tr></table>");
            // B3 takes item 1001 for centre 0101 and B4 doubles it, so the page must show 150 and
            // then 300.
            Store("tb01202403_tables", "qsgs", "no='K1'", "B3=/X1001/K0101\nB4=B3*2");

            SpreadsheetClass sheet = new SpreadsheetClass();
            // The entry returns the wrapper page's name, while the sheet itself is written to
            // Temp.htm, which the wrapper names in its HTMLURL parameter.
            Assert.Equal("Temp1.htm", ClassKHCacu.WebGetPage("K1", "", "202403", "考核查询", Dir, sheet));
            string page = Page(Path.Combine(Dir, "Temp.htm"));
            Assert.Contains("data-cell=\"A1\" data-merge=\"B1\">&#38376;&#35786;&#32771;&#26680;", page);
            Assert.Contains("<col data-col=\"1\" width=\"72\">", page);
            Assert.Contains("data-cell=\"B3\" data-merge=\"\">150</td>", page);
            Assert.Contains("data-cell=\"B4\" data-merge=\"\">300</td>", page);
            Assert.Contains("<PARAM NAME=\"HTMLURL\" VALUE=\"Temp.htm\">", File.ReadAllText(Path.Combine(Dir, "Temp1.htm")));

            // the layout's merged title prints as the page header
            Global.ExecuteSQL("insert into " + Global.str_t_BGPageSet + " values('K1','考核查询',1,0,0,0,0,0,100,'A1:B1',9,0,'')");
            OleDbConnection conn = Global.ConnectDB();
            string cell = Global.GetTempTableName(), line = Global.GetTempTableName();
            // The sheet WebGetPage filled is passed on, so the print items are built from the
            // computed page; cell and line are fresh temporary table names that receive those
            // items.
            ClassPrint.CreatePrintCellInfo(sheet.ActiveSheet, Global.str_t_BGPageSet, "K1", "考核查询", cell, line, conn);
            conn.Close();
            // celltype 1 marks the merged A1:B1 range registered in the page settings above, and
            // its text is the layout's title.
            Assert.Equal("1 门诊考核", Global.GetSingValue("select cast(celltype as varchar) + ' ' + celltext from " + cell + " where cell='A1:B1'"));
        }

        /// <summary>The budget engine reads the layout under 考核查询 and the formulas under 预算查询, from the year's tables.</summary>
        [Fact]
        public void BudgetWebPageHoldsTheComputedFigure()
        {
            Database.WithPeriodTables("vt_web_ys");
            Directory.CreateDirectory(Dir);
            Global.ExecuteSQL("insert into " + Global.str_ys_zrzx + " (bm, mc) values('0101', '内科')");
            // This single row of 500 for item 1001 and centre 0101 is the figure the script must
            // place at B3.
            Global.ExecuteSQL("insert into " + Global.str_ys_data_k + " (xmbm, type, zrzx, datetime, bgly, sjsx, sj) values('1001', '预算', '0101', '202403', 'Y0', '', 500)");
            Global.ExecuteSQL("insert into " + Global.str_ys_bggl + " (no, type, mc, fpfs) values('Y1', '考核查询', '门诊预算', '固定式')");
            Global.ExecuteSQL("insert into " + Global.str_ys_tables + " (no, type, version) values('Y1', '考核查询', '20240101')");
            Global.ExecuteSQL("insert into " + Global.str_ys_tables + " (no, type, version) values('Y1', '预算查询', '20240101')");
            // a layout saved with a formula under the figure
            SpreadsheetClass frame = new SpreadsheetClass();
            frame.get_Range("A3", "A3").Formula = "内科";
            // This formula stays in the saved layout; once the engine writes 500 into B3, it
            // recomputes to 500 + 300 = 800.
            frame.get_Range("B4", "B4").Formula = "=B3+300";
            frame.Export(Path.Combine(Dir, "frame.htm"), SheetExportActionEnum.ssExportActionNone, SheetExportFormat.ssExportHTML);
            Store(Global.str_ys_tables, "frame", "no='Y1' and type='考核查询'", File.ReadAllText(Path.Combine(Dir, "frame.htm")));
            Store(Global.str_ys_tables, "qsgs", "no='Y1' and type='预算查询'", "B3=/X1001/K0101");

            // A fresh spreadsheet is enough here, since the result is checked only through the
            // exported file.
            Assert.Equal("Temp1.htm", ClassYSCacu.WebGetPage("Y1", "", "202403", "考核查询", Dir, new SpreadsheetClass()));
            string page = Page(Path.Combine(Dir, "Temp.htm"));
            Assert.Contains("data-cell=\"B3\" data-merge=\"\">500</td>", page);
            Assert.Contains("data-cell=\"B4\" data-merge=\"\">800</td>", page);
        }

        [Fact]
        public void ScriptReportsExportTheFiguresTheirProcedurePartLeft()
        {
            Database.WithPeriodTables("vt_web_gs");
            Directory.CreateDirectory(Dir);
            Global.ExecuteSQL("create table tbks_hz (zrzx varchar(50), xmbm varchar(50), sj float)");
            Global.ExecuteSQL("insert into tb01202403_sr_k (xmbm, zrzx, datetime, bgly, sj) values('1001', '0101', '20240305', 'B1', 200)");
            Global.ExecuteSQL("insert into tb01202403_sr_k (xmbm, zrzx, datetime, bgly, sj) values('1001', '0101', '20240306', 'B2', 50)");
            // Centre 0102's row of 9 must be kept out by the #KS filter, so centre 0101 totals 200
            // + 50 = 250.
            Global.ExecuteSQL("insert into tb01202403_sr_k (xmbm, zrzx, datetime, bgly, sj) values('1001', '0102', '20240306', 'B2', 9)");
            // #KS is declared as 0101 and fills every #KS in the SQL; @过程 rebuilds TBKS_HZ, the
            // display starts at A3, and C3=B3*2 doubles the displayed total.
            string script = "VAR #KS 科室 0101\n@过程\nDELETE FROM TBKS_HZ WHERE ZRZX='#KS'\n"
                + "INSERT INTO TBKS_HZ SELECT ZRZX, XMBM, SUM(SJ) FROM TB01202403_SR_K WHERE ZRZX='#KS' GROUP BY ZRZX, XMBM\n"
                + "@起始单元格\nA3\n@数据显示\nSELECT XMBM, SJ FROM TBKS_HZ WHERE ZRZX='#KS' ORDER BY XMBM\nC3=B3*2";
            string layout = "<table><tr><td colspan=2>科室收入</td></tr><tr><td>项目</td><td>金额</td></tr></table>";
            // The same layout and script go into tb01_bbsj and into the period's tables, so both
            // entries below are held to one expected page.
            Global.ExecuteSQL("insert into tb01_bbsj (reportno) values('S1')");
            Store("tb01_bbsj", "formdata", "reportno='S1'", layout);
            Store("tb01_bbsj", "formuladata", "reportno='S1'", script);
            Global.ExecuteSQL("insert into tb01202403_tables (no, type, version) values('S1', '报表', '20240101')");
            Store("tb01202403_tables", "frame", "no='S1'", layout);
            Store("tb01202403_tables", "qsgs", "no='S1'", script);

            // Both entries are called with the same arguments and must each return the path of a
            // page with the same cells.
            foreach (string file in new[] {
                ClassFormulaVer2.GetTableData("S1", "202403", "01", new ArrayList { "0101" }, "报表", Dir, true, true),
                ClassFormulaVer2.GetTableData_gys("S1", "202403", "01", new ArrayList { "0101" }, "报表", Dir, true, true) })
            {
                string page = Page(file);
                Assert.Contains("data-cell=\"A1\" data-merge=\"B1\">", page);
                // Row 3 must hold item 1001, its total of 250 and C3 = 250 * 2 = 500.
                Assert.Contains("data-cell=\"A3\" data-merge=\"\">1001</td><td data-cell=\"B3\" data-merge=\"\">250</td><td data-cell=\"C3\" data-merge=\"\">500</td>", page);
            }
            // The procedure part leaves its 250 for centre 0101 in TBKS_HZ after both entries have
            // run.
            Assert.Equal("250", Global.GetSingValue("select cast(sj as varchar) from tbks_hz where zrzx='0101'"));
            // The operator's name is read before the missing-report calls so it can be compared
            // after them.
            string user = Global.m_strOperator;
            // An unknown report number must give an empty string instead of a page path.
            Assert.Equal("", ClassFormulaVer2.GetTableData("NONE", "202403", "01", new ArrayList { "0101" }, "报表", Dir, true, true));
            Assert.Equal("", ClassFormulaVer2.GetTableData_gys("NONE", "202403", "01", new ArrayList { "0101" }, "报表", Dir, true, true));
            // a report that is not there leaves the operator's name as it was
            Assert.Equal(user, Global.m_strOperator);
        }

        /// <summary>
        /// An SQL-style assessment report: its @过程 lines become the procedure cxbb_query (dropped first, which fails
        /// the first time, as on SQL Server), whose two statements run when it is executed; the display line reads what
        /// they left.
        /// </summary>
        [Fact]
        public void ProcedurePartRunsItsStatementsBeforeTheDisplay()
        {
            Database.WithPeriodTables("vt_proc");
            string dir = Path.Combine(Path.GetTempPath(), "proc");
            Directory.CreateDirectory(dir);
            Global.ExecuteSQL("create table tbks_hz (zrzx varchar(50), xmbm varchar(50), sj float)");
            // This stray row must be removed by the procedure's delete, and the last assertion
            // checks that it is gone.
            Global.ExecuteSQL("insert into tbks_hz values('0101', '9999', 1)");
            Global.ExecuteSQL("insert into tb01202403_sr_k (xmbm, zrzx, datetime, bgly, sj) values('1001', '0101', '20240305', 'B1', 200)");
            Global.ExecuteSQL("insert into tb01202403_sr_k (xmbm, zrzx, datetime, bgly, sj) values('1001', '0101', '20240306', 'B2', 50)");
            Global.ExecuteSQL("insert into tb01202403_tables (no, type, version) values('Q1', '考核查询', '20240101')");
            // Here @起始单元格 comes before @过程, which is the reverse of the order used in the script
            // test.
            File.WriteAllText(Path.Combine(dir, "q1.txt"), "@起始单元格\nA3\n@过程\ndelete from tbks_hz\n"
                + "insert into tbks_hz select zrzx, xmbm, sum(sj) from tb01202403_sr_k group by zrzx, xmbm\n@数据显示\nselect xmbm, sj from tbks_hz order by xmbm");
            Assert.True(Global.SaveFileToDB("update tb01202403_tables set qsgs=@image where no='Q1'", "image", Path.Combine(dir, "q1.txt")));
            AxSpreadsheet ax = new AxSpreadsheet();

            ClassKHCacu.PrcessKHCX_sql("Q1", "202403", "", Path.Combine(dir, "gs.txt"), new ArrayList(), ax, null, "考核查询");
            // Only the grouped row the insert wrote remains: centre 0101, item 1001, 200 + 50 =
            // 250.
            Assert.Equal("0101 1001 250", Global.GetSingValue("select zrzx + ' ' + xmbm + ' ' + cast(sj as varchar) from tbks_hz"));
            // The display's first column lands at the start cell A3 and its second at B3.
            Assert.Equal("1001", Global.o2s(ax.ActiveSheet.get_Range("A3", "A3").get_Value(XlRangeValueType.xlRangeValueDefault)));
            // B3 holds a number rather than text, so it compares as 250.0.
            Assert.Equal(250.0, ax.ActiveSheet.get_Range("B3", "B3").get_Value(XlRangeValueType.xlRangeValueDefault));
            Assert.Equal("", Global.GetSingValue("select xmbm from tbks_hz where xmbm='9999'"));
        }
    }
}
