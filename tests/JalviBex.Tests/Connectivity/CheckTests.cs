using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using JalviBex.Tools.OneClient.ConnectionChecker;
using JalviBex.Tools.OneClient.ConnectionChecker.Model;
using Xunit;
using Agent = JalviBex.Tools.OneClient.ConnectionChecker.HelperAgent;
using EndPoint = JalviBex.Tools.OneClient.ConnectionChecker.Model.EndPoint;

namespace JalviBex.Tests.Connectivity
{
    [Collection("Serial")]
    public class CheckTests
    {
        [Fact]
        public void CurrentUserChecksRunInProcess()
        {
            using (var server = new LoopbackServer())
            using (var checker = ConnectionChecker.Create(UserType.CurrentUser))
            {
                Assert.Equal(ConnectionStatus.Success, checker.CheckConnection(new EndPoint(server.Ok), null).Status);

                var missing = checker.CheckConnection(new EndPoint(server.Missing), null);
                Assert.Equal(ConnectionStatus.Failed, missing.Status);
                Assert.Equal("NotFound (404)", missing.Error);

                var ignored = new EndPoint(server.Missing, ignoredHttpCodes: new ushort[] { 404 });
                Assert.Equal(ConnectionStatus.Success, checker.CheckConnection(ignored, null).Status);

                var closed = checker.CheckConnection(new EndPoint(new Uri($"http://127.0.0.1:{LoopbackServer.FreePort()}/")), null);
                Assert.Equal(ConnectionStatus.Failed, closed.Status);
                Assert.False(string.IsNullOrEmpty(closed.Error));
            }
        }

        [Fact]
        public void ServiceAccountWithoutHelperGivesInternalErrorWithoutThePipeName()
        {
            using (var checker = ConnectionChecker.Create(UserType.LocalSystem))
            {
                var result = checker.CheckConnection(new EndPoint(new Uri("http://127.0.0.1/")), null);

                Assert.Equal(ConnectionStatus.InternalError, result.Status);
                Assert.DoesNotContain("net.pipe://", result.Error ?? "");
            }
        }

        [Fact]
        public void ProxyGetsTheRequestAndTheUnescapedCredentials()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            string requestLine = null, credentials = null;
            var proxyThread = new Thread(() =>
            {
                // First answer 407, then 200 once credentials come.
                for (var i = 0; i < 2; i++)
                {
                    using (var client = listener.AcceptTcpClient())
                    {
                        var stream = client.GetStream();
                        var reader = new StreamReader(stream);
                        requestLine = reader.ReadLine();
                        string header, auth = null;
                        while (!string.IsNullOrEmpty(header = reader.ReadLine()))
                            if (header.StartsWith("Proxy-Authorization: Basic ")) auth = header.Substring(27);
                        if (auth != null) credentials = Encoding.UTF8.GetString(Convert.FromBase64String(auth));
                        var response = auth == null
                            ? "HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"t\"\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"
                            : "HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n";
                        var bytes = Encoding.ASCII.GetBytes(response);
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
            }) { IsBackground = true };
            proxyThread.Start();
            try
            {
                var proxy = new Uri($"http://u%40x:p%3Aw@127.0.0.1:{port}/");
                var checker = new Agent.ConnectionChecker();
                var session = checker.CreateSession();

                var result = checker.CheckConnection(session, new Agent.ConnectionRequest { Uri = new Uri("http://example.test/ok"), Proxy = proxy });

                Assert.Equal(Agent.ConnectionStatus.Success, result.Status);
                Assert.Equal(200, result.HttpStatusCode);
                Assert.Equal("GET http://example.test/ok HTTP/1.1", requestLine);
                Assert.Equal("u@x:p:w", credentials);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void DiscoveredProxyFollowsTheSystemSetting()
        {
            var checker = new Agent.ConnectionChecker();
            var target = new Uri("http://example.test/");
            try
            {
                System.Environment.SetEnvironmentVariable("http_proxy", null);
                System.Environment.SetEnvironmentVariable("HTTP_PROXY", null);
                Assert.Empty(checker.DiscoverProxies(target));

                System.Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:3128");
                Assert.Equal(new[] { new Uri("http://127.0.0.1:3128/") }, checker.DiscoverProxies(target));
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("http_proxy", null);
            }
        }

        [Fact]
        public void SelfSignedCertificateFailsUnlessIgnored()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Process server = null;
            try
            {
                Run("openssl", "req -x509 -newkey rsa:2048 -nodes -subj /CN=jalvibex.test -days 2 -keyout k.pem -out c.pem", dir).WaitForExit();
                var port = LoopbackServer.FreePort();
                server = Run("openssl", $"s_server -accept 127.0.0.1:{port} -www -cert c.pem -key k.pem", dir);
                for (var i = 0; i < 100 && !CanConnect(port); i++) Thread.Sleep(100);

                using (var checker = ConnectionChecker.Create(UserType.CurrentUser))
                {
                    var uri = new Uri($"https://127.0.0.1:{port}/");
                    var failed = checker.CheckConnection(new EndPoint(uri), null);
                    var ignored = checker.CheckConnection(new EndPoint(uri, ignoreServerCertificateErrors: true), null);

                    Assert.Equal(ConnectionStatus.Failed, failed.Status);
                    Assert.Contains(failed.ErrorDetails, d => d.EndsWith("Subject: CN=jalvibex.test"));
                    Assert.Contains(failed.ErrorDetails, d => d.EndsWith("Issuer: CN=jalvibex.test"));
                    Assert.Equal(ConnectionStatus.Success, ignored.Status);
                }
            }
            finally
            {
                if (server != null && !server.HasExited) server.Kill();
                server?.WaitForExit();
                Directory.Delete(dir, true);
            }
        }

        private static bool CanConnect(int port)
        {
            try { using (new TcpClient("127.0.0.1", port)) return true; }
            catch (SocketException) { return false; }
        }

        private static Process Run(string file, string arguments, string dir) =>
            Process.Start(new ProcessStartInfo(file, arguments)
            {
                WorkingDirectory = dir, UseShellExecute = false,
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            });
    }
}
