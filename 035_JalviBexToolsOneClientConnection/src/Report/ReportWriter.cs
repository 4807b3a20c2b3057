/*
 * Renders the check results as an HTML page built in an XmlDocument and writes it to the report
 * file. SaveReport is the only entry point: it creates a writer whose constructor builds the html,
 * head and body skeleton. It then fills the title, the inline stylesheet, the header summary and
 * the results, in that order, before saving. The header lists the date, machine, product, optional
 * environment, checked services, users and custom proxies; the results give counts and then
 * per-entry details, failures first.
 */
using JalviBex.Tools.OneClient.ConnectionChecker.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

namespace JalviBex.Tools.OneClient.ConnectionChecker.Report
{
    class ReportWriter
    {
        private ReportWriter(ReportParameters reportParameters)
        {
            _reportParameters = reportParameters;
            var html = _reportXml.AppendElement("html");
            _head = html.AppendElement("head");
            _body = html.AppendElement("body");
        }

        public static void SaveReport(ReportParameters reportParameters)
        {
            var reportWriter = new ReportWriter(reportParameters);

            reportWriter.FillTitle();
            reportWriter.FillHead();
            reportWriter.FillHeader();
            reportWriter.FillResults();

            // The file is written as UTF-8 without a byte order mark, indented, and with no XML
            // declaration, so it begins with the html element.
            var settings = new XmlWriterSettings
            {
                Encoding = new UTF8Encoding(false),
                Indent = true,
                OmitXmlDeclaration = true
            };

            using (var writer = XmlWriter.Create(reportParameters.Filename, settings))
            {
                reportWriter._reportXml.Save(writer);
            }
        }

        private void FillTitle()
        {
            _head.AppendElement("title").InnerText = LocalizationHelper.GetLocalization("ConnectionChecker.HtmlReport.Title");
        }

        private void FillHead()
        {
            _head.AppendElement("meta").AppendAttribute("charset", "UTF-8");

            // The stylesheet is embedded in the assembly under this resource name. If the name
            // does not match, the stream is null and the StreamReader constructor throws.
            using (var reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("JalviBex.Tools.OneClient.ConnectionChecker.Resources.report.css")))
            {
                _head.AppendElement("style").InnerText = reader.ReadToEnd();
            }
        }

        private void FillHeader()
        {
            var section = CreateHeaderedSection(_body, "section_title", LocalizationHelper.GetLocalization("ConnectionChecker.HtmlReport.Title"), "h1");

            // The first timestamp uses the current culture's default format, and 'UTC'zz appends a
            // literal UTC and the hour offset, such as UTC+02 for two hours ahead.
            section.AppendElement("h4").InnerText = $"{LocalizationHelper.GetLocalization("ConnectionChecker.HtmlReport.DateAndTime")}: {_reportParameters.ReportDateTime} ({_reportParameters.ReportDateTime:'UTC'zz})";
            section.AppendElement("h4").InnerText = LocalizationHelper.GetLocalization("ConnectionChecker.HtmlReport.Machine") + ": " + System.Environment.MachineName;
            section.AppendElement("h4").InnerText = LocalizationHelper.GetLocalization("ConnectionChecker.HtmlReport.Product") + ": " + _reportParameters.Product;

            if (_reportParameters.WriteEnvironmentName)
            {
                section.AppendElement("h4").InnerText = LocalizationHelper.GetLocalization("ConnectionChecker.HtmlReport.Environment") + ": " + _reportParameters.Environment;
            }

            // Entries without a service name are custom endpoints and are listed by full URI,
            // sorted, first. The sorted distinct service names follow. For example, two custom
            // URIs with services Mail and Auth give both URIs in order, then Auth, then Mail.
            var selectedServices = _reportParameters.ReportEntries.Where(r => r.ServiceName == null).Select(r => r.EndPoint.Uri.FullString()).Distinct().OrderBy(s => s).Concat(
                _reportParameters.ReportEntries.Where(r => r.ServiceName != null).Select(r => r.ServiceName).Distinct().OrderBy(s => s));

            CreateHeaderedList(section, "target_services", LocalizationHelper.GetLocalization("ConnectionChecker.HtmlReport.SelectedServices") + ":", selectedServices);

            // Users are taken from the entries rather than from the selection, deduplicated and
            // ordered by UserType's default comparer before their display names are shown.
            var selectedUsers = _reportParameters.ReportEntries.Select(r => r.User).Distinct().OrderBy(u => u).Select(u => u.DisplayName()).ToArray();

            CreateHeaderedList(section, "target_users", LocalizationHelper.GetLocalization("ConnectionChecker.HtmlReport.SelectedUsers") + ":", selectedUsers);

            // A null proxy entry gets the no-proxy text, and the others have their credentials
            // masked. Distinct runs on the displayed strings, so entries that render alike appear
            // once. The section is left out when the list is empty.
            var customProxies = _reportParameters.CustomProxies.Select(p => p?.MaskCredentials()?.FullString() ?? LocalizationHelper.GetLocalization("ConnectionChecker.HtmlReport.NoProxy")).Distinct().OrderBy(s => s).ToArray();

            if (customProxies.Length > 0)
            {
                CreateHeaderedList(section, "target_proxies", LocalizationHelper.GetLocalization("ConnectionChecker.HtmlReport.CustomProxies") + ":", customProxies);
            }
        }

        /// <summary>
        /// Creates a div with the given class and its heading, which is h4 unless another tag is
        /// passed, and returns the div for further content.
        /// </summary>
        private static XmlElement CreateHeaderedSection(XmlElement parent, string sectionClass, string header, string headerTag = "h4")
        {
            var section = parent.AppendElement("div").AppendAttribute("class", sectionClass);
            section.AppendElement(headerTag).InnerText = header;
            return section;
        }

        private static void CreateList(XmlElement parent, IEnumerable<string> entries)
        {
            var list = parent.AppendElement("ul");

            foreach (var entry in entries)
            {
                list.AppendElement("li").InnerText = entry;
            }
        }

        private static void CreateHeaderedList(XmlElement parent, string sectionClass, string header, IEnumerable<string> entries)
        {
            var section = CreateHeaderedSection(parent, sectionClass, header);
            CreateList(section, entries);
        }

        private void FillResults()
        {
            // With no entries, the results section is omitted altogether.
            if (_reportParameters.ReportEntries.Length == 0) return;

            var section = CreateHeaderedSection(_body, "section_result", LocalizationHelper.GetLocalization("ConnectionChecker.HtmlReport.Results"), "h2");

            var successfulReportEntries = Sort(_reportParameters.ReportEntries.Where(r => r.Status == ConnectionStatus.Success)).ToArray();
            // Any status other than Success counts as failed.
            var failedReportEntries = Sort(_reportParameters.ReportEntries.Where(r => r.Status != ConnectionStatus.Success)).ToArray();

            var list = section.AppendElement("ul");

            // The summary gives the successful count before the failed count, while the detail
            // lists below put failures first. Each part is skipped when its count is zero.
            if (successfulReportEntries.Length > 0)
            {
                list.AppendElement("li").AppendAttribute("class", "successful_results").InnerText = $"{LocalizationHelper.GetLocalization("ConnectionChecker.HtmlReport.SuccessfulCheckCount")}: {successfulReportEntries.Length}";
            }

            if (failedReportEntries.Length > 0)
            {
                list.AppendElement("li").AppendAttribute("class", "failed_results").InnerText = $"{LocalizationHelper.GetLocalization("ConnectionChecker.HtmlReport.FailedCheckCount")}: {failedReportEntries.Length}";
            }

            if (failedReportEntries.Length > 0)
            {
                CreateResultsList(section, "failed_results_list", LocalizationHelper.GetLocalization("ConnectionChecker.HtmlReport.FailedChecks") + ":", failedReportEntries);
            }

            if (successfulReportEntries.Length > 0)
            {
                CreateResultsList(section, "successful_results_list", LocalizationHelper.GetLocalization("ConnectionChecker.HtmlReport.SuccessfulChecks") + ":", successfulReportEntries);
            }
        }

        private static void CreateResultsList(XmlElement parent, string sectionClass, string header, IEnumerable<ReportEntry> entries)
        {
            var section = CreateHeaderedSection(parent, sectionClass, header);
            var list = section.AppendElement("ul");

            foreach (var entry in entries)
            {
                var li = list.AppendElement("li");

                // A null service name marks a custom endpoint and is replaced by the localized
                // custom-endpoint label.
                li.AppendElement("b").InnerText = (entry.ServiceName ?? LocalizationHelper.GetLocalization("ConnectionChecker.HtmlReport.CustomEndPoint")) + " - " + entry.EndPoint.Uri.FullString();

                // EntryInfo is lazy and is enumerated inside CreateList for this entry. It always
                // yields the user, server-certificate flag and proxy lines, and for failed entries
                // it adds the status, the error when not empty, and each detail line.
                IEnumerable<string> EntryInfo()
                {
                    yield return LocalizationHelper.GetLocalization("ConnectionChecker.HtmlReport.User") + ": " + entry.User.DisplayName();
                    yield return $"{LocalizationHelper.GetLocalization("ConnectionChecker.HtmlReport.IgnoreCertificateErrors")}: {entry.EndPoint.IgnoreServerCertificateErrors}";
                    // The source label is looked up by a key built from the enum name, such as
                    // ConnectionChecker.ProxySource.Custom. Proxy itself must be non-null; only
                    // its Uri may be null.
                    yield return $"{LocalizationHelper.GetLocalization("ConnectionChecker.HtmlReport.Proxy")}: {entry.Proxy.Uri?.MaskCredentials()?.FullString() ?? LocalizationHelper.GetLocalization("ConnectionChecker.HtmlReport.NoProxy")} ({LocalizationHelper.GetLocalization($"ConnectionChecker.ProxySource.{entry.Proxy.Source}")})";

                    if (entry.Status != ConnectionStatus.Success)
                    {
                        yield return LocalizationHelper.GetLocalization("ConnectionChecker.HtmlReport.Status") + ": " + LocalizationHelper.GetLocalization($"ConnectionChecker.Status.{entry.Status}");

                        if (!string.IsNullOrEmpty(entry.Error))
                        {
                            yield return LocalizationHelper.GetLocalization("ConnectionChecker.HtmlReport.Error") + ": " + entry.Error;
                        }

                        if (entry.ErrorDetails != null)
                        {
                            foreach (var errorDetail in entry.ErrorDetails)
                            {
                                yield return errorDetail;
                            }
                        }
                    }
                }

                CreateList(li, EntryInfo());
            }
        }

        /// <summary>
        /// Orders by service name, with null names first under the default string comparer, then by
        /// EndPoint and Proxy through their CompareTo, then by user.
        /// </summary>
        private static IEnumerable<ReportEntry> Sort(IEnumerable<ReportEntry> entries) =>
            entries.OrderBy(r => r.ServiceName).ThenBy(r => r.EndPoint).ThenBy(r => r.Proxy).ThenBy(r => r.User);

        private readonly ReportParameters _reportParameters;
        /// <summary>
        /// The field initializer creates the document before the constructor body runs, so the
        /// constructor can append the html root.
        /// </summary>
        private readonly XmlDocument _reportXml = new XmlDocument();
        private readonly XmlElement _head;
        private readonly XmlElement _body;
    }
}
