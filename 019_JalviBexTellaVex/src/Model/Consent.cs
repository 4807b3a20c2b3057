/*
 * Process-wide consent flag, false until Allow sets it, and read by EntryPoint.
 */
namespace JalviBex.TellaVex.Model
{
    internal static class Consent
    {
        internal static bool Approved { get; set; } = false;
    }
}
