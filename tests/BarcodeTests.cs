using RenmeFen.Barcode.Global;
using Xunit;

namespace VELRETRO.Tests
{
    public class BarcodeTests
    {
        [Fact]
        public void LabelKindFollowsTheBarcodesLengthAndPrefix()
        {
            Assert.Equal(LabelKind.包装标签, Functions.BarLabelKind("123456789012345"));
            Assert.Equal(LabelKind.包装标签, Functions.BarLabelKind("B1234567890123"));
            Assert.Equal(LabelKind.QCPASS标签, Functions.BarLabelKind("12345678901234"));
            Assert.Equal(LabelKind.不良品标签, Functions.BarLabelKind("1234"));
        }
    }
}
