/*
 * Holds the outcome of one connection check: a status, an error message and detail lines.
 */
namespace JalviBex.Tools.OneClient.ConnectionChecker.Model
{
    class ConnectionResult
    {
        public ConnectionStatus Status { get; set; }
        public string Error { get; set; }
        public string[] ErrorDetails { get; set; }
    }
}
