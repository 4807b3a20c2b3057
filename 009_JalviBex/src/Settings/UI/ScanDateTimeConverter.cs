/*
 * Formats the next scheduled scan as text for a six-value multi-binding: frequency, weekday index,
 * start hour, start minute, idle minutes as a string, and start mode. Convert validates these
 * values and stores them in _schedule, which the private helpers then read. The start time today
 * is kept if the scan still runs today. Otherwise it moves to tomorrow, to the next chosen
 * weekday, or to the chosen weekday about four weeks on. Any invalid input yields
 * DependencyProperty.UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace JalviBex.Settings.UI
{
    [ValueConversion(typeof(String), typeof(String))]
    public class ScanDateTimeConverter : IMultiValueConverter
    {
        /// <summary>
        /// An immutable snapshot of the bound schedule; construction rejects any frequency other
        /// than daily, weekly or four_weekly and any start mode other than time or after_idle.
        /// </summary>
        private struct ScanScheduleData
        {
            public readonly String scanFrequency;
            public readonly String scanStartMode;
            public readonly int scanWeekday;
            public readonly int scanStartTimeHours;
            public readonly int scanStartTimeMinutes;
            public readonly int scanIdleTimeMinutes;

            public ScanScheduleData(String frequency, int weekday, int hours, int minutes, int idleMinutes, String startMode)
            {
                if (!Array.Exists(new String[] { "daily", "weekly", "four_weekly" }, v => v == frequency)
                    || !Array.Exists(new String[] { "time", "after_idle" }, v => v == startMode))
                {
                    throw new ArgumentException();
                }
                this.scanFrequency = frequency;
                this.scanWeekday = weekday;
                this.scanStartTimeHours = hours;
                this.scanStartTimeMinutes = minutes;
                this.scanIdleTimeMinutes = idleMinutes;
                this.scanStartMode = startMode;
            }
        }

        /// <summary>
        /// Replaced on every Convert call and read by all the helpers below, so they give
        /// meaningful results only after ParseInputArguments has set it.
        /// </summary>
        private ScanScheduleData _schedule;

        private DateTime StartTimeToDateTime()
        {
            TimeSpan time = new TimeSpan(_schedule.scanStartTimeHours, _schedule.scanStartTimeMinutes, 0);
            // Combines today's date with the start time; that time may already have passed, which
            // IsNextScanTimeToday decides.
            return DateTime.Today + time;
        }

        /*
         * Determines the DateTime of the N:th given weekday after a given DateTime
         * 
         * i.e. Next Monday:
         *      GetNthWeekday(DateTime.Now, 1, DayOfWeek.Monday)
         */
        private DateTime GetNthWeekday(DateTime nextRun, int nWeeks, DayOfWeek day)
        {
            // daySpan lies between -6 and 6. From Wednesday (3) to Monday (1) it is -2 and
            // daysAdded is 5. With nWeeks 1 the adjustment cancels the extra week, giving the
            // Monday 5 days later.
            int daySpan = (int)day - (int)nextRun.DayOfWeek;
            int daysAdded = (daySpan + 7) % 7;
            DateTime dateAddedTimestamp = nextRun.AddDays(daysAdded);

            // On the same weekday nothing is added first, so the full nWeeks weeks are added: 7
            // days for weekly and 28 for four_weekly. On another weekday, four_weekly gives
            // daysAdded plus 21 days.
            int weekAdjustment = (daySpan == 0 ? 0 : 1);
            return dateAddedTimestamp.AddDays((nWeeks - weekAdjustment) * 7);
        }

        private DayOfWeek SelectedWeekDayIndexToDayOfWeek()
        {
            // The bound index counts from Monday: 0 becomes Monday (1), and 6 wraps to Sunday (0).
            int sundayBasedIndex = (_schedule.scanWeekday + 1) % 7;
            return (DayOfWeek)DayOfWeek.Sunday + sundayBasedIndex;
        }

        private bool IsNextScanTimeToday(DateTime nextScanTime)
        {
            switch(_schedule.scanFrequency)
            {
                case "daily":
                {
                    return DateTime.Now < nextScanTime;
                }
                case "weekly":
                case "four_weekly":
                {
                    // A weekly or four-weekly scan runs today only when today is the chosen
                    // weekday and the start time has not yet passed.
                    if (SelectedWeekDayIndexToDayOfWeek() == DateTime.Today.DayOfWeek)
                    {
                        return DateTime.Now < nextScanTime;
                    }
                    break;
                }
                default:
                {
                    // Not supported
                    return false;
                }
            }
            return false;
        }

        private String NextScanDateTime()
        {
            DateTime nextRun = StartTimeToDateTime();

            // AddDays keeps the time of day, so only the date changes when the run is moved.
            if (!IsNextScanTimeToday(nextRun))
            {
                switch(_schedule.scanFrequency)
                {
                    case "daily":
                    {
                        nextRun = nextRun.AddDays(1);
                        break;
                    }
                    case "weekly":
                    {
                        nextRun = GetNthWeekday(nextRun, 1, SelectedWeekDayIndexToDayOfWeek());
                        break;
                    }
                    case "four_weekly":
                    {
                        nextRun = GetNthWeekday(nextRun, 4, SelectedWeekDayIndexToDayOfWeek());
                        break;
                    }
                    default:
                    {
                        break;
                    }
                }
            }

            if (_schedule.scanStartMode == "after_idle")
            {
                // The "d" and "t" formats use the current culture's short date and short time; a
                // missing resource falls back to the built-in text with a leading "►".
                String nextScanIdleTimeText = (System.Windows.Application.Current.TryFindResource("Settings.ScheduledScanning.NextRunIdle") as String) ?? "►Next scan: {0} at {1} and computer has been idle for {2} minutes";
                return String.Format(nextScanIdleTimeText, nextRun.ToString("d"), nextRun.ToString("t"), _schedule.scanIdleTimeMinutes);
            }
            else
            {
                String nextScanTimeText = (System.Windows.Application.Current.TryFindResource("Settings.ScheduledScanning.NextRun") as String) ?? "►Next scan: {0} at {1}";
                return String.Format(nextScanTimeText, nextRun.ToString("d"), nextRun.ToString("t"));
            }
        }

        private ScanScheduleData ParseInputArguments(Object[] values, Type targetType)
        {
            if (targetType != typeof(String) || values.Length != 6
                || !(values[0] is String)
                || !(values[1] is int)
                || !(values[2] is int)
                || !(values[3] is int)
                || !(values[4] is String)
                || !(values[5] is String))
            {
                throw new ArgumentException();
            }
            String startMode = (values[5] as String);
            String scanFrequency = (values[0] as String);
            int weekday = (int)values[1];
            int hours = (int)values[2];
            int minutes = (int)values[3];
            // Idle minutes arrive as a string and are parsed even in time mode, so a non-numeric
            // value makes the whole conversion return UnsetValue.
            int idleMinutes = int.Parse(values[4] as String);

            var parsed = new ScanScheduleData(scanFrequency, weekday, hours, minutes, idleMinutes, startMode);
            return parsed;
        }

        public Object Convert(Object[] values, Type targetType, Object parameter, CultureInfo culture)
        {
            try
            {
                // Both the ArgumentException from validation and parse errors land in the catch
                // below.
                _schedule = ParseInputArguments(values, targetType);
                return NextScanDateTime();
            }
            catch (Exception)
            {
                return DependencyProperty.UnsetValue;
            }
        }

        public Object[] ConvertBack(Object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("ScanDateTimeConverter can only be used for one way conversion.");
        }
    }
}
