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
            // Records whether the Clients key already existed, so cleanup removes only what this
            // test created.
            var hadClients = Registry.LocalMachine.OpenSubKey(Clients) != null;
            string browser = StartMenuInternet + @"\JalviBexTestBrowser";
            try
            {
                // Removes leftovers from an aborted earlier run.
                Registry.LocalMachine.DeleteSubKeyTree(browser, false);
                // No registration and no logged-in user here.
                Assert.Null(Browsers.Edge.Path);

                using (var key = Registry.LocalMachine.CreateSubKey(browser))
                {
                    // The browser is found by the key's default value, its display name, not by
                    // the key name. The command's default value is returned with its quotes.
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
                // If Clients did not exist before, the whole Clients tree is removed.
                Registry.LocalMachine.DeleteSubKeyTree(hadClients ? browser : Clients, false);
            }
        }
    }
}
