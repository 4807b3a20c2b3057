using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using JalviBex.Api;
using JalviBex.Api.Stub;

namespace JalviBex.Tests.Connectivity
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 (/ok answers 200, anything else 404) that stops on Dispose, and
    /// settings whose servers point at it.
    /// </summary>
    sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public LoopbackServer()
        {
            Environment.SetEnvironmentVariable("http_proxy", null);
            Environment.SetEnvironmentVariable("HTTP_PROXY", null);
            Port = FreePort();
            _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get; }
        public Uri Ok => new Uri($"http://127.0.0.1:{Port}/ok");
        public Uri Missing => new Uri($"http://127.0.0.1:{Port}/missing");

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static SettingsProviderStub Provider(int? productId = null)
        {
            var provider = new SettingsProviderStub();
            if (productId.HasValue)
            {
                provider.SetInt32("windows.secl.subscriptions.product_id", productId.Value);
            }
            return provider;
        }

        /// <summary>Settings whose "Updates" server is this server's /ok.</summary>
        public ISettings Settings(int? productId = null)
        {
            var provider = Provider(productId);
            provider.SetString("windows.guts2.current_server", $"127.0.0.1:{Port}/ok");
            return new SettingsApi(provider);
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                try
                {
                    var context = _listener.GetContext();
                    context.Response.StatusCode = context.Request.Url.AbsolutePath == "/ok" ? 200 : 404;
                    context.Response.Close();
                }
                catch
                {
                    return;
                }
            }
        }

        public void Dispose() => _listener.Close();
    }
}
