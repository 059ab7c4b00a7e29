/*
 * Builds a list of print attributes and a sheet of rows, then stores them in the period's person
 * table with ClassBBSave.SaveSpreadToTable. The test checks that a person row is saved with its
 * department code, the person's nbbm and one row per item column. It also checks that a layout
 * without the person column, or an empty one, is refused while the rows saved earlier stay. Layout
 * lists the given column kinds first and the two item columns 1001 and 1002 last. The refusal
 * messages are modal, so a timer closes them.
 */
using System.Collections;
using System.Windows.Forms;
using Microsoft.Office.Interop.Owc11;
using VELRETRO;
using Xunit;

namespace VELRETRO.Tests
{
    /// <summary>ClassBBSave.SaveSpreadToTable: a collected sheet's rows into the period's tables.</summary>
    public class SheetSaveTests
    {
        static ArrayList Layout(params string[] columns)
        {
            ArrayList bgdysx = new ArrayList();
            // Layout("责任中心代码", "人员姓名") gives 1-0 and 2-0 as columns, then 3-0 for item 1001 and
            // 4-0 for item 1002, which matches the sheet's columns C and D.
            for (int i = 0; i < columns.Length; i++)
                bgdysx.Add(new BGDYSX { DYBH = (i + 1) + "-0", DYSX = columns[i], HLFX = "列", BM = "", MC = "" });
            bgdysx.Add(new BGDYSX { DYBH = (columns.Length + 1) + "-0", DYSX = "项目代码", HLFX = "行", BM = "1001", MC = "挂号" });
            bgdysx.Add(new BGDYSX { DYBH = (columns.Length + 2) + "-0", DYSX = "项目代码", HLFX = "行", BM = "1002", MC = "药费" });
            return bgdysx;
        }

        static SpreadsheetClass Sheet(params object[][] rows)
        {
            SpreadsheetClass sheet = new SpreadsheetClass();
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++)
                    Global.SetRangeText(sheet.ActiveSheet, Global.CacuCellfromNum("A", c + 1, 0, r + 1), rows[r][c]);
            return sheet;
        }

        static void Departments()
        {
            Database.WithPeriodTables("vt_bbsave");
            Global.ExecuteSQL("insert into " + Global.str_t_zrzx + " (bm, mc, nbbm) values('0101', '内科', 'N1')");
            Global.ExecuteSQL("insert into " + Global.str_t_zrzx + " (bm, mc, nbbm) values('0102', '外科', 'W1')");
            // Report R1 of type 收入 is defined with fspl 月报.
            Global.ExecuteSQL("insert into " + Global.str_t_bggl + " (no, type, fspl) values('R1', '收入', '月报')");
        }

        [Fact]
        public void PersonRowsAreSavedWithTheirDepartment()
        {
            Departments();
            // The person's zrzx holds the unit name 内科, while the sheet carries the code 0101.
            Global.ExecuteSQL("insert into " + Global.str_t_rydy + " (gh, xm, zrzx, nbbm) values('007', '张三', '内科', 'Z7')");
            // The leading apostrophe makes the spreadsheet keep 0101 as text, so its leading zero
            // survives.
            SpreadsheetClass sheet = Sheet(new object[] { "科室", "姓名", "挂号", "药费" }, new object[] { "'0101", "张三", 3, 4 });

            Assert.True(ClassBBSave.SaveSpreadToTable("20240315", "R1", "收入", "个人", "", Layout("责任中心代码", "人员姓名"), sheet));
            // The 药费 column, which holds 4, is saved as item 1002, with rynbbm taken from the
            // person's Z7.
            Assert.Equal("4", Global.GetSingValue("select sj from tb01202403_hisdata_r where rygh='007' and zrzx='0101' and xmbm='1002' and rynbbm='Z7'"));

            // a layout without the person column, or with no definitions at all, is refused with a message, and the
            // rows saved before stay
            Timer timer = new Timer { Interval = 200 };
            // The tick runs on the window thread while a message is modal, and closes it so the
            // save call can return.
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                    if (f.Modal)
                    {
                        f.Close();
                        return;
                    }
            };
            timer.Start();
            try
            {
                ClassBBSave.SaveSpreadToTable("20240315", "R1", "收入", "个人", "", Layout("责任中心代码"), sheet);
                ClassBBSave.SaveSpreadToTable("20240315", "R1", "收入", "个人", "", new ArrayList(), sheet);
            }
            finally
            {
                // Disposed in finally, so a throwing save can't leave the timer to close a later
                // test's dialogs.
                timer.Dispose();
            }
            // 2 counts the 1001 and 1002 rows from the first save; neither refused call added or
            // removed rows.
            Assert.Equal("2", Global.GetSingValue("select count(*) from tb01202403_hisdata_r where rygh='007'"));
        }
    }
}
