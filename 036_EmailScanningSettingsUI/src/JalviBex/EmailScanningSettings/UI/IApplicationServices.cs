/*
 * Reports whether the process runs elevated and offers a way to relaunch it with elevation.
 */
namespace JalviBex.EmailScanningSettings.UI
{
    interface IApplicationServices
    {
        bool IsElevated { get; }
        void RestartSelfWithElevation();
    }
}
