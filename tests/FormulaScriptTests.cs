/*
 * Runs a formula script through ClassFormulaVer2.ProcessFormula against a started database and an
 * OWC spreadsheet, then reads cells back. The script's query rows should land from the start cell
 * downward, and a plain cell formula in the script should add the values they put there.
 */
using System.Collections;
using Microsoft.Office.Interop.Owc11;
using VELRETRO;
using Xunit;

namespace VELRETRO.Tests
{
    public class FormulaScriptTests
    {
        /// <summary>
        /// Reads one cell's default value through a range that starts and ends at that cell.
        /// </summary>
        static object Cell(SpreadsheetClass sheet, string cell)
        {
            return sheet.ActiveSheet.get_Range(cell, cell).get_Value(XlRangeValueType.xlRangeValueDefault);
        }

        [Fact]
        public void ScriptFillsTheSheetFromTheDatabaseAndItsFormulasCompute()
        {
            Database.Started("vt_formula");
            Global.ExecuteSQL("create table tbks (mc varchar(20), sj float)");
            Global.ExecuteSQL("insert into tbks values('内科', 10)");
            Global.ExecuteSQL("insert into tbks values('外科', 5.5)");
            SpreadsheetClass sheet = new SpreadsheetClass();
            // The two rows, ordered by mc, fill A2:B3, so B4=B2+B3 should give 10 + 5.5 = 15.5.
            ArrayList script = new ArrayList { "@起始单元格", "A2", "@数据显示", "select mc, sj from tbks order by mc", "B4=B2+B3" };

            ClassFormulaVer2.ProcessFormula(script, "202403", "01", "", new Hashtable(), null, sheet, null);
            Assert.Equal("内科", Cell(sheet, "A2"));
            Assert.Equal("外科", Cell(sheet, "A3"));
            Assert.Equal(15.5, Cell(sheet, "B4"));
        }
    }
}
