/*
 * Reads whether antispam is enabled and whether that state is read-only.
 */
namespace EmailScanningSettingsUI
{
    interface IAntispamEnabledStateProvider
    {
        bool GetAntispamEnabledState();
        bool IsAntispamEnabledStateReadOnly();
    }
}
