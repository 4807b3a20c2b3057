/*
 * Pairs a checked ConnectionArguments with the ConnectionResult produced for it by the background
 * checker.
 */
using JalviBex.Tools.OneClient.ConnectionChecker.HelperAgent;
using JalviBex.Tools.OneClient.ConnectionChecker.Models;

namespace JalviBex.Tools.OneClient.ConnectionChecker
{
    internal class ConnectivityResult
    {
        public ConnectionArguments Configuration { get; set; }
        public ConnectionResult Result { get; set; }

    }
}
