/*
 * Process exit codes; 0 means success, and App uses InvalidInputArguments when the startup options
 * cannot be parsed.
 */
namespace JalviBex.Tools.OneClient.ConnectionChecker
{
    static class ExitCode
    {
        public static readonly int Success = 0;
        public static readonly int InvalidInputArguments = 1;
        public static readonly int ProductDoesNotExist = 2;
        public static readonly int EnvironmentDoesNotExist = 3;
        public static readonly int CannotSaveReport = 4;
    }
}
