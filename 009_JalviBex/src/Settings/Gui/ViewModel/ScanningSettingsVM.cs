/*
 * Backs the scanning settings page with two setting-bound models, one for manual scans and one for
 * scheduled scans, both built over the ISettings instance passed to the view model. Each model
 * property reads and writes one setting through the SettingsModel base helpers. The view model
 * adds two derived flags computed from the raw flags of the scheduled keys: whether the scheduled
 * section is read-only, and whether the day selector is enabled. Both flags are recomputed on
 * every get, and any lookup exception is logged and turned into a false result.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using JalviBex.Api;
using JalviBex.Settings.Model;
using JalviBex.UI.Settings.ViewModel;
using NLog;

namespace JalviBex.Settings.Gui.ViewModel
{
    /// <summary>
    /// Keeps only the settings reference as state, so each flag getter queries the settings store
    /// afresh and reflects it at the moment a binding reads it.
    /// </summary>
    internal class ScanningSettingsViewModel : PropertyNotifyBase
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Used by the flag getters; it is the same object the two models receive in the
        /// constructor.
        /// </summary>
        private ISettings _systemSettings;

        public ScanningSettingsViewModel(ISettings systemSettings)
        {
            ManualScanningSettings = new ManualScanningSettingsModel(systemSettings);
            ScheduledScanningSettings = new ScheduledScanningSettingsModel(systemSettings);
            _systemSettings = systemSettings;
        }

        public ManualScanningSettingsModel ManualScanningSettings { get; private set; }

        public ScheduledScanningSettingsModel ScheduledScanningSettings { get; private set; }

        public bool ScheduledScanningSettingsReadonly
        {
            get
            {
                // Starts false, so if a lookup throws, the section is reported as editable rather
                // than locked.
                var readonlyStatus = false;

                // Because || stops at the first true term, a read-only frequency key returns true
                // without querying any day key. A throw can only come from a key reached after all
                // earlier keys were found editable.
                try
                {
                    // Uses a bit test, so a key whose flags combine ReadOnly with any other flag
                    // still counts as read-only here; any single matching key
                    // makes the whole scheduled section read-only.
                    readonlyStatus = (_systemSettings.GetFlags("windows.scheduled_scanning.scan_frequency.frequency") & SettingFlag.ReadOnly) == SettingFlag.ReadOnly ||
                                     (_systemSettings.GetFlags("windows.scheduled_scanning.scan_frequency.weekly_frequency.monday") & SettingFlag.ReadOnly) == SettingFlag.ReadOnly ||
                                     (_systemSettings.GetFlags("windows.scheduled_scanning.scan_frequency.weekly_frequency.tuesday") & SettingFlag.ReadOnly) == SettingFlag.ReadOnly ||
                                     (_systemSettings.GetFlags("windows.scheduled_scanning.scan_frequency.weekly_frequency.wednesday") & SettingFlag.ReadOnly) == SettingFlag.ReadOnly ||
                                     (_systemSettings.GetFlags("windows.scheduled_scanning.scan_frequency.weekly_frequency.thursday") & SettingFlag.ReadOnly) == SettingFlag.ReadOnly ||
                                     (_systemSettings.GetFlags("windows.scheduled_scanning.scan_frequency.weekly_frequency.friday") & SettingFlag.ReadOnly) == SettingFlag.ReadOnly ||
                                     (_systemSettings.GetFlags("windows.scheduled_scanning.scan_frequency.weekly_frequency.saturday") & SettingFlag.ReadOnly) == SettingFlag.ReadOnly ||
                                     (_systemSettings.GetFlags("windows.scheduled_scanning.scan_frequency.weekly_frequency.sunday") & SettingFlag.ReadOnly) == SettingFlag.ReadOnly ||
                                     (_systemSettings.GetFlags("windows.scheduled_scanning.start_scanning.start") & SettingFlag.ReadOnly) == SettingFlag.ReadOnly ||
                                     (_systemSettings.GetFlags("windows.scheduled_scanning.start_scanning.start_time.hours") & SettingFlag.ReadOnly) == SettingFlag.ReadOnly ||
                                     (_systemSettings.GetFlags("windows.scheduled_scanning.start_scanning.start_time.minutes") & SettingFlag.ReadOnly) == SettingFlag.ReadOnly;
                }
                catch (Exception ex)
                {
                    // The exception is swallowed after logging, and the getter returns the false
                    // set above.
                    _logger.Error(ex, "Failed to read settings state.");
                }

                return readonlyStatus;
            }
        }

        /// <summary>
        /// Checks whether the combo box should be disabled or not
        /// </summary>
        public bool IsSelectedDayComboBoxEnabled
        {
            get
            {
                // Defaults to false, so a read-only or hidden frequency key, or a failed lookup,
                // leaves the day selector disabled.
                bool isEnabled = false;

                try
                {
                    // The mode day selection is enabled only when the frequency mode
                    // is wekly or monthly, so we need to check this first
                    var flags = _systemSettings.GetFlags("windows.scheduled_scanning.scan_frequency.frequency");

                    // The settings must not be readonly, must be visible, and
                    // also the frequency needs to be weekly or monthly
                    if ((flags & SettingFlag.ReadOnly) != SettingFlag.ReadOnly &&
                        (flags & SettingFlag.Visible) == SettingFlag.Visible)
                    {
                        // Example: if Visible is set, ReadOnly is clear and the frequency is
                        // weekly, the result is true. A frequency of daily gives false. Any value
                        // other than the exact string daily, including null or a different letter
                        // case, enables the selector.
                        isEnabled = ScheduledScanningSettings.ScanFrequency != "daily";
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Failed to get the settings flag state or value");
                }

                return isEnabled;
            }

            // The setter ignores the assigned value and only raises the change notification, so
            // assigning anything makes bound controls read the getter again.
            set { OnPropertyChanged("IsSelectedDayComboBoxEnabled"); }
        }
    }

    /// <summary>
    /// Exposes the two manual-scan options as bool properties. Each accessor delegates to the
    /// SettingsModel base, passing only the type to read and no key argument.
    /// </summary>
    [SettingName("windows.manual_scanning", Listen = true)]
    public class ManualScanningSettingsModel : SettingsModel
    {
        public ManualScanningSettingsModel(JalviBex.Api.ISettings settings)
            : base(settings)
        {
        }

        [SettingName("scan_inside_archives")]
        public bool ScanInsideArchives
        {
            get { return GetPropertySettingValue<bool>(); }

            set { SetPropertySettingValue(value); }
        }

        [SettingName("scan_only_known_file_types")]
        public bool ScanOnlyKnownFileTypes
        {
            get { return GetPropertySettingValue<bool>(); }

            set { SetPropertySettingValue(value); }
        }
    }

    /// <summary>
    /// Binds the scheduled-scan options. The full keys that ScheduledScanningSettingsReadonly
    /// checks, such as windows.scheduled_scanning.scan_frequency.frequency, are this class-level
    /// name followed by a property's name.
    /// </summary>
    [SettingName("windows.scheduled_scanning", Listen = true)]
    public class ScheduledScanningSettingsModel : SettingsModel
    {
        public ScheduledScanningSettingsModel(JalviBex.Api.ISettings settings)
            : base(settings)
        {
        }

        [SettingName("enabled")]
        public bool Enabled
        {
            get { return GetPropertySettingValue<bool>(); }

            set { SetPropertySettingValue(value); }
        }

        /// <summary>
        /// IsSelectedDayComboBoxEnabled compares this value with the literal daily, so the stored
        /// text decides whether the day selector is enabled.
        /// </summary>
        [SettingName("scan_frequency.frequency")]
        public string ScanFrequency
        {
            get { return GetPropertySettingValue<string>(); }

            set { SetPropertySettingValue(value); }
        }

        /// <summary>
        /// All seven weekday flags are among the keys whose ReadOnly flag locks the whole scheduled
        /// section.
        /// </summary>
        [SettingName("scan_frequency.weekly_frequency.monday")]
        public bool Mondays
        {
            get { return GetPropertySettingValue<bool>(); }

            set { SetPropertySettingValue(value); }
        }

        [SettingName("scan_frequency.weekly_frequency.tuesday")]
        public bool Tuesdays
        {
            get { return GetPropertySettingValue<bool>(); }

            set { SetPropertySettingValue(value); }
        }

        [SettingName("scan_frequency.weekly_frequency.wednesday")]
        public bool Wednesdays
        {
            get { return GetPropertySettingValue<bool>(); }

            set { SetPropertySettingValue(value); }
        }

        [SettingName("scan_frequency.weekly_frequency.thursday")]
        public bool Thursdays
        {
            get { return GetPropertySettingValue<bool>(); }

            set { SetPropertySettingValue(value); }
        }

        [SettingName("scan_frequency.weekly_frequency.friday")]
        public bool Fridays
        {
            get { return GetPropertySettingValue<bool>(); }

            set { SetPropertySettingValue(value); }
        }

        [SettingName("scan_frequency.weekly_frequency.saturday")]
        public bool Saturdays
        {
            get { return GetPropertySettingValue<bool>(); }

            set { SetPropertySettingValue(value); }
        }

        [SettingName("scan_frequency.weekly_frequency.sunday")]
        public bool Sundays
        {
            get { return GetPropertySettingValue<bool>(); }

            set { SetPropertySettingValue(value); }
        }

        /// <summary>
        /// Hours and minutes are stored as long, and both keys are also part of the read-only
        /// check.
        /// </summary>
        [SettingName("start_scanning.start_time.hours")]
        public long StartTimeHours
        {
            get { return GetPropertySettingValue<long>(); }

            set { SetPropertySettingValue(value); }
        }

        [SettingName("start_scanning.start_time.minutes")]
        public long StartTimeMinutes
        {
            get { return GetPropertySettingValue<long>(); }

            set { SetPropertySettingValue(value); }
        }

        [SettingName("run_scanning_with_low_priority")]
        public bool RunScanningWithLowPrio
        {
            get { return GetPropertySettingValue<bool>(); }

            set { SetPropertySettingValue(value); }
        }

        /// <summary>
        /// This key sits under windows.scheduled_scanning, so it differs from the manual model's
        /// key with the same last segment.
        /// </summary>
        [SettingName("scan_only_known_file_types")]
        public bool ScanOnlyKnownFileTypes
        {
            get { return GetPropertySettingValue<bool>(); }

            set { SetPropertySettingValue(value); }
        }

        [SettingName("scan_inside_compressed_files")]
        public bool ScanInsideCompressedFiles
        {
            get { return GetPropertySettingValue<bool>(); }

            set { SetPropertySettingValue(value); }
        }
    }
}
