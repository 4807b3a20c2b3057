using System.Collections.Generic;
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

        // The dialog's warning grid binds RemoteAccessMode; ExpandCount limits auto-expands across all dialogs.
        [Fact]
        public void DialogViewModelNotifiesRemoteAccessModeAndSharesExpandCount()
        {
            var model = new BankingDialogViewModel();
            var changed = new List<string>();
            model.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            model.RemoteAccessMode = true;

            Assert.Equal(new[] { "RemoteAccessMode" }, changed);
            int saved = BankingDialogViewModel.ExpandCount;
            try
            {
                BankingDialogViewModel.ExpandCount = 2;
                Assert.Equal(2, BankingDialogViewModel.ExpandCount);
                new BankingDialogViewModel();
                Assert.Equal(2, BankingDialogViewModel.ExpandCount);
            }
            finally
            {
                BankingDialogViewModel.ExpandCount = saved;
            }
        }
    }
}
