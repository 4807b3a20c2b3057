using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Threading;

namespace JalviBex.Tools.OneClient.ConnectionChecker.HelperAgent
{
    /// <summary>
    /// Runs the checks with HttpWebRequest under the account of the process it lives in. Each
    /// session keeps its requests in flight, so closing the session aborts them.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ConnectionChecker : IConnectionCheckerContract
    {
        private readonly ConcurrentDictionary<long, ConcurrentDictionary<HttpWebRequest, bool>> _sessions =
            new ConcurrentDictionary<long, ConcurrentDictionary<HttpWebRequest, bool>>();
        private long _lastSessionCookie;

        public ConnectionChecker()
        {
        }

        public static string GetBindingAddress(bool networkService)
        {
            return "net.pipe://localhost/JalviBex/ConnectionChecker/" + (networkService ? "NetworkService" : "LocalSystem");
        }

        public long CreateSession()
        {
            var sessionCookie = Interlocked.Increment(ref _lastSessionCookie);
            _sessions[sessionCookie] = new ConcurrentDictionary<HttpWebRequest, bool>();
            return sessionCookie;
        }

        public void CloseSession(long sessionCookie)
        {
            if (_sessions.TryRemove(sessionCookie, out var requests))
            {
                foreach (var request in requests.Keys)
                {
                    request.Abort();
                }
            }
        }

        /// <summary>
        /// The system proxy for the address, or none when the address is bypassed or goes direct.
        /// </summary>
        public IEnumerable<Uri> DiscoverProxies(Uri endPoint)
        {
            var systemProxy = WebRequest.GetSystemWebProxy();

            if (systemProxy == null || systemProxy.IsBypassed(endPoint))
            {
                return new Uri[0];
            }

            var proxy = systemProxy.GetProxy(endPoint);

            if (proxy == null || proxy == endPoint)
            {
                return new Uri[0];
            }

            return new[] { proxy };
        }

        public ConnectionResult CheckConnection(long sessionCookie, ConnectionRequest request)
        {
            var result = new ConnectionResult();

            if (!_sessions.TryGetValue(sessionCookie, out var requests))
            {
                result.Status = ConnectionStatus.Canceled;
                return result;
            }

            var webRequest = (HttpWebRequest)WebRequest.Create(request.Uri);
            webRequest.Method = "GET";
            webRequest.Proxy = request.Proxy == null ? null : CreateWebProxy(request.Proxy);
            webRequest.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
            {
                result.ServerCert = certificate == null ? null : GetCertificateInfo(certificate);
                result.SslErrorFlags = GetSslErrorFlags(errors, chain);
                return errors == SslPolicyErrors.None || request.IgnoreCertificateErrors;
            };

            requests[webRequest] = true;

            try
            {
                // The session may have been closed between the lookup and the registration.
                if (!_sessions.ContainsKey(sessionCookie))
                {
                    result.Status = ConnectionStatus.Canceled;
                    return result;
                }

                using (var response = (HttpWebResponse)webRequest.GetResponse())
                {
                    result.Status = ConnectionStatus.Success;
                    result.HttpStatusCode = (ushort)response.StatusCode;
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse response)
            {
                // Any HTTP answer, an error code too, means the server was reached.
                using (response)
                {
                    result.Status = ConnectionStatus.Success;
                    result.HttpStatusCode = (ushort)response.StatusCode;
                }
            }
            catch (WebException ex)
            {
                ex.Response?.Dispose();

                if (ex.Status == WebExceptionStatus.RequestCanceled)
                {
                    result.Status = ConnectionStatus.Canceled;
                }
                else
                {
                    result.Status = ConnectionStatus.Failed;
                    result.Error = $"{ex.Status}: {ex.Message}";
                    result.Win32ErrorCode = (uint)(FindWin32Exception(ex)?.NativeErrorCode ?? 0);
                }
            }
            finally
            {
                requests.TryRemove(webRequest, out _);
            }

            return result;
        }

        /// <summary>
        /// The proxy's credentials come escaped in its user info (user:password).
        /// </summary>
        private static WebProxy CreateWebProxy(Uri proxy)
        {
            var webProxy = new WebProxy(new UriBuilder(proxy.Scheme, proxy.Host, proxy.Port).Uri);

            if (!string.IsNullOrEmpty(proxy.UserInfo))
            {
                var parts = proxy.UserInfo.Split(new[] { ':' }, 2);
                webProxy.Credentials = new NetworkCredential(
                    Uri.UnescapeDataString(parts[0]),
                    parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "");
            }

            return webProxy;
        }

        private static Win32Exception FindWin32Exception(Exception ex)
        {
            for (var inner = ex.InnerException; inner != null; inner = inner.InnerException)
            {
                if (inner is Win32Exception win32Exception)
                {
                    return win32Exception;
                }
            }

            return null;
        }

        private static CertificateInfo GetCertificateInfo(X509Certificate certificate)
        {
            var certificate2 = new X509Certificate2(certificate);

            return new CertificateInfo
            {
                Subject = certificate2.Subject,
                Issuer = certificate2.Issuer,
                Starts = certificate2.NotBefore,
                Expires = certificate2.NotAfter,
                KeySize = certificate2.GetRSAPublicKey()?.KeySize ?? certificate2.GetECDsaPublicKey()?.KeySize ?? 0,
            };
        }

        private static SslErrorFlags GetSslErrorFlags(SslPolicyErrors errors, X509Chain chain)
        {
            var flags = SslErrorFlags.None;

            if (errors.HasFlag(SslPolicyErrors.RemoteCertificateNotAvailable))
            {
                flags |= SslErrorFlags.InvalidCert;
            }

            if (errors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch))
            {
                flags |= SslErrorFlags.CertCnInvalid;
            }

            if (errors.HasFlag(SslPolicyErrors.RemoteCertificateChainErrors))
            {
                var statuses = chain?.ChainStatus.Select(s => s.Status).Where(s => s != X509ChainStatusFlags.NoError).ToArray();

                if (statuses == null || statuses.Length == 0)
                {
                    flags |= SslErrorFlags.InvalidCa;
                }
                else
                {
                    foreach (var status in statuses)
                    {
                        switch (status)
                        {
                            case X509ChainStatusFlags.NotTimeValid:
                                flags |= SslErrorFlags.CertDateInvalid;
                                break;
                            case X509ChainStatusFlags.Revoked:
                                flags |= SslErrorFlags.CertRevoked;
                                break;
                            case X509ChainStatusFlags.RevocationStatusUnknown:
                            case X509ChainStatusFlags.OfflineRevocation:
                                flags |= SslErrorFlags.CertRevFailed;
                                break;
                            default:
                                flags |= SslErrorFlags.InvalidCa;
                                break;
                        }
                    }
                }
            }

            return flags;
        }
    }
}
