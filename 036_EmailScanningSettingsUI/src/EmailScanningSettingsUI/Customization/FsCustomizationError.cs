/*
 * Result codes of native customization calls; non-Success initialization is logged.
 */
namespace EmailScanningSettingsUI.Customization
{
    public enum FsCustomizationError
    {
        Success,
        GenericFailure,
        InvalidParameters
    }
}
