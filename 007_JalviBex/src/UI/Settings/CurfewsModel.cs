/*
 * Holds the curfew for all seven weekdays: one CurfewList per day, loaded from a per-day setting,
 * plus 24 one-hour CurfewRows. The rows' day checkboxes read and write those lists through
 * GetRange and SetRange. Each edit updates the in-memory list and writes the whole list back to
 * its setting. A change to a day's setting reloads that list and refreshes that day on every row.
 * Flags merges the seven days' profile flags by the same rules the content categories use.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using JalviBex.Api;
using JalviBex.Settings.Model;
using NLog;

namespace JalviBex.UI.Settings
{
    [SettingName("common.time.curfew")]
    public class CurfewsModel : SettingsModel
    {
        public SettingFlag Flags
        {
            get
            {
                // Entry order does not matter, since only Any and All are applied below.
                var flags = new[] {
                    Settings.GetFlags(DayOfWeekToSettingPath(DayOfWeek.Monday)),
                    Settings.GetFlags(DayOfWeekToSettingPath(DayOfWeek.Tuesday)),
                    Settings.GetFlags(DayOfWeekToSettingPath(DayOfWeek.Wednesday)),
                    Settings.GetFlags(DayOfWeekToSettingPath(DayOfWeek.Thursday)),
                    Settings.GetFlags(DayOfWeekToSettingPath(DayOfWeek.Friday)),
                    Settings.GetFlags(DayOfWeekToSettingPath(DayOfWeek.Saturday)),
                    Settings.GetFlags(DayOfWeekToSettingPath(DayOfWeek.Sunday))
                };

                if (flags.Any(flag => flag.HasFlag(SettingFlag.SettingAppliesToAllProfiles)))
                {
                    // All profiles flag is set if any profile has it set
                    return SettingFlag.SettingAppliesToAllProfiles;
                }
                if (flags.All(flag => flag.HasFlag(SettingFlag.SettingValueIsSharedBetweenProfiles)))
                {
                    // If all profiles has flag set, shared between profiles flag is set
                    return SettingFlag.SettingValueIsSharedBetweenProfiles;
                }

                return 0;
            }
        }

        /// <summary>
        /// Indexed by (int)DayOfWeek, so Sunday is 0 and Saturday is 6. Init fills all seven slots
        /// before any row is created.
        /// </summary>
        private readonly CurfewList[] _ranges = new CurfewList[7];

        public ObservableCollection<CurfewRow> Rows { get; } = new ObservableCollection<CurfewRow>();

        public CurfewsModel(ISettings settings) : base(settings)
        {
            Init();
        }

        void ReloadRange(string settingName, DayOfWeek weekday)
        {
            // The list is replaced, not merged, and every row is told so that the day column shows
            // the new state.
            _ranges[(int)weekday] = Settings.GetValue<CurfewList>(settingName);
            foreach (var row in Rows)
            {
                row.Update(weekday);
            }
            _logger.Debug($"{settingName} changed");
        }

        private static string DayOfWeekToSettingPath(DayOfWeek weekday)
        {
            switch (weekday)
            {
                case DayOfWeek.Sunday:
                    return "common.time.curfew.sunday.ranges";
                case DayOfWeek.Monday:
                    return "common.time.curfew.monday.ranges";
                case DayOfWeek.Tuesday:
                    return "common.time.curfew.tuesday.ranges";
                case DayOfWeek.Wednesday:
                    return "common.time.curfew.wednesday.ranges";
                case DayOfWeek.Thursday:
                    return "common.time.curfew.thursday.ranges";
                case DayOfWeek.Friday:
                    return "common.time.curfew.friday.ranges";
                case DayOfWeek.Saturday:
                    return "common.time.curfew.saturday.ranges";
                default:
                    throw new ArgumentException("Unknown System.DayOfWeek");
            }
        }

        private bool GetRange(DayOfWeek weekday, CurfewRange range)
        {
            // Returns IsAllowed, so a row checkbox is true when that hour is not curfewed on that
            // day.
            return _ranges[(int)weekday].IsAllowed(range);
        }

        private void SetRange(DayOfWeek weekday, CurfewRange range, bool allowed)
        {
            _ranges[(int)weekday].Update(range, allowed);
            // The whole day list is written back, not just the changed hour, so the setting
            // receives the merged ranges.
            Settings.SetValue(DayOfWeekToSettingPath(weekday), _ranges[(int)weekday]);
        }

        private void Init()
        {
            foreach (DayOfWeek weekday in Enum.GetValues(typeof(DayOfWeek)))
            {
                var path = DayOfWeekToSettingPath(weekday);
                _ranges[(int)weekday] = Settings.GetValue<CurfewList>(path);
                // The foreach variable is a fresh copy on each iteration, so each callback reloads
                // its own day.
                Settings.Subscribe(path, changedSettingPath => ReloadRange(changedSettingPath, weekday));
            }

            // 24 steps of 3600 seconds, giving rows from 0–3600 to 82800–86400.
            for (int i = 0; i < 24 * 3600; i += 3600)
            {
                var range = new CurfewRange(i, i + 3600);
                Rows.Add(new CurfewRow(range, GetRange, SetRange));
            }
        }

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    }
}
