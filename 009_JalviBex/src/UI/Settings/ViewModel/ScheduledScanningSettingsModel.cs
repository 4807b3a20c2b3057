/*
 * Binds the scheduled-scan page to settings: each property reads or writes one setting through the
 * base SettingsModel helpers, and the schedule properties also clear a next-scan timestamp held
 * locally. That timestamp is loaded from a status setting in the constructor. It is reloaded when
 * that setting changes, because the constructor subscribes to it and to the weekly-frequency
 * setting by full name. NextScheduledScanTime packs the timestamp with the start mode and idle
 * minutes for display, and it is re-raised whenever the timestamp moves. The seven day flags are
 * also offered as one weekday index for a single-choice control.
 */
using JalviBex.Api;
using System;
using JalviBex.Settings.Model;

namespace JalviBex.UI.Settings.ViewModel
{
    [SettingName("windows.scheduled_scanning", Listen = true)]
    public class ScheduledScanningSettingsModel : SettingsModel
    {
        /// <summary>
        /// Compared verbatim with the names OnSettingChanged receives, so they must match the
        /// subscribed names exactly.
        /// </summary>
        private const string NextScheduledScanSettingName = "status.windows.scheduled_scanning.next_scan.timestamp";
        private const string NextWeeklyScanSettingName = "windows.scheduled_scanning.scan_frequency.weekly_frequency";

        public ScheduledScanningSettingsModel(ISettings settings)
            : base(settings)
        {
            // Rejects null before Settings.GetValue below reads from it.
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            // The timestamp is read as a long (Int64, like every other timestamp) with default 0. 0
            // is also the value every schedule setter writes to reset it.
            NextScanTimestamp = Settings.GetValue<long>(NextScheduledScanSettingName, 0L);
            // Both subscriptions route changes of these exact names into OnSettingChanged below.
            SubscribeForChanges(NextScheduledScanSettingName);
            SubscribeForChanges(NextWeeklyScanSettingName);
        }

        /// <summary>
        /// A weekly-frequency change only re-raises SelectedWeekdayIndex, whose getter recomputes
        /// from the day flags. A timestamp change reloads the field, which already raises
        /// NextScheduledScanTime, and then raises it once more. Every other name goes to the base
        /// handler.
        /// </summary>
        protected override void OnSettingChanged(string settingName)
        {
            if (settingName == NextWeeklyScanSettingName)
            {
                RaisePropertyChanged("SelectedWeekdayIndex");
            }
            else if (settingName == NextScheduledScanSettingName)
            {
                NextScanTimestamp = Settings.GetValue<long>(NextScheduledScanSettingName, 0L);
                RaisePropertyChanged("NextScheduledScanTime");
            }
            else
            {
                base.OnSettingChanged(settingName);
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        [SettingName("enabled")]
        public bool Enabled
        {
            get { return GetPropertySettingValue<bool>(); }
            // Clearing first means NextScheduledScanTime is raised with Time 0 before the setting
            // itself changes.
            set
            {
                // Reset time to scan, update actual setting
                NextScanTimestamp = 0;
                SetPropertySettingValue(value);
            }
        }

        /// <summary>
        /// Maps the seven day flags to 0 (Monday) through 6 (Sunday), and the first true flag in
        /// that order wins. With Tuesday and Friday both set the getter returns 1, and with none
        /// set it returns -1.
        /// </summary>
        public int SelectedWeekdayIndex
        {
            get
            {
                if (Mondays)
                {
                    return 0;
                }
                if (Tuesdays)
                {
                    return 1;
                }
                if (Wednesdays)
                {
                    return 2;
                }
                if (Thursdays)
                {
                    return 3;
                }
                if (Fridays)
                {
                    return 4;
                }
                if (Saturdays)
                {
                    return 5;
                }
                if (Sundays)
                {
                    return 6;
                }

                return -1;
            }
            // Writes all seven flags, so for 0..6 exactly one day ends up true; for value 3 only
            // Thursdays becomes true. Any other value, such as -1, clears every day and the getter
            // then returns -1. Each flag write resets the timestamp and raises its own change, so
            // one assignment produces seven setting writes.
            set
            {
                Mondays = (value == 0);
                Tuesdays = (value == 1);
                Wednesdays = (value == 2);
                Thursdays = (value == 3);
                Fridays = (value == 4);
                Saturdays = (value == 5);
                Sundays = (value == 6);

                // Reset time to scan
                NextScanTimestamp = 0;
                RaisePropertyChanged("SelectedWeekdayIndex");
            }
        }

        /// <summary>
        /// Unlike StartMode and the start-time properties, this setter and the day and idle setters
        /// have no equality check, so assigning the current value still clears the timestamp.
        /// </summary>
        [SettingName("scan_frequency.frequency")]
        public string ScanFrequency
        {
            get { return GetPropertySettingValue<string>(); }
            set
            {
                // Reset time to scan
                NextScanTimestamp = 0;
                SetPropertySettingValue(value);
                RaisePropertyChanged("ScanFrequency");
            }
        }

        [SettingName("scan_frequency.weekly_frequency.monday")]
        public bool Mondays
        {
            get { return GetPropertySettingValue<bool>(); }
            set
            {
                // Reset time to scan
                NextScanTimestamp = 0;
                SetPropertySettingValue(value);
                RaisePropertyChanged("Mondays");
            }
        }

        [SettingName("scan_frequency.weekly_frequency.tuesday")]
        public bool Tuesdays
        {
            get { return GetPropertySettingValue<bool>(); }
            set
            {
                // Reset time to scan
                NextScanTimestamp = 0;
                SetPropertySettingValue(value);
                RaisePropertyChanged("Tuesdays");
            }
        }

        [SettingName("scan_frequency.weekly_frequency.wednesday")]
        public bool Wednesdays
        {
            get { return GetPropertySettingValue<bool>(); }
            set
            {
                // Reset time to scan
                NextScanTimestamp = 0;
                SetPropertySettingValue(value);
                RaisePropertyChanged("Wednesdays");
            }
        }

        [SettingName("scan_frequency.weekly_frequency.thursday")]
        public bool Thursdays
        {
            get { return GetPropertySettingValue<bool>(); }
            set
            {
                // Reset time to scan
                NextScanTimestamp = 0;
                SetPropertySettingValue(value);
                RaisePropertyChanged("Thursdays");
            }
        }

        [SettingName("scan_frequency.weekly_frequency.friday")]
        public bool Fridays
        {
            get { return GetPropertySettingValue<bool>(); }
            set
            {
                // Reset time to scan
                NextScanTimestamp = 0;
                SetPropertySettingValue(value);
                RaisePropertyChanged("Fridays");
            }
        }

        [SettingName("scan_frequency.weekly_frequency.saturday")]
        public bool Saturdays
        {
            get { return GetPropertySettingValue<bool>(); }
            set
            {
                // Reset time to scan
                NextScanTimestamp = 0;
                SetPropertySettingValue(value);
                RaisePropertyChanged("Saturdays");
            }
        }

        [SettingName("scan_frequency.weekly_frequency.sunday")]
        public bool Sundays
        {
            get { return GetPropertySettingValue<bool>(); }
            set
            {
                // Reset time to scan
                NextScanTimestamp = 0;
                SetPropertySettingValue(value);
                RaisePropertyChanged("Sundays");
            }
        }

        [SettingName("start_scanning.start")]
        public string StartMode
        {
            get { return GetPropertySettingValue<string>(); }
            set
            {
                // Returning on an unchanged value keeps a rebinding of the same mode from clearing
                // the timestamp.
                if (StartMode == value)
                {
                    return;
                }

                // Reset time to scan
                NextScanTimestamp = 0;
                SetPropertySettingValue(value);
                RaisePropertyChanged("StartMode");
            }
        }

        /// <summary>
        /// Neither StartTimeHours nor StartTimeMinutes limits its range here; any int is written as
        /// given.
        /// </summary>
        [SettingName("start_scanning.start_time.hours")]
        public int StartTimeHours
        {
            get { return GetPropertySettingValue<int>(); }
            set
            {
                if (StartTimeHours == value)
                {
                    return;
                }

                // Reset time to scan
                NextScanTimestamp = 0;
                SetPropertySettingValue(value);
                RaisePropertyChanged("StartTimeHours");
            }
        }

        [SettingName("start_scanning.start_time.minutes")]
        public int StartTimeMinutes
        {
            get { return GetPropertySettingValue<int>(); }
            set
            {
                if (StartTimeMinutes == value)
                {
                    return;
                }

                // Reset time to scan
                NextScanTimestamp = 0;
                SetPropertySettingValue(value);
                RaisePropertyChanged("StartTimeMinutes");
            }
        }

        /// <summary>
        /// Held as a string despite the name, and passed through unchanged as
        /// MinutesToWaitAfterIdle.
        /// </summary>
        [SettingName("start_scanning.start_after_idle")]
        public string StartAfterIdleMinutes
        {
            get { return GetPropertySettingValue<string>(); }
            set
            {
                // Reset time to scan
                NextScanTimestamp = 0;
                SetPropertySettingValue(value);
                RaisePropertyChanged("StartAfterIdleMinutes");
            }
        }

        /// <summary>
        /// These three options do not affect when a scan runs, so they leave the timestamp alone.
        /// </summary>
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

        /// <summary>
        /// Only an in-memory copy: the setter changes the field and raises NextScheduledScanTime
        /// but never writes the status setting. A reset to 0 therefore lasts until that setting
        /// next changes and OnSettingChanged reloads it.
        /// </summary>
        private long _nextScanTimestamp;
        protected long NextScanTimestamp
        {
            get { return _nextScanTimestamp; }
            set
            {
                _nextScanTimestamp = value;
                RaisePropertyChanged("NextScheduledScanTime");
            }
        }

        /// <summary>
        /// A new object is built on each read, so bindings see the current timestamp and StartMode;
        /// StartAfterIdle is true only for the exact string after_idle.
        /// </summary>
        public ScanDateTimeParams NextScheduledScanTime => new ScanDateTimeParams()
        {
            Time = NextScanTimestamp,
            StartAfterIdle = (StartMode == "after_idle"),
            MinutesToWaitAfterIdle = StartAfterIdleMinutes
        };
    }
}
