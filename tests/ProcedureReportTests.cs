using System.Collections;
using System.IO;
using AxMicrosoft.Office.Interop.Owc11;
using Microsoft.Office.Interop.Owc11;
using VELRETRO;
using Xunit;

namespace VELRETRO.Tests
{
    public class ProcedureReportTests
    {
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
            Global.ExecuteSQL("insert into tbks_hz values('0101', '9999', 1)");
            Global.ExecuteSQL("insert into tb01202403_sr_k (xmbm, zrzx, datetime, bgly, sj) values('1001', '0101', '20240305', 'B1', 200)");
            Global.ExecuteSQL("insert into tb01202403_sr_k (xmbm, zrzx, datetime, bgly, sj) values('1001', '0101', '20240306', 'B2', 50)");
            Global.ExecuteSQL("insert into tb01202403_tables (no, type, version) values('Q1', '考核查询', '20240101')");
            File.WriteAllText(Path.Combine(dir, "q1.txt"), "@起始单元格\nA3\n@过程\ndelete from tbks_hz\n"
                + "insert into tbks_hz select zrzx, xmbm, sum(sj) from tb01202403_sr_k group by zrzx, xmbm\n@数据显示\nselect xmbm, sj from tbks_hz order by xmbm");
            Assert.True(Global.SaveFileToDB("update tb01202403_tables set qsgs=@image where no='Q1'", "image", Path.Combine(dir, "q1.txt")));
            AxSpreadsheet ax = new AxSpreadsheet();

            ClassKHCacu.PrcessKHCX_sql("Q1", "202403", "", Path.Combine(dir, "gs.txt"), new ArrayList(), ax, null, "考核查询");
            Assert.Equal("0101 1001 250", Global.GetSingValue("select zrzx + ' ' + xmbm + ' ' + cast(sj as varchar) from tbks_hz"));
            Assert.Equal("1001", Global.o2s(ax.ActiveSheet.get_Range("A3", "A3").get_Value(XlRangeValueType.xlRangeValueDefault)));
            Assert.Equal(250.0, ax.ActiveSheet.get_Range("B3", "B3").get_Value(XlRangeValueType.xlRangeValueDefault));
            Assert.Equal("", Global.GetSingValue("select xmbm from tbks_hz where xmbm='9999'"));
        }
    }
}
