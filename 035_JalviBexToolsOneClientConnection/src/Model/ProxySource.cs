/*
 * Where a proxy used for a check came from.
 */
namespace JalviBex.Tools.OneClient.ConnectionChecker.Model
{
    enum ProxySource
    {
        Custom,
        Discovered,
        Forced
    }
}
