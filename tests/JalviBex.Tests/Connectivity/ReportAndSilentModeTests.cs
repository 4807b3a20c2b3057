using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using JalviBex.Api;
using JalviBex.Tools.OneClient.ConnectionChecker;
using JalviBex.Tools.OneClient.ConnectionChecker.Model;
using JalviBex.Tools.OneClient.ConnectionChecker.Report;
using Xunit;

namespace JalviBex.Tests.Connectivity
{
    [Collection("Serial")]
    public class ReportTests
    {
        [Fact]
        public void ReportListsFailuresFirstAndMasksProxyPasswords()
        {
            var file = Path.GetTempFileName();
            try
            {
                var data = new Data(new SettingsApi(LoopbackServer.Provider()));
                var proxy = new Uri("http://user:secret@127.0.0.1:3128/");
                data.AddCustomProxy(proxy);
                var endPoint = new EndPoint(new Uri("http://a.example.test/"));
                var entries = new List<ReportEntry>
                {
                    new ReportEntry("Updates", endPoint, new Proxy(proxy, ProxySource.Custom), ConnectionStatus.Success, null, null, UserType.CurrentUser),
                    new ReportEntry(null, endPoint, new Proxy(null, ProxySource.Forced), ConnectionStatus.Failed, "NotFound (404)", new[] { "detail" }, UserType.LocalSystem),
                };

                ReportWriter.SaveReport(new ReportParameters(file, data, entries, DateTime.Now));

                var html = File.ReadAllText(file);
                string css;
                using (var reader = new StreamReader(typeof(SilentMode).Assembly.GetManifestResourceStream("JalviBex.Tools.OneClient.ConnectionChecker.Resources.report.css")))
                    css = reader.ReadToEnd();
                Assert.StartsWith("<html>", html);
                Assert.Contains(css.Trim(), html.Replace("\r\n", "\n"));
                Assert.True(html.IndexOf("failed_results_list") < html.IndexOf("successful_results_list"));
                Assert.Contains("SuccessfulCheckCount: 1", html);
                Assert.Contains("FailedCheckCount: 1", html);
                Assert.Contains("NotFound (404)", html);
                Assert.Contains("user:***@127.0.0.1", html);
                Assert.DoesNotContain("secret", html);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }

    [Collection("Serial")]
    public class SilentModeTests
    {
        [Fact]
        public void SilentModeChecksEveryUserAndWritesTheReport()
        {
            using (var server = new LoopbackServer())
            {
                var report = Path.GetTempFileName();
                try
                {
                    var exitCode = new SilentMode("Email and Server Security", "ESS", report, new List<string>(), server.Settings()).Run();

                    Assert.Equal(0, exitCode);
                    var html = File.ReadAllText(report);
                    var successful = html.Substring(html.IndexOf("successful_results_list"));
                    Assert.Contains("UserType.CurrentUser", successful);
                    Assert.Contains(server.Ok.AbsoluteUri, successful);
                    Assert.Contains("Status.InternalError", html);
                }
                finally
                {
                    File.Delete(report);
                }
            }
        }

        [Theory]
        [InlineData("Email and Server Security", "ESS", "{proxy}", "{report}", 0)]
        [InlineData("No such product", "ESS", null, "{report}", 2)]
        [InlineData("Email and Server Security", "PSBLive", null, "{report}", 3)]
        [InlineData("Email and Server Security", "ESS", "http://", "{report}", 1)]
        [InlineData("Email and Server Security", "ESS", null, "{missing}", 4)]
        public void SilentModeExitCodes(string product, string environment, string proxy, string report, int expected)
        {
            using (var server = new LoopbackServer())
            {
                var file = Path.GetTempFileName();
                try
                {
                    var provider = LoopbackServer.Provider();
                    provider.SetString("windows.guts2.current_server", $"127.0.0.1:{server.Port}/ok");
                    var proxies = new List<string>();
                    if (proxy != null) proxies.Add(proxy.Replace("{proxy}", $"127.0.0.1:{server.Port}"));
                    var path = report.Replace("{report}", file).Replace("{missing}", Path.Combine(file + ".missing", "r.html"));

                    var exitCode = new SilentMode(product, environment, path, proxies, new SettingsApi(provider)).Run();

                    Assert.Equal(expected, exitCode);
                    if (proxy == "{proxy}")
                    {
                        // The listener also serves the absolute-URI request a proxy gets.
                        var successful = File.ReadAllText(file).Split(new[] { "successful_results_list" }, StringSplitOptions.None)[1];
                        Assert.Contains($"http://127.0.0.1:{server.Port}/ (►ConnectionChecker.ProxySource.Custom)", successful);
                    }
                }
                finally
                {
                    File.Delete(file);
                }
            }
        }
    }
}

namespace JalviBex.Tests.Connectivity
{
    [Collection("Serial")]
    public class HelperServiceTests
    {
        [Fact]
        public async Task InstallFailuresAreLoggedAndUninstallReturns()
        {
            using (var log = new LogCapture())
            {
                // An administrator here, so the real manager; the service control manager is missing.
                var manager = JalviBex.Tools.OneClient.ConnectionChecker.ServiceManager.Create();
                var install = manager.InstallAndStartServicesAsync("x");

                Assert.Same(install, manager.InstallAndStartServicesAsync("x"));
                await install;
                Assert.True(log.Contains("Error: Cannot install or start services"));

                manager.UninstallServices();
                Assert.True(log.Contains("Warn: Cannot uninstall services"));
            }
        }
    }
}
