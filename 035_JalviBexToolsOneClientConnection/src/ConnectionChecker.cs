/*
 * Adapts an IConnectionCheckerContract into the model-level IConnectionChecker. The contract runs
 * in this process for the current user, or over a named pipe to the helper service for other
 * users. Create opens a session whose cookie goes with every CheckConnection call and is closed in
 * Dispose. If the contract or its session cannot be set up, a Dummy is returned instead, which
 * reports each call as an internal error. CheckConnection turns the helper's status, HTTP code and
 * Win32 error into a model status, using the endpoint's ignore settings, and attaches localized
 * error details. Exceptions from the contract become Dummy results, with pipe names masked, so
 * callers get results instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using System.Net;
using ProxyResult = JalviBex.Tools.OneClient.ConnectionChecker.HelperAgent.ConnectionResult;
using ProxyStatus = JalviBex.Tools.OneClient.ConnectionChecker.HelperAgent.ConnectionStatus;
using JalviBex.Tools.OneClient.ConnectionChecker.HelperAgent;
using UserType = JalviBex.Tools.OneClient.ConnectionChecker.Model.UserType;

namespace JalviBex.Tools.OneClient.ConnectionChecker
{
    class ConnectionChecker : IConnectionChecker
    {
        class Dummy : IConnectionChecker
        {
            private readonly string _errorMessage;

            public Dummy(string errorMessage)
            {
                _errorMessage = ConnectionCheckerProxy.HidePipeName(errorMessage);
            }

            public IEnumerable<Uri> DiscoverProxies(Uri endPoint)
            {
                _logger.Error($"Unable to discover proxies. Error: {_errorMessage}");
                return Enumerable.Empty<Uri>();
            }

            public Model.ConnectionResult CheckConnection(Model.EndPoint endPoint, Uri proxy)
            {
                _logger.Error($"Unable to check connection. Error: {_errorMessage}");

                return new Model.ConnectionResult
                {
                    Status = Model.ConnectionStatus.InternalError,
                    Error = _errorMessage,
                };
            }

            public void Dispose()
            {
            }
        }

        private static readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly IConnectionCheckerContract _contract;
        private readonly long _sessionCookie;

        public static IConnectionChecker Create(UserType user)
        {
            try
            {
                return new ConnectionChecker(CreateContract(user));
            }
            catch (Exception ex)
            {
                // Create never throws: a failure in creating the contract or in opening the
                // session yields a Dummy carrying that failure's message.
                return new Dummy(ex.Message);
            }
        }

        /// <summary>
        /// The current user's checks run in this process; otherwise they go over a named pipe to
        /// the helper service.
        /// </summary>
        private static IConnectionCheckerContract CreateContract(UserType user)
        {
            if (user == UserType.CurrentUser)
            {
                return new HelperAgent.ConnectionChecker();
            }

            return new ConnectionCheckerProxy(user);
        }

        private ConnectionChecker(IConnectionCheckerContract contract)
        {
            _contract = contract;

            try
            {
                // The session is opened at construction; on failure the exception is logged with
                // pipe names masked and rethrown, so Create can fall back to Dummy.
                _sessionCookie = _contract.CreateSession();
            }
            catch (Exception ex)
            {
                _logger.Error($"Unable to create session. Error: {ConnectionCheckerProxy.HidePipeName(ex.Message)}");
                throw;
            }
        }

        public IEnumerable<Uri> DiscoverProxies(Uri endPoint)
        {
            try
            {
                return _contract.DiscoverProxies(endPoint);
            }
            catch (Exception ex)
            {
                // A failed discovery yields an empty sequence plus a logged error instead of an
                // exception.
                return new Dummy(ex.Message).DiscoverProxies(endPoint);
            }
        }

        public Model.ConnectionResult CheckConnection(Model.EndPoint endPoint, Uri proxy)
        {
            try
            {
                ProxyResult result = _contract.CheckConnection(
                     _sessionCookie,
                     new ConnectionRequest
                     {
                         Uri = endPoint.Uri,
                         Proxy = proxy,
                         IgnoreCertificateErrors = endPoint.IgnoreServerCertificateErrors,
                     }
                );

                // ToArray runs the lazy GetErrorDetails now, so localization lookups happen inside
                // this try.
                var proxyResult = new Model.ConnectionResult
                {
                    Error = result.Error,
                    ErrorDetails = GetErrorDetails(result).ToArray(),
                };

                switch (result.Status)
                {
                    case ProxyStatus.Success:
                        // Transport success still needs an acceptable HTTP code: 200, or any code
                        // listed in IgnoreHttpCodes. Otherwise the result is Failed, and the error
                        // shows the enum name with the number. For example, 404 gives "NotFound
                        // (404)"; a code with no enum name shows the number twice.
                        if (result.HttpStatusCode == 200 || endPoint.IgnoreHttpCodes.Contains(result.HttpStatusCode))
                        {
                            proxyResult.Status = Model.ConnectionStatus.Success;
                        }
                        else
                        {
                            proxyResult.Status = Model.ConnectionStatus.Failed;

                            proxyResult.Error = string.Format(
                                "{0} ({1})",
                                (HttpStatusCode)result.HttpStatusCode, result.HttpStatusCode
                            );
                        }
                        break;

                    case ProxyStatus.Canceled:
                        proxyResult.Status = Model.ConnectionStatus.Canceled;
                        break;

                    case ProxyStatus.Failed:
                        // When the endpoint ignores client certificate errors, a failure with
                        // Win32 code 12044 counts as success; every other failure stays Failed.
                        if (endPoint.IgnoreClientCertificateErrors && result.Win32ErrorCode == 12044u)
                        {
                            proxyResult.Status = Model.ConnectionStatus.Success;
                        }
                        else
                        {
                            proxyResult.Status = Model.ConnectionStatus.Failed;
                        }
                        break;

                    default:
                        // An unrecognized status is thrown here and caught below, so it is
                        // returned as an InternalError result.
                        throw new Exception("Unknown status");
                }

                return proxyResult;
            }
            catch(Exception ex)
            {
                return new Dummy(ex.Message).CheckConnection(endPoint, proxy);
            }
        }

        /// <summary>
        /// Yields one line per piece of available detail: a non-zero Win32 code, SSL flags in hex
        /// when any are set, and, when a server certificate is present, a header line followed by
        /// subject, issuer, start and expiry dates in short date format, and key size. Each label
        /// is localized; a missing key appears as the marked key itself.
        /// </summary>
        static IEnumerable<string> GetErrorDetails(ProxyResult r)
        {
            if (r.Win32ErrorCode != 0)
            {
                yield return $"{LocalizationHelper.GetLocalization("ConnectionChecker.HtmlReport.Win32ErrorCode")}: {r.Win32ErrorCode}";
            }

            if (r.SslErrorFlags != HelperAgent.SslErrorFlags.None)
            {
                yield return $"{LocalizationHelper.GetLocalization("ConnectionChecker.HtmlReport.SslErrorFlags")}: {r.SslErrorFlags:X}";
            }

            if (r.ServerCert != null)
            {
                yield return LocalizationHelper.GetLocalization("ConnectionChecker.HtmlReport.Certificate.Details") + ":";
                // "\r\n" is replaced before single '\r' and '\n', so a CRLF pair becomes one space
                // rather than two.
                yield return LocalizationHelper.GetLocalization("ConnectionChecker.HtmlReport.Certificate.Subject") + ": " + r.ServerCert.Subject.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');
                yield return LocalizationHelper.GetLocalization("ConnectionChecker.HtmlReport.Certificate.Issuer") + ": " + r.ServerCert.Issuer.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');
                yield return $"{LocalizationHelper.GetLocalization("ConnectionChecker.HtmlReport.Certificate.Starts")}: {r.ServerCert.Starts:d}";
                yield return $"{LocalizationHelper.GetLocalization("ConnectionChecker.HtmlReport.Certificate.Expires")}: {r.ServerCert.Expires:d}";
                yield return $"{LocalizationHelper.GetLocalization("ConnectionChecker.HtmlReport.Certificate.KeySize")}: {r.ServerCert.KeySize}";
            }
        }

        /// <summary>
        /// Closes the session, then disposes the contract if it is disposable. Each step's failure
        /// is logged and does not stop the next step, so Dispose never throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _contract.CloseSession(_sessionCookie);
            }
            catch(Exception ex)
            {
                _logger.Error($"Unable to close session. Error: {ConnectionCheckerProxy.HidePipeName(ex.Message)}");
            }

            var disposable = _contract as IDisposable;
            if (disposable != null)
            {
                try
                {
                    disposable.Dispose();
                }
                catch (Exception ex)
                {
                    _logger.Error($"Unable to dispose contract. Error: {ConnectionCheckerProxy.HidePipeName(ex.Message)}");
                }
            }
        }
    }
}
