namespace JalviBex.Wpf.Converters
{
    /// <summary>
    /// Visible while the protection state (the product status string, e.g. "ExpiredAndDisabled")
    /// tells that protection is disabled; otherwise Collapsed.
    /// </summary>
    public class ProtectionStateToVisibilityConverterDisabled : ProtectionStateToVisibilityConverterExpired
    {
        public ProtectionStateToVisibilityConverterDisabled() : base("AllSecurityDisabled", "ExpiredAndDisabled")
        {
        }
    }
}
