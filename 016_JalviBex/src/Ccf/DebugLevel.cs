/*
 * Orders logging verbosity from No (0, nothing logged) up to Verbose (6, everything).
 */
namespace JalviBex.Ccf
{
    public enum DebugLevel
    {
        No = 0,
        Fatal = 1,
        Error = 2,
        Warning = 3,
        Info = 4,
        Debug = 5,
        Verbose = 6
    }
}
