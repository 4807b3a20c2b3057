/*
 * Backs the scanning settings page. The view model builds four settings models: three over the
 * system settings store, and the removable-drive one over the user store. It exposes these models
 * alongside derived flags that decide whether the scheduled-scan controls are shown, enabled or
 * read-only. Those derived getters query setting flags on the stored system settings each time
 * they are read; they catch and log any exception and fall back to false. The models map each
 * property to a setting key through SettingName attributes and route reads and writes through the
 * SettingsModel base. The weekly schedule is stored as seven day flags, which
 * ScheduledScanningSettingsModel folds into one weekday index for a single-choice picker.
 */
using System;
using JalviBex.Api;
using JalviBex.Settings.Model;
using JalviBex.Tools;
using JalviBex.Wpf.Commands;
using NLog;

namespace JalviBex.Settings.UI.ViewModel
{
    internal class ScanningSettingsViewModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Only the system store is kept, because every flag query in this class reads system
        /// settings; the user store goes solely to RemovableDrivesSettingsModel and is not held
        /// afterwards.
        /// </summary>
        private ISettings _systemSettings;

        public ScanningSettingsViewModel(ISettings systemSettings, ISettings userSettings)
        {
            ManualScanningSettings = new ManualScanningSettingsModel(systemSettings);
            ScheduledScanningSettings = new ScheduledScanningSettingsModel(systemSettings);
            RemovableDrivesSettings = new RemovableDrivesSettingsModel(userSettings);
            StatusSettings = new StatusSettingsModel(systemSettings);

            _systemSettings = systemSettings;

            // The command ignores its parameter and only asks another UI component to open on its
            // quarantine tab; no setting is changed by this view model.
            OpenQuarantineUiCommand = new RelayCommand(_ =>
            {
                OpenUICommand.OpenUI("AppFileControl", "/SelectedTab=Quarantine");
            });
        }

        /// <summary>
        /// The four models are created once in the constructor and the private setters are not
        /// called anywhere else in this class, so bindings see the same instances for the view
        /// model's lifetime.
        /// </summary>
        public ManualScanningSettingsModel ManualScanningSettings { get; private set; }
        public ScheduledScanningSettingsModel ScheduledScanningSettings { get; private set; }
        public RemovableDrivesSettingsModel RemovableDrivesSettings { get; private set; }
        public StatusSettingsModel StatusSettings { get; private set; }

        /// <summary>
        /// True as soon as any one scheduled-scan setting carries the IsDisabled flag, so
        /// the whole schedule block is shown read-only even when only one field is locked.
        /// </summary>
        public bool ScheduledScanningSettingsReadonly
        {
            get
            {
                try
                {
                    // The key list is rebuilt on every read and covers frequency, the seven
                    // weekdays, start mode and start time; enabled, start_after_idle and the other
                    // scheduled options are not in it, so a lock on those alone leaves this false.
                    string[] settings = new string[]
                    {
                        "windows.scheduled_scanning.scan_frequency.frequency",
                        "windows.scheduled_scanning.scan_frequency.weekly_frequency.monday",
                        "windows.scheduled_scanning.scan_frequency.weekly_frequency.tuesday",
                        "windows.scheduled_scanning.scan_frequency.weekly_frequency.wednesday",
                        "windows.scheduled_scanning.scan_frequency.weekly_frequency.thursday",
                        "windows.scheduled_scanning.scan_frequency.weekly_frequency.friday",
                        "windows.scheduled_scanning.scan_frequency.weekly_frequency.saturday",
                        "windows.scheduled_scanning.scan_frequency.weekly_frequency.sunday",
                        "windows.scheduled_scanning.start_scanning.start",
                        "windows.scheduled_scanning.start_scanning.start_time.hours",
                        "windows.scheduled_scanning.start_scanning.start_time.minutes"
                    };

                    foreach (var setting in settings)
                    {
                        // This masks the IsDisabled bit, so a setting flagged IsDisabled together
                        // with another flag also counts here.
                        if ((_systemSettings.GetFlags(setting) & SettingFlag.IsDisabled) == SettingFlag.IsDisabled)
                            return true;
                    }
                }
                catch (Exception ex)
                {
                    // A throw from GetFlags on one key ends the loop, so keys after it are not
                    // checked and the result is false; any earlier key that was disabled would
                    // already have returned true.
                    _logger.Error(ex, "Failed to read settings state.");
                }

                return false;
            }
        }

        /// <summary>
        /// Visible for every frequency except the exact string "daily", including null or an
        /// unknown value, so the day picker shows whenever the schedule is not daily.
        /// </summary>
        public bool IsSelectedDayComboBoxVisible
        {
            get => ScheduledScanningSettings.ScanFrequency != "daily";

            // The assigned value is discarded; setting this only raises a change notification so
            // bindings read the getter again.
            set
            {
                RaisePropertyChanged("IsSelectedDayComboBoxVisible");
            }
        }

        public bool IsSelectedDayComboBoxEnabled
        {
            get
            {
                // Starts false so an exception, a disabled frequency setting, or a frequency
                // setting without IsInherited all leave the picker disabled.
                var isEnabled = false;
                try
                {
                    var flags = _systemSettings.GetFlags("windows.scheduled_scanning.scan_frequency.frequency");
                    // Both tests mask single bits: the frequency key must lack IsDisabled and
                    // carry IsInherited. Example: flags IsInherited with frequency "weekly" give
                    // true; flags IsInherited|IsDisabled give false whatever the frequency.
                    if ((flags & SettingFlag.IsDisabled) != SettingFlag.IsDisabled && (flags & SettingFlag.IsInherited) == SettingFlag.IsInherited)
                    {
                        isEnabled = ScheduledScanningSettings.ScanFrequency != "daily";
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Failed to get the settings flag state or value");
                }
                return isEnabled;
            }

            // The value is ignored here too; both names are raised so the picker's enabled state
            // and its visibility are re-evaluated together.
            set
            {
                RaisePropertyChanged("IsSelectedDayComboBoxEnabled");
                RaisePropertyChanged("IsSelectedDayComboBoxVisible");
            }
        }

        /// <summary>
        /// Each of these three looks up an application resource on every access; the result is null
        /// when the resource is missing or is not a bool, so bindings must handle null apart from
        /// false.
        /// </summary>
        public bool? IsMultipleWeekdaysActivated
        {
            get { return System.Windows.Application.Current.TryFindResource("Settings.ScanningFrequency.MultipleWeekdays.Activated") as bool?; }
        }

        public bool? StartAfterIdleOptionActivated
        {
            get { return System.Windows.Application.Current.TryFindResource("Settings.ScanningFrequency.StartAfterIdle.Activated") as bool?; }
        }

        public bool? UsbDriveScanActivated
        {
            get { return System.Windows.Application.Current.TryFindResource("Av.UsbDriveScan.Activated") as bool?; }
        }

        public System.Windows.Input.ICommand OpenQuarantineUiCommand { get; }

        private static Logger _logger = LogManager.GetCurrentClassLogger();
    }

    [SettingName("windows.manual_scanning", Listen = true)]
    public class ManualScanningSettingsModel : SettingsModel
    {
        public ManualScanningSettingsModel(ISettings settings) : base(settings)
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

    [SettingName("windows.scheduled_scanning", Listen = true)]
    public class ScheduledScanningSettingsModel : SettingsModel
    {
        public ScheduledScanningSettingsModel(ISettings settings) : base(settings)
        {
            // Subscribes under the weekly_frequency key so a day flag changed in the store
            // re-raises SelectedWeekdayIndex; the callback ignores which setting name it receives.
            settings.Subscribe("windows.scheduled_scanning.scan_frequency.weekly_frequency",
                settingName => RaisePropertyChanged("SelectedWeekdayIndex"));

        }

        [SettingName("enabled")]
        public bool Enabled
        {
            get { return GetPropertySettingValue<bool>(); }
            set { SetPropertySettingValue(value); }
        }

        /// <summary>
        /// Folds seven independent day flags into one index, Monday 0 through Sunday 6.
        /// </summary>
        public int SelectedWeekdayIndex
        {
            get
            {
                // The first set day in Monday-to-Sunday order wins: with Monday and Wednesday both
                // set the result is 0, and with none set it is -1, which leaves a combo box with
                // no selection.
                if (Mondays)
                    return 0;
                if (Tuesdays)
                    return 1;
                if (Wednesdays)
                    return 2;
                if (Thursdays)
                    return 3;
                if (Fridays)
                    return 4;
                if (Saturdays)
                    return 5;
                if (Sundays)
                    return 6;
                return -1;
            }
            set
            {
                // Writes all seven flags, so an index from 0 to 6 leaves exactly one day set,
                // while -1 or any value above 6 clears every day. Example: value 2 stores false,
                // false, true, false, false, false, false.
                Mondays = value == 0;
                Tuesdays = value == 1;
                Wednesdays = value == 2;
                Thursdays = value == 3;
                Fridays = value == 4;
                Saturdays = value == 5;
                Sundays = value == 6;

                // Raised once after all seven writes, so the getter is re-read when the flags
                // agree with the new index.
                RaisePropertyChanged("SelectedWeekdayIndex");
            }
        }

        [SettingName("scan_frequency.frequency")]
        public string ScanFrequency
        {
            get { return GetPropertySettingValue<string>(); }
            set
            {
                // ScanFrequency and the start properties raise their own name after writing; the
                // bool properties in this model only call SetPropertySettingValue.
                SetPropertySettingValue(value);
                RaisePropertyChanged();
            }
        }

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

        [SettingName("start_scanning.start")]
        public string StartMode
        {
            get { return GetPropertySettingValue<string>(); }
            set
            {
                SetPropertySettingValue(value);
                RaisePropertyChanged();
            }
        }

        [SettingName("start_scanning.start_time.hours")]
        public int StartTimeHours
        {
            get { return GetPropertySettingValue<int>(); }
            set
            {
                SetPropertySettingValue(value);
                RaisePropertyChanged();
            }
        }

        [SettingName("start_scanning.start_time.minutes")]
        public int StartTimeMinutes
        {
            get { return GetPropertySettingValue<int>(); }
            set
            {
                SetPropertySettingValue(value);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Kept as a string, unlike the int start-time fields.
        /// </summary>
        [SettingName("start_scanning.start_after_idle")]
        public string StartAfterIdleMinutes
        {
            get { return GetPropertySettingValue<string>(); }
            set
            {
                SetPropertySettingValue(value);
                RaisePropertyChanged();
            }
        }

        [SettingName("run_scanning_with_low_priority")]
        public bool RunScanningWithLowPriority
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

        [SettingName("scan_inside_compressed_files")]
        public bool ScanInsideCompressedFiles
        {
            get { return GetPropertySettingValue<bool>(); }
            set { SetPropertySettingValue(value); }
        }

    }

    [SettingName("windows.antivirus.removable_drives", Listen = true)]
    public class RemovableDrivesSettingsModel : SettingsModel
    {
        public RemovableDrivesSettingsModel(ISettings settings) : base(settings)
        {
        }

        [SettingName("notify_mount")]
        public bool NotifyMount
        {
            get { return GetPropertySettingValue<bool>(); }
            set { SetPropertySettingValue(value); }
        }

    }

    /// <summary>
    /// Has no class-level SettingName, and the key on its property is written out in full.
    /// </summary>
    public class StatusSettingsModel : SettingsModel
    {
        public StatusSettingsModel(ISettings settings) : base(settings)
        {
        }

        /// <summary>
        /// There is no setter, so the page can show the protection status but not write it.
        /// </summary>
        [SettingName("status.windows.av.computer_security_protection_status", Listen = true)]
        public string ProtectionState
        {
            get { return GetPropertySettingValue<string>(); }
        }
    }
}
