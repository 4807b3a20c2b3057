/*
 * Holds the manifest resource name of the embedded JSON configuration.
 */
namespace JalviBex.Tools.OneClient.ConnectionChecker
{
    static class Globals
    {
        public static readonly string ConfigurationResourceName = "JalviBex.Tools.OneClient.ConnectionChecker.Resources.config.json";
    }
}
