/*
 * Native status codes. The error codes start at 0x80000000 and count upward by one.
 */
namespace JalviBex.Sp.Api
{
    public enum FsSpStatus : uint
    {
        Ok = 0,

        Failed = 0x80000000,
        WrongParams,
        SessionNotFound,
        NotImplemented,
        NoObject,
        ConnectionError
    }
}
