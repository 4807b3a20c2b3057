using System;
using System.Linq;
using JalviBex.Api;
using JalviBex.Tools.OneClient.ConnectionChecker;
using JalviBex.Tools.OneClient.ConnectionChecker.Configuration;
using Microsoft.Win32;
using Xunit;

namespace JalviBex.Tests.Connectivity
{
    [Collection("Serial")]
    public class ConfigurationTests
    {
        [Fact]
        public void SilentModeOptionsTakeProductAndEnvironmentFromSettings()
        {
            var settings = new SettingsApi(LoopbackServer.Provider(1004));

            var options = new ProgramOptions(new[] { "/SilentMode", "/Report=r.html", "/Proxy=a:1", "/Proxy=b:2" }, settings);

            Assert.True(options.SilentMode);
            Assert.Equal("Email and Server Security", options.Product);
            Assert.Equal("ESS", options.Environment);
            Assert.Equal("r.html", options.Report);
            Assert.Equal(new[] { "a:1", "b:2" }, options.Proxies);
            Assert.Throws<InvalidOperationException>(() => new ProgramOptions(new[] { "/SilentMode" }, settings));
        }

        [Fact]
        public void RegistryIdsWinOverSettings()
        {
            var settings = new SettingsApi(LoopbackServer.Provider(1000));
            Assert.Equal("Client Security / Server Security", new Default(settings).ProductName);
            Assert.Equal("CS/SS", new Default(settings).EnvironmentName);

            var hadRoot = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\JalviBex") != null;
            try
            {
                using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\JalviBex\NS\default\OneClient"))
                {
                    key.SetValue("ProductId", 33, RegistryValueKind.DWord);
                    key.SetValue("OperatorId", 691, RegistryValueKind.DWord);
                }

                var defaults = new Default(settings);

                Assert.Equal("Elements agent", defaults.ProductName);
                Assert.Equal("PSB1/EMEA", defaults.EnvironmentName);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(hadRoot ? @"SOFTWARE\JalviBex\NS\default\OneClient" : @"SOFTWARE\JalviBex", false);
            }
        }

        [Fact]
        public void EmbeddedConfigurationNamesTheDefaultProductsAndEnvironments()
        {
            using (var server = new LoopbackServer())
            {
                var products = Loader.Load(server.Settings()).ToArray();

                Assert.Equal(new[] { "Elements agent", "Client Security / Server Security", "Email and Server Security" }, products.Select(p => p.Name));
                Assert.Equal(new[] { "PSBLive", "PSB1/EMEA", "PSB2/AMER", "PSB3/APAC", "PSB4/EMEA2", "EU-SMI/EMEA3" }, products[0].Environments.Select(e => e.Name));
                var service = products[2].Environments.Single().Services.Single();
                Assert.Equal("Updates", service.Name);
                Assert.Equal(server.Ok, service.EndPoints.Single().Uri);
            }
        }

        [Fact]
        public void EveryServerFormExpandsIntoEndPoints()
        {
            var provider = LoopbackServer.Provider();
            provider.SetJson("addr", "{\"host\":\"h.example.test\",\"http_port\":80,\"https_port\":8443}");
            provider.SetJson("addrs", "[{\"host\":\"m.example.test\",\"http_port\":81}]");
            provider.SetString("servers", "s1.example.test; https://s2.example.test:443;s3.example.test:81");
            provider.SetBool("off", false);
            var json = Config(
                "{\"cosmos_address\":\"addr\",\"path\":\"/p?q=1\"}",
                "{\"cosmos_addresses\":\"addrs\"}",
                "{\"cosmos_servers\":\"servers\",\"cosmos_servers_separator\":\";\",\"cosmos_servers_default_port\":8080}",
                "[\"http://u.example.test/\",{\"uri\":\"https://v.example.test/\",\"ignore_server_certificate_errors\":true}]",
                "{\"cosmos_servers\":\"servers\",\"cosmos_condition\":\"off\"}");

            var services = LoaderImpl.Load(LoaderImpl.ParseConfigurationJson(json), new SettingsApi(provider)).Single().Environments.Single().Services;

            Assert.Equal(new[] { "s0", "s1", "s2", "s3" }, services.Select(s => s.Name));
            Assert.Equal(new[] { "http://h.example.test/p?q=1", "https://h.example.test:8443/p?q=1" }, Uris(services[0]));
            Assert.Equal(new[] { "http://m.example.test:81/" }, Uris(services[1]));
            Assert.Equal(new[] { "http://s1.example.test:8080/", "https://s2.example.test/", "http://s3.example.test:81/" }, Uris(services[2]));
            Assert.Equal(new[] { "http://u.example.test/", "https://v.example.test/" }, Uris(services[3]));
            Assert.True(services[3].EndPoints[1].IgnoreServerCertificateErrors);
        }

        [Fact]
        public void DomainRulesApplyToSubdomainsUnlessTheEndPointHasItsOwnCodes()
        {
            var json = Config(
                "\"http://a.example.test/\"",
                "\"http://badexample.test/\"",
                "{\"uri\":\"http://b.example.test/\",\"ignore_http_codes\":[500]}",
                "{\"cosmos_servers\":\"unset\"}")
                .Replace("\"domain_rules\":[]", "\"domain_rules\":[{\"domain\":\"Example.test\",\"ignored_http_codes\":[404]}]");

            var services = LoaderImpl.Load(LoaderImpl.ParseConfigurationJson(json), new SettingsApi(LoopbackServer.Provider())).Single().Environments.Single().Services;

            Assert.Equal(3, services.Length);
            Assert.Equal(new ushort[] { 404 }, services[0].EndPoints.Single().IgnoreHttpCodes);
            Assert.Empty(services[1].EndPoints.Single().IgnoreHttpCodes);
            Assert.Equal(new ushort[] { 500 }, services[2].EndPoints.Single().IgnoreHttpCodes);
            Assert.ThrowsAny<Exception>(() => LoaderImpl.ParseConfigurationJson(Config("{\"unknown\":1}")));
        }

        private static string[] Uris(Tools.OneClient.ConnectionChecker.Model.Service service) =>
            service.EndPoints.Select(e => e.Uri.AbsoluteUri).ToArray();

        private static string Config(params string[] servers) =>
            "{\"products\":[{\"name\":\"P\",\"environments\":[{\"name\":\"E\",\"services\":[" +
            string.Join(",", servers.Select((s, i) => $"{{\"name\":\"s{i}\",\"server\":{s}}}")) +
            "]}]}],\"domain_rules\":[]}";
    }
}
