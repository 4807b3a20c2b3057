/*
 * Writes connection check results to a text report. The header holds the product, an optional
 * environment, and the local time with its time zone. One block of labelled lines follows per
 * result, sorted and separated by rule lines. Every line of a failed result is prefixed with an
 * asterisk. A write failure is shown in an error message box and returns false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using JalviBex.Tools.OneClient.ConnectionChecker.Models;

namespace JalviBex.Tools.OneClient.ConnectionChecker
{
    internal class ConnectivityReport
    {
        public bool SaveReport(string filename, string product, string environment, bool writeEnvironmentName, DateTime reportDateTime, IEnumerable<ConnectionResult> results)
        {
            var report = new List<String>();

            report.Add($"Product: {product}");
            if (writeEnvironmentName)
                report.Add($"Environment: {environment}");
            report.Add($"Date and time: {reportDateTime.ToString()} ({Helpers.GetTimeZone()})");
            report.Add("================================================================================");

            var sorted = GetSortedResults(results);

            foreach (var r in sorted)
            {
                // Anything but a true Success gets '* '. Successful entries get two spaces, so the
                // labels line up either way.
                var star = r.Success == true ? "  " : "* ";
                report.Add($"{star}Service: {r.ServiceName}");
                report.Add($"{star}Server: {r.Server}");
                report.Add($"{star}Port: {r.Port}");
                report.Add($"{star}Proxy: {r.ProxyWithoutCredentials}");
                report.Add($"{star}Path: {r.Path}");
                report.Add($"{star}Ignore certificate errors: {r.IgnoreCertificateErrors}");
                report.Add($"{star}User: {r.User}");
                report.Add($"{star}Success: {r.Success}");
                report.Add($"{star}Additional message: {r.Details}");
                report.Add("================================================================================");
            }

            try
            {
                File.WriteAllLines(filename, report);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Cannot save report to file '{filename}'. Reason: {ex.Message}", String.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Groups results by service, then server, user, proxy, port, path and certificate flag, so
        /// the report order does not depend on the order results arrived in.
        /// </summary>
        private IOrderedEnumerable<ConnectionResult> GetSortedResults(IEnumerable<ConnectionResult> results)
        {
            return results
                        .OrderBy(r => r.ServiceName)
                        .ThenBy(r => r.Server)
                        .ThenBy(r => r.User)
                        .ThenBy(r => r.Proxy)
                        .ThenBy(r => r.Port)
                        .ThenBy(r => r.Path)
                        .ThenBy(r => r.IgnoreCertificateErrors)
                        ;
        }
    }
}
