using System;
using System.Collections.Generic;
using System.Linq;
using JalviBex.Api;
using JalviBex.Tools.OneClient.ConnectionChecker.Model;
using JalviBex.Tools.OneClient.ConnectionChecker.Report;
using NLog;

namespace JalviBex.Tools.OneClient.ConnectionChecker
{
    /// <summary>
    /// Checks every service of the chosen product and environment through every proxy as every
    /// account, writes the report and gives the process exit code.
    /// </summary>
    class SilentMode
    {
        private static readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly string _product;
        private readonly string _environment;
        private readonly string _report;
        private readonly List<string> _proxies;
        private readonly ISettings _settings;

        public SilentMode(string product, string environment, string report, List<string> proxies, ISettings settings)
        {
            _product = product;
            _environment = environment;
            _report = report;
            _proxies = proxies;
            _settings = settings;
        }

        public int Run()
        {
            var proxies = new List<Uri>();
            foreach (var proxy in _proxies)
            {
                if (!proxy.TryCreateUri(out var uri))
                {
                    _logger.Error($"Invalid proxy '{proxy}'");
                    return ExitCode.InvalidInputArguments;
                }
                proxies.Add(uri);
            }

            var data = new Data(_settings, new Configuration.Default(_product, _environment));

            if (data.SelectedProduct?.Name != _product)
            {
                _logger.Error($"Product '{_product}' does not exist");
                return ExitCode.ProductDoesNotExist;
            }

            if (data.SelectedEnvironment?.Name != _environment)
            {
                _logger.Error($"Environment '{_environment}' does not exist");
                return ExitCode.EnvironmentDoesNotExist;
            }

            foreach (var uri in proxies)
            {
                data.AddCustomProxy(uri);
            }

            var checkers = UserTypeExtensions.AllUsers.ToDictionary(user => user, ConnectionChecker.Create);
            var entries = new List<ReportEntry>();

            try
            {
                foreach (var service in data.Services)
                foreach (var endPoint in service.EndPoints)
                foreach (var user in UserTypeExtensions.AllUsers)
                {
                    var checker = checkers[user];
                    var allProxies = data.CustomProxies
                        .Select(p => new Proxy(p, ProxySource.Custom))
                        .Concat(checker.DiscoverProxies(endPoint.Uri).Select(p => new Proxy(p, ProxySource.Discovered)))
                        .DefaultIfEmpty(new Proxy(null, ProxySource.Forced));

                    foreach (var proxy in allProxies)
                    {
                        var result = checker.CheckConnection(endPoint, proxy.Uri);
                        entries.Add(new ReportEntry(service.Name, endPoint, proxy, result.Status, result.Error, result.ErrorDetails, user));
                    }
                }
            }
            finally
            {
                foreach (var checker in checkers.Values)
                {
                    checker.Dispose();
                }
            }

            try
            {
                ReportWriter.SaveReport(new ReportParameters(_report, data, entries, DateTime.Now));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Cannot save report to '{_report}'");
                return ExitCode.CannotSaveReport;
            }

            return ExitCode.Success;
        }
    }
}
