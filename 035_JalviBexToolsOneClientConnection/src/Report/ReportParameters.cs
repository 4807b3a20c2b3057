/*
 * Takes a snapshot of the selection and results for one report. It copies the custom proxies and
 * entries into arrays, so later edits to Data do not change the report.
 */
using JalviBex.Tools.OneClient.ConnectionChecker.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalviBex.Tools.OneClient.ConnectionChecker.Report
{
    class ReportParameters
    {
        public ReportParameters(string filename, Data data, IEnumerable<ReportEntry> reportEntries, DateTime reportDateTime)
        {
            Filename = filename;
            Product = data.SelectedProduct?.Name;
            Environment = data.SelectedEnvironment?.Name;
            // The environment line is printed only when the selected product offers more than one
            // environment.
            WriteEnvironmentName = data.Environments.Count() > 1;
            CustomProxies = data.CustomProxies.ToArray();
            ReportEntries = reportEntries.ToArray();
            ReportDateTime = reportDateTime;
        }

        public string Filename { get; }
        public string Product { get; }
        public string Environment { get; }
        public bool WriteEnvironmentName { get; }
        public Uri[] CustomProxies { get; }
        public DateTime ReportDateTime { get; }

        public ReportEntry[] ReportEntries { get; }
    }
}
