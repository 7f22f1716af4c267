using Xunit;

namespace SyriNex.Core.Tests
{
    public class ToolsTests
    {
        [Fact]
        public void HexBrushTakesSixOrEightHexDigitsAndIsCompletedToArgb()
        {
            Assert.True(Tools.ValidateStringToHexBrush("ff3535").bValid);
            Assert.True(Tools.ValidateStringToHexBrush("#80FF3535", out _));
            Assert.False(Tools.ValidateStringToHexBrush("FF353").bValid);
            (bool bValid, string sMessage) = Tools.ValidateStringToHexBrush("FF35G5");
            Assert.False(bValid);
            Assert.Contains("G", sMessage);

            string sHex = "ff3535";
            Tools.CompleteHexBrush(ref sHex);
            Assert.Equal("#FFff3535", sHex);
            sHex = "#80FF3535";
            Tools.CompleteHexBrush(ref sHex);
            Assert.Equal("#80FF3535", sHex);
        }
    }
}
