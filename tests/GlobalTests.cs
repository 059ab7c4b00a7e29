using VELRETRO;
using Xunit;

namespace VELRETRO.Tests
{
    public class GlobalTests
    {
        [Fact]
        public void ChineseSpellGivesPinyinInitialsForListFillers()
        {
            Assert.Equal("CBHS", Global.GetChineseSpell("成本核算"));
            Assert.Equal("YYZXAB", Global.GetChineseSpell("医院 中心ab"));
        }
    }
}
