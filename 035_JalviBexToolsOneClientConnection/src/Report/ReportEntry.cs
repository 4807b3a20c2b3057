/*
 * Records one check result for the report: service name, endpoint, proxy, status, error text and
 * user. The report writer shows a null service name as a custom endpoint and prints status and
 * errors only for unsuccessful entries.
 */
using JalviBex.Tools.OneClient.ConnectionChecker.Model;

namespace JalviBex.Tools.OneClient.ConnectionChecker.Report
{
    class ReportEntry
    {
        public ReportEntry(string serviceName, EndPoint endPoint, Proxy proxy, ConnectionStatus status, string error, string[] errorDetails, UserType user)
        {
            ServiceName = serviceName;
            EndPoint = endPoint;
            Proxy = proxy;
            Status = status;
            Error = error;
            ErrorDetails = errorDetails;
            User = user;
        }

        public string ServiceName { get; }
        public EndPoint EndPoint { get; }
        public Proxy Proxy { get; }
        public ConnectionStatus Status { get; }
        public string Error { get; }
        public string[] ErrorDetails { get; }
        public UserType User { get; }
    }
}
