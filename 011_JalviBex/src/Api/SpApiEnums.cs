/*
 * Managed enums for scan actions, infection and object kinds, and native status codes.
 */
namespace JalviBex.Api
{
    public enum Action
    {
        None,
        Disinfect,
        Delete,
        Rename,
        Block
    }

    public enum InfectionFamilyType
    {
        Unknown,
        Virus,
        System
    }

    public enum InfectionType
    {
        Unknown,
        Virus,
        Spyware,
        Riskware,
        Malware
    }

    public enum ScanObjectType
    {
        Unknown,
        File,
        System,
        Quarantine,
        Memory
    }

    /// <summary>
    /// Unnumbered members count up from Failed at 0x80000000, so WrongParams is 0x80000001 and
    /// AccessDenied is 0x80000006.
    /// </summary>
    public enum SpApiStatus : uint
    {
        Ok = 0,
        RebootRequired = 1,
        Failed = 0x80000000,
        WrongParams,
        SessionNotFound,
        NotImplemented,
        NoObject,
        ConnectionError,
        AccessDenied
    }
}
