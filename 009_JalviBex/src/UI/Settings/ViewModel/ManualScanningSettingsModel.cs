using JalviBex.Settings.Model;
using JalviBex.Api;

namespace JalviBex.UI.Settings.ViewModel
{
    /// <summary>
    /// Both options live under windows.manual_scanning and update when that group changes
    /// elsewhere.
    /// </summary>
    [SettingName("windows.manual_scanning", Listen = true)]
    public class ManualScanningSettingsModel : SettingsModel
    {
        public ManualScanningSettingsModel(ISettings settings)
            : base(settings)
        {
        }

        /// <summary>
        /// True if contents of archive files (.zip etc) should be scanned
        /// </summary>
        [SettingName("scan_inside_archives")]
        public bool ScanInsideArchives
        {
            get { return GetPropertySettingValue<bool>(); }
            set { SetPropertySettingValue<bool>(value); }
        }

        
        /// <summary>
        /// True if contents of "known" file types (filetypes/extensions registered on windows) are scanned
        /// </summary>
        [SettingName("scan_only_known_file_types")]
        public bool ScanOnlyKnownFileTypes
        {
            get { return GetPropertySettingValue<bool>(); }
            set { SetPropertySettingValue<bool>(value); }
        }
    }
}
