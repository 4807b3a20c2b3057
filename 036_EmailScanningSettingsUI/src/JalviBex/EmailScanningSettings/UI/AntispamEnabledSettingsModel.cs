/*
 * Splits the antispam on/off setting into reading (its value and whether it is read-only) and
 * writing it.
 */
namespace JalviBex.EmailScanningSettings.UI
{
    interface IAntispamEnabledStateProvider
    {
        bool GetAntispamEnabledState();
        bool IsAntispamEnabledStateReadOnly();
    }

    interface IAntispamEnabledStateUpdater
    {
        void SetAntispamEnabledState(bool isEnabled);
    }
}
