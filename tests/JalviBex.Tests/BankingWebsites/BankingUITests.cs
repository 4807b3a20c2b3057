using JalviBex.BankingUI;
using Xunit;

namespace JalviBex.Tests.BankingWebsites
{
    // App, MainWindow, BankingDialog, AppBar and Clipboard need WPF or shell32/user32: built and read only.
    public class BankingUITests
    {
        // AppBar reports PositionChangedData to every MainWindow.Resize; equality is by edge and state.
        [Fact]
        public void PositionDataEqualsByEdgeAndState()
        {
            var a = new PositionChangedData(3, 2);
            var b = new PositionChangedData(3, 2);

            Assert.True(a.Equals(b));
            Assert.True(a == b);
            Assert.True(a.Equals((object) b));
            Assert.True(a != new PositionChangedData(3, 1));
            Assert.True(a != new PositionChangedData(2, 2));
            Assert.False(a.Equals("x"));
            Assert.Equal(1, a.GetHashCode());
        }
    }
}
