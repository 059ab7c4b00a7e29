/*
 * Checks that ExecuteSQL returns -1 when a statement names a missing table, and that m_strLastErr
 * then contains that table name.
 */
using VELRETRO;
using Xunit;

namespace VELRETRO.Tests
{
    public class DataLayerTests
    {
        [Fact]
        public void BadStatementReturnsMinusOneAndKeepsTheError()
        {
            Database.Fresh("vt_bad");
            Global.m_bShowError = false;
            Assert.Equal(-1, Global.ExecuteSQL("insert into no_such_table values(1)"));
            Assert.Contains("no_such_table", Global.m_strLastErr);
        }
    }
}
