/*
 * Applies a new enabled or disabled antispam state to the settings.
 */
namespace EmailScanningSettingsUI
{
    interface IAntispamEnabledStateUpdater
    {
        void SetAntispamEnabledState(bool isEnabled);
    }
}
