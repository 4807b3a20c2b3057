extern alias protection;
using Microsoft.Win32;
using protection::JalviBex.UI.Settings.ViewModel;
using Xunit;

namespace JalviBex.Tests.SettingsPlugins
{
    /// <summary>
    /// 009: finding the browser that opens an extension store.
    /// </summary>
    [Collection("Serial")]
    public class BrowsersTests
    {
        private const string Clients = @"SOFTWARE\Clients";
        private const string StartMenuInternet = Clients + @"\StartMenuInternet";

        [Fact]
        public void BrowserCommandIsFoundByDisplayName()
        {
            var hadClients = Registry.LocalMachine.OpenSubKey(Clients) != null;
            string browser = StartMenuInternet + @"\JalviBexTestBrowser";
            try
            {
                Registry.LocalMachine.DeleteSubKeyTree(browser, false);
                // No registration and no logged-in user here.
                Assert.Null(Browsers.Edge.Path);

                using (var key = Registry.LocalMachine.CreateSubKey(browser))
                {
                    key.SetValue(null, "Microsoft Edge");
                    using (var command = key.CreateSubKey(@"shell\open\command"))
                    {
                        command.SetValue(null, "\"msedge.exe\"");
                    }
                }
                Assert.Equal("\"msedge.exe\"", Browsers.Edge.Path);
                Assert.Null(Browsers.Firefox.Path);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(hadClients ? browser : Clients, false);
            }
        }

        private sealed class Finder : StoreFirefoxFinder
        {
            private readonly bool _windows10;
            private readonly string _packages;

            public Finder(bool windows10, string packages)
            {
                _windows10 = windows10;
                _packages = packages;
            }

            protected override bool IsWindows10OrLater() => _windows10;

            protected override string GetPackagesFromPowerShell() => _packages;
        }

        [Theory]
        [InlineData(true, "\r\nPackageFamilyName\r\n-----------------\r\nMicrosoft.Paint_8wekyb3d8bbwe   \r\nMozilla.Firefox_n80bbvh6b1yt2   \r\n",
            @"shell:appsFolder\Mozilla.Firefox_n80bbvh6b1yt2!App")]
        [InlineData(true, "PackageFamilyName\r\nMicrosoft.Paint_8wekyb3d8bbwe\r\n", null)]
        [InlineData(true, "", null)]
        [InlineData(false, "Mozilla.Firefox_n80bbvh6b1yt2\r\n", null)]
        public void StoreFirefoxIsFoundInThePackageListing(bool windows10, string packages, string expected)
        {
            Assert.Equal(expected, new Finder(windows10, packages).FindStoreFirefoxAppRunCommand());
        }
    }
}
