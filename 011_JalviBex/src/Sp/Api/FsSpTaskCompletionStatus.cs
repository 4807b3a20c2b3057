/*
 * Task outcome codes: Unknown is -1, then DoneOk 0, Failed 1 and Canceled 2.
 */
namespace JalviBex.Sp.Api
{
    public enum FsSpTaskCompletionStatus
    {
        Unknown = -1,
        DoneOk,
        Failed,
        Canceled
    }
}
