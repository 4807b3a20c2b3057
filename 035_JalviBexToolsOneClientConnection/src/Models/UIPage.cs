/*
 * Names the application's pages, numbered 0 to 5 from product selection through connection
 * results.
 */
namespace JalviBex.Tools.OneClient.ConnectionChecker.Models
{
    public enum UIPage
    {
        SelectProduct = 0,
        SelectEnvironment = 1,
        AddProxies = 2,
        AddCustomServices = 3,
        CheckConnections = 4,
        ConnectionResults = 5
    }
}
