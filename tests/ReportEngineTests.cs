using System.Collections;
using System.IO;
using AxMicrosoft.Office.Interop.Owc11;
using Microsoft.Office.Interop.Owc11;
using VELRETRO;
using Xunit;

namespace VELRETRO.Tests
{
    /// <summary>The assessment engine loads the layout version of the period and lays a result table onto it by person, which no report window test lays out.</summary>
    public class ReportEngineTests
    {
        static readonly string Dir = Path.GetTempPath();

        /// <summary>
        /// Report R1 in the version table `tables`: layouts of 20240101, 20240201 and 20240501, each an exported sheet;
        /// only 20240201, the newest not after the period's day 20240301, heads column 1 with codeColumn. Its print attributes put department code and name in columns 1-2 (or date and memo),
        /// items 1001 and 1002 in columns 3-4, all in header row 1.
        /// </summary>
        static void StoreLayout(string tables, string bgdysx, string type, string codeColumn, string nameColumn)
        {
            foreach (string version in new[] { "20240101", "20240201", "20240501" })
            {
                SpreadsheetClass sheet = new SpreadsheetClass();
                Global.SetRangeText(sheet.ActiveSheet, "A1", version == "20240201" ? codeColumn : "其他版本");
                Global.SetRangeText(sheet.ActiveSheet, "C1", "门诊收入");
                string file = Path.Combine(Dir, "layout" + version + ".htm");
                sheet.Export(file, SheetExportActionEnum.ssExportActionNone, SheetExportFormat.ssExportHTML);
                Global.ExecuteSQL("insert into " + tables + " (no, type, version) values('R1', '" + type + "', '" + version + "')");
                Assert.True(Global.SaveFileToDB("update " + tables + " set frame=@image where version='" + version + "'", "image", file));
            }
            Global.ExecuteSQL("insert into " + bgdysx + " values('R1', '" + type + "', '1-0', '" + codeColumn + "', '列', '', '')");
            Global.ExecuteSQL("insert into " + bgdysx + " values('R1', '" + type + "', '2-0', '" + nameColumn + "', '列', '', '')");
            Global.ExecuteSQL("insert into " + bgdysx + " values('R1', '" + type + "', '3-0', '项目代码', '行', '1001', '门诊收入')");
            Global.ExecuteSQL("insert into " + bgdysx + " values('R1', '" + type + "', '4-0', '项目代码', '行', '1002', '住院收入')");
        }

        static string Result(string rows)
        {
            string table = Global.GetTempTableName();
            Global.ExecuteSQL("create table " + table + " (xmbm varchar(50), zrzx varchar(50), rygh varchar(50), sj float, tdatetime varchar(50), zy varchar(50))");
            Global.ExecuteSQL("insert into " + table + " values " + rows);
            return table;
        }

        static string Cell(AxSpreadsheet ax, string cell)
        {
            return Global.o2s(ax.ActiveSheet.get_Range(cell, cell).get_Value(XlRangeValueType.xlRangeValueDefault));
        }

        [Fact]
        public void AssessmentLaysOneRowPerPerson()
        {
            Database.WithPeriodTables("vt_kh");
            StoreLayout(" tb01202403_Tables ", " tb01202403_bgdysx ", "考核", "人员代码", "人员姓名");
            Global.ExecuteSQL("insert into " + Global.str_t_khry + " (gh, xm, zrzx) values('007', '张三', '0101')");
            ClassKHCacu.GetTempTable();
            AxSpreadsheet ax = new AxSpreadsheet();
            ArrayList bgdysx = new ArrayList();

            ClassKHCacu.LoadTable("R1", Dir, "考核", ax, bgdysx);
            Assert.Equal(4, bgdysx.Count);
            Assert.Equal("人员代码", Cell(ax, "A1"));
            ClassKHCacu.ConstructTable(Result("('1001','0101','007',2,'',''),('1001','0101','008',3,'',''),('1002','0101','007',1.5,'','')"),
                ax, bgdysx, "个人", "考核", "R1", "");
            Assert.Equal(new[] { "007", "张三", "2", "1.5" }, new[] { Cell(ax, "A2"), Cell(ax, "B2"), Cell(ax, "C2"), Cell(ax, "D2") });
            Assert.Equal(new[] { "008", "", "3", "" }, new[] { Cell(ax, "A3"), Cell(ax, "B3"), Cell(ax, "C3"), Cell(ax, "D3") });
        }
    }
}
