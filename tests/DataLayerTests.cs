using System.Collections;
using System.Data;
using VELRETRO;
using Xunit;

namespace VELRETRO.Tests
{
    public class DataLayerTests
    {
        [Fact]
        public void SqlServerDialectRunsAndReadsBack()
        {
            Database.Fresh("vt_data");
            Assert.NotNull(Global.ConnectDB());
            Assert.Equal(0, Global.ExecuteSQL("create table tbks (bm varchar(20), mc varchar(50), sj float primary key (bm))"));
            Assert.Equal(1, Global.ExecuteSQL("insert tbks values('01','内科',1.5)"));
            Assert.Equal(1, Global.ExecuteSQL("insert into [tbks] (bm, mc, sj) values('02', '外科', null)"));
            Global.ExecuteSQL("select bm + '  ' + mc as txt, isnull(sj, 0) as sj into tbks_list from vt_data.dbo.tbks with (nolock)");

            Assert.Equal("01  内科", Global.GetSingValue("select top 1 txt from [srv].vt_data.dbo.tbks_list order by txt"));
            Assert.Equal("2", Global.GetSingValue("select count(*) from tbks_list where len(txt) = 6 and charindex('科', txt) = 6"));
            ArrayList list = new ArrayList();
            Global.FillArrayList1(list, "select txt from tbks_list order by txt desc");
            Assert.Equal(new object[] { "02  外科", "01  内科" }, list.ToArray());
            DataTable table = Global.GetTable("select * from tbks_list where sj = 0");
            Assert.Equal("02  外科", table.Rows[0]["txt"]);
            Assert.Equal("1", Global.GetSingValue("select count(*) from INFORMATION_SCHEMA.TABLES where TABLE_NAME like 'TBKS_L%'"));
            Assert.Equal(1, Global.ExecuteSQL("update tbks set sj=b.sj + 1 from tbks a, tbks_list b where a.bm + '  ' + a.mc = b.txt and a.bm='02'"));
            Assert.Equal("1", Global.GetSingValue("select sj from tbks where bm='02'"));
        }

        [Fact]
        public void BadStatementReturnsMinusOneAndKeepsTheError()
        {
            Database.Fresh("vt_bad");
            Global.m_bShowError = false;
            Assert.Equal(-1, Global.ExecuteSQL("insert into no_such_table values(1)"));
            Assert.Contains("no_such_table", Global.m_strLastErr);
            Global.ExecuteSQL("create table t (a int primary key (a))");
            Assert.Equal(1, Global.ExecuteSQL("insert into t values(1)"));
            Assert.Equal(-1, Global.ExecuteSQL("insert into t values(1)"));
        }
    }
}
