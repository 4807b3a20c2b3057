/*
 * One row of the weekly curfew grid. It holds a fixed range and exposes one boolean per weekday,
 * reading and writing each through getter and setter delegates supplied by its owner, so the row
 * keeps no per-day state. Each day setter is followed by a change notification for that day, and
 * Update lets the owner raise the same notification when a day's data changes elsewhere.
 */
using JalviBex.Tools;
using System;

namespace JalviBex.UI.Settings
{
    public class CurfewRow : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Fixed at construction; every day property passes it to the delegates.
        /// </summary>
        private CurfewRange _range;
        /// <summary>
        /// Called with the weekday and the range. Its result is what each day property returns, so
        /// its meaning comes from the owner; for CurfewsModel it is true when the hour is allowed.
        /// </summary>
        private Func<DayOfWeek, CurfewRange, bool> _getter;
        /// <summary>
        /// Receives the weekday, the range and the new value. The row relies on the notification
        /// after the call for the view to run the getter again.
        /// </summary>
        private Action<DayOfWeek, CurfewRange, bool> _setter;

        public CurfewRow(CurfewRange range, Func<DayOfWeek, CurfewRange, bool> getter, Action<DayOfWeek, CurfewRange, bool> setter)
        {
            _range = range;
            _getter = getter;
            _setter = setter;
        }

        public void Update(DayOfWeek weekday)
        {
            // Only the named day's property is announced; a value outside Sunday to Saturday
            // matches no case and raises nothing.
            switch (weekday)
            {
                case DayOfWeek.Sunday:
                    RaisePropertyChanged(nameof(Sunday));
                    break;
                case DayOfWeek.Monday:
                    RaisePropertyChanged(nameof(Monday));
                    break;
                case DayOfWeek.Tuesday:
                    RaisePropertyChanged(nameof(Tuesday));
                    break;
                case DayOfWeek.Wednesday:
                    RaisePropertyChanged(nameof(Wednesday));
                    break;
                case DayOfWeek.Thursday:
                    RaisePropertyChanged(nameof(Thursday));
                    break;
                case DayOfWeek.Friday:
                    RaisePropertyChanged(nameof(Friday));
                    break;
                case DayOfWeek.Saturday:
                    RaisePropertyChanged(nameof(Saturday));
                    break;
            }
        }

        public CurfewRange Range => _range;

        public bool Sunday
        {
            get { return _getter(DayOfWeek.Sunday, _range); }
            set
            {
                // The delegate runs before the notification, so a view that re-reads Sunday sees
                // the updated value; the other six days follow the same order.
                _setter(DayOfWeek.Sunday, _range, value);
                RaisePropertyChanged(nameof(Sunday));
            }
        }

        public bool Monday
        {
            get { return _getter(DayOfWeek.Monday, _range); }
            set
            {
                _setter(DayOfWeek.Monday, _range, value);
                RaisePropertyChanged(nameof(Monday));
            }
        }

        public bool Tuesday
        {
            get { return _getter(DayOfWeek.Tuesday, _range); }
            set
            {
                _setter(DayOfWeek.Tuesday, _range, value);
                RaisePropertyChanged(nameof(Tuesday));
            }
        }

        public bool Wednesday
        {
            get { return _getter(DayOfWeek.Wednesday, _range); }
            set
            {
                _setter(DayOfWeek.Wednesday, _range, value);
                RaisePropertyChanged(nameof(Wednesday));
            }
        }

        public bool Thursday
        {
            get { return _getter(DayOfWeek.Thursday, _range); }
            set
            {
                _setter(DayOfWeek.Thursday, _range, value);
                RaisePropertyChanged(nameof(Thursday));
            }
        }

        public bool Friday
        {
            get { return _getter(DayOfWeek.Friday, _range); }
            set
            {
                _setter(DayOfWeek.Friday, _range, value);
                RaisePropertyChanged(nameof(Friday));
            }
        }

        public bool Saturday
        {
            get { return _getter(DayOfWeek.Saturday, _range); }
            set
            {
                _setter(DayOfWeek.Saturday, _range, value);
                RaisePropertyChanged(nameof(Saturday));
            }
        }
    }
}
