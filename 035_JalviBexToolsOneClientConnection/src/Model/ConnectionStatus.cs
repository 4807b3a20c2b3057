/*
 * Outcome states of a connection check, from pending through to errors.
 */
namespace JalviBex.Tools.OneClient.ConnectionChecker.Model
{
    enum ConnectionStatus
    {
        Pending,
        Success,
        Canceled,
        Failed,
        InternalError
    }
}
