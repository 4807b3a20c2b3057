/*
 * A WPF hour-and-minute editor with an optional AM/PM field, whose values live in the Hour, Minute
 * and AMPM dependency properties and reach the source through the text boxes' Text bindings. The
 * 12-hour layout is chosen once, from the current culture's short time pattern, yet Hour is always
 * stepped over 0–23 and the 1–12 range only limits what may be typed or pasted. Keyboard focus
 * picks which field the shared Increase and Decrease buttons step, and minute steps carry into the
 * hour. Typed and pasted digits are checked before they land, and text is pushed to the source on
 * Return, on focus loss and when the host window closes.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Data;
using NLog;

namespace JalviBex.UI.Settings
{
    public partial class TimeSpinBox : UserControl
    {
        /// <summary>
        /// Shared logger, used for paste conversion failures and for the save made when the window
        /// closes.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Hour in 24-hour form, 0 to 23, defaulting to 0; the stepping methods wrap within that
        /// range and UpdateAMPM reads it to choose the designator.
        /// </summary>
        public static readonly DependencyProperty HourProperty = DependencyProperty.Register(
            "Hour",
            typeof(long),
            typeof(TimeSpinBox),
            new UIPropertyMetadata(0L, HourPropertyChanged));

        /// <summary>
        /// A "t" in the short time pattern is the AM/PM designator specifier, so its presence
        /// selects the 12-hour layout; it is read once per process, so a later culture change is
        /// not seen.
        /// </summary>
        private static readonly bool _12hourClock = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("t");
        /// <summary>
        /// These bounds apply to typed and pasted hours only: 1–12 on a 12-hour clock, 0–23
        /// otherwise.
        /// </summary>
        private static readonly int _minHour = _12hourClock ? 1 : 0;
        private static readonly int _maxHour = _12hourClock ? 12 : 23;

        /// <summary>
        /// Routes the new value back through the Hour setter, which writes only while the control
        /// is enabled and visible.
        /// </summary>
        private static void HourPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != e.NewValue)
            {
                var timeSpinBox = dependencyObject as TimeSpinBox;
                timeSpinBox.Hour = (long)e.NewValue;
            }
        }

        /// <summary>
        /// Read from the current culture on every access; it also supplies AMPM's default when that
        /// property is registered.
        /// </summary>
        private static string AMDesignator
        {
            get
            {
                return CultureInfo.CurrentCulture.DateTimeFormat.AMDesignator;
            }
        }

        private static string PMDesignator
        {
            get
            {
                return CultureInfo.CurrentCulture.DateTimeFormat.PMDesignator;
            }
        }
        
        /// <summary>
        /// True when a typed or pasted hour is outside the culture's range; for example 13 is
        /// invalid on a 12-hour clock and valid on a 24-hour one.
        /// </summary>
        private static bool InvalidHour(Int32 hour)
        {
            return (hour < _minHour || hour > _maxHour);
        }

        public long Hour
        {
            get
            {
                return (long)GetValue(HourProperty);
            }
            set
            {
                // Writes are dropped while the control is disabled or hidden, so stepping or
                // typing then leaves Hour unchanged.
                if (IsEnabled && IsVisible) SetValue(HourProperty, value);
            }
        }

        public static readonly DependencyProperty MinuteProperty = DependencyProperty.Register(
            "Minute",
            typeof(long),
            typeof(TimeSpinBox),
            new UIPropertyMetadata(0L, MinutePropertyChanged));

        private static void MinutePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != e.NewValue)
            {
                var timeSpinBox = dependencyObject as TimeSpinBox;
                timeSpinBox.Minute = (long)e.NewValue;
            }
        }

        /// <summary>
        /// Minutes must lie in 0–59 on either clock.
        /// </summary>
        private static bool InvalidMinute(Int32 minute)
        {
            return (minute < 0 || minute > 59);
        }

        public long Minute
        {
            get
            {
                return (long)GetValue(MinuteProperty);
            }
            set
            {
                // Same guard as Hour: no write while disabled or hidden.
                if (IsEnabled && IsVisible) SetValue(MinuteProperty, value);
            }
        }

        public static readonly DependencyProperty AMPMProperty = DependencyProperty.Register(
            "AMPM",
            typeof(string),
            typeof(TimeSpinBox),
            new UIPropertyMetadata(AMDesignator, AMPMPropertyChanged));

        private static void AMPMPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != e.NewValue)
            {
                var timeSpinBox = dependencyObject as TimeSpinBox;
                timeSpinBox.AMPM = (string)e.NewValue;
            }
        }

        /// <summary>
        /// Clears the designator, then on a 12-hour clock sets AM for hours 0–11 and PM for 12–23
        /// and tells the HourDigitConverter resource which half of the day it is; on a 24-hour
        /// clock AMPM stays empty. Each step and flip calls this afterwards.
        /// </summary>
        private void UpdateAMPM()
        {
            AMPM = string.Empty;
            if (_12hourClock)
            {
                bool isAM = (Hour >= 0 && Hour < 12);
                AMPM = (isAM) ? AMDesignator : PMDesignator;
                // FindResource throws if no resource with this key is in scope.
                HourDigitConverter hzc = FindResource("HourDigitConverter") as HourDigitConverter;
                hzc.IsAfternoonWith12hClock = !isAM;
            }
        }

        public string AMPM
        {
            get
            {
                return (string)GetValue(AMPMProperty);
            }
            set
            {
                // Only IsVisible guards this setter, unlike Hour and Minute, which also require
                // IsEnabled.
                if (IsVisible) SetValue(AMPMProperty, value);
            }
        }

        /// <summary>
        /// Which field the shared Increase and Decrease buttons act on.
        /// </summary>
        private enum RepeatButtonsModify
        {
            Nothing = 0,
            Hours,
            Minutes,
            AMPM
        }

        /// <summary>
        /// Set by whichever of the three text boxes last took keyboard focus; it starts at Hours.
        /// </summary>
        private RepeatButtonsModify _repeatButtonsModify { get; set; }

        public TimeSpinBox()
        {
            InitializeComponent();
            // PreviewTextInput is not raised for pastes, so pasted text is range-checked
            // separately by PasteHandler.
            DataObject.AddPastingHandler(HoursTextBox, PasteHandler);
            DataObject.AddPastingHandler(MinutesTextBox, PasteHandler);
            _repeatButtonsModify = RepeatButtonsModify.Hours;
        }

        /// <summary>
        /// Moves the hour by twelve to switch halves of the day: 3 becomes 15, 15 becomes 3, 12
        /// becomes 0 and 0 becomes 12.
        /// </summary>
        private void Flip12HourClockIndicator()
        {
            if (Hour == 12) Hour = 0;
            else if (Hour > 12) Hour -= 12;
            else if (Hour < 12) Hour += 12;
            UpdateAMPM();
        }

        /// <summary>
        /// Wraps 23 back to 0 and refreshes the designator, so 11 PM steps to 12 AM.
        /// </summary>
        private void IncreaseHours()
        {
            if (Hour < 23)
                Hour += 1;
            else
                Hour = 0;
            UpdateAMPM();
        }

        private void Increase_Click(object sender, RoutedEventArgs e)
        {
            switch (_repeatButtonsModify)
            {
                case RepeatButtonsModify.Hours:
                    IncreaseHours();
                    break;
                case RepeatButtonsModify.Minutes:
                    {
                        // Minute overflow carries into the hour: 10:59 steps to 11:00, and 23:59
                        // steps to 0:00.
                        if (Minute < 59)
                            Minute += 1;
                        else
                        {
                            Minute = 0;
                            IncreaseHours();
                        }

                    }
                    break;
                case RepeatButtonsModify.AMPM:
                    Flip12HourClockIndicator();
                    break;
            }
        }

        /// <summary>
        /// Wraps 0 to 23 and refreshes the designator.
        /// </summary>
        private void DecreaseHours()
        {
            if (Hour > 0)
                Hour -= 1;
            else
                Hour = 23;
            UpdateAMPM();
        }

        private void Decrease_Click(object sender, RoutedEventArgs e)
        {
            switch (_repeatButtonsModify)
            {
                case RepeatButtonsModify.Hours:
                    DecreaseHours();
                    break;
                case RepeatButtonsModify.Minutes:
                    {
                        // Borrows from the hour: 10:00 steps down to 9:59, and 0:00 steps down to
                        // 23:59.
                        if (Minute > 0)
                            Minute -= 1;
                        else
                        {
                            Minute = 59;
                            DecreaseHours();
                        }

                    }
                    break;
                case RepeatButtonsModify.AMPM:
                    Flip12HourClockIndicator();
                    break;
            }
        }

        /// <summary>
        /// Returns true when the text the box would hold after this input is a whole number in
        /// range for its field. That prospective text is built by replacing the selection with the
        /// typed text, or by inserting the typed text at the caret.
        /// </summary>
        private static bool TextBoxPreviewNumber(object sender, TextCompositionEventArgs e, bool hours)
        {
            var tb = sender as TextBox;
            var baseString = tb?.Text;
            var input = e?.Text;

            if (tb?.SelectionLength > 0)
            {
                // With the whole text selected, as the focus handlers arrange, the first digit
                // replaces it: "07" selected plus a typed "3" gives "3".
                input = baseString.Remove(tb.SelectionStart, tb.SelectionLength);
                input = input.Insert(tb.SelectionStart, e.Text);
            }
            else if (tb?.CaretIndex >= 0)
            {
                // A caret at position 2 or later throws; both callers catch the exception and
                // block the input, so nothing can be typed past the second character.
                if (tb.CaretIndex >= 2)
                {
                    throw new ArgumentOutOfRangeException("CaretIndex", "Invalid caret position");
                }
                input = baseString.Insert(tb.CaretIndex, e.Text);
            }

            // "%h" and "%m" are single custom TimeSpan specifiers for hours and minutes; a failed
            // parse leaves parsedTime at zero, but a false parsed result rejects the input anyway.
            var parsed = TimeSpan.TryParseExact(input, hours ? "%h" : "%m", CultureInfo.CurrentCulture, out var parsedTime);

            // Example: for hours on a 12-hour clock, "1" with the caret at 1 and a typed "3" gives
            // "13", which is 13 hours and above the maximum of 12, so the key is refused.
            int value = hours ? Convert.ToInt32(parsedTime.TotalHours) : Convert.ToInt32(parsedTime.TotalMinutes);
            bool invalid = hours ? InvalidHour(value) : InvalidMinute(value);
            return parsed && !invalid;
        }

        /// <summary>
        /// Setting Handled blocks the character; any exception, including the caret check, also
        /// blocks it.
        /// </summary>
        private void Hours_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                e.Handled = !TextBoxPreviewNumber(sender, e, true);
            }
            catch (Exception)
            {
                e.Handled = true;
            }
            
        }

        /// <summary>
        /// Up and Down step the hour directly; Return commits the text to the bound source without
        /// leaving the box.
        /// </summary>
        private void Hours_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                IncreaseHours();
            }
            if (e.Key == Key.Down)
            {
                DecreaseHours();
            }
            if (e.Key == Key.Return)
            {
                UpdateSourceBinding(HoursTextBox);
            }
        }

        /// <summary>
        /// Marks the Up and Down key-up as handled so it goes no further.
        /// </summary>
        private void Hours_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up ||
                e.Key == Key.Down)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Points the repeat buttons at hours and selects the text so the next typed digit replaces
        /// it.
        /// </summary>
        private void Hours_GotKeyboardFocus(object sender, RoutedEventArgs e)
        {
            _repeatButtonsModify = RepeatButtonsModify.Hours;
            HoursTextBox.SelectAll();
            e.Handled = true;
        }

        /// <summary>
        /// An emptied box is reset to "00" and Hour to 0 before the text is committed, so empty
        /// text is not written to the source.
        /// </summary>
        private void Hours_LostFocus(object sender, RoutedEventArgs e)
        {
            if (HoursTextBox.Text.Length == 0)
            {
                HoursTextBox.Text = "00";
                Hour = 0;
            }
            
            UpdateSourceBinding(HoursTextBox);
        }

        private void Minutes_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                e.Handled = !TextBoxPreviewNumber(sender, e, false);
            }
            catch (Exception)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Up and Down raise Click on the repeat buttons instead of changing Minute here, and mark
        /// the buttons as pressed so they look held; Minutes_PreviewKeyUp releases them.
        /// </summary>
        private void Minutes_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                TimeIncrease.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                // The IsPressed setter on ButtonBase is protected, so it is reached through
                // reflection.
                typeof(Button).GetMethod("set_IsPressed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(TimeIncrease, new Object[] { true });
            }
            if (e.Key == Key.Down)
            {
                TimeDecrease.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                typeof(Button).GetMethod("set_IsPressed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(TimeDecrease, new Object[] { true });
            }
            if (e.Key == Key.Return)
            {
                UpdateSourceBinding(MinutesTextBox);
            }
        }

        private void Minutes_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                typeof(Button).GetMethod("set_IsPressed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(TimeIncrease, new Object[] { false });
            }
            if (e.Key == Key.Down)
            {
                typeof(Button).GetMethod("set_IsPressed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(TimeDecrease, new Object[] { false });
            }
        }

        /// <summary>
        /// Points the repeat buttons at minutes and selects the text so a typed digit replaces it.
        /// </summary>
        private void Minutes_GotKeyboardFocus(object sender, RoutedEventArgs e)
        {
            _repeatButtonsModify = RepeatButtonsModify.Minutes;
            MinutesTextBox.SelectAll();
            e.Handled = true;
        }

        /// <summary>
        /// Same empty-text reset as Hours_LostFocus, followed by the commit.
        /// </summary>
        private void Minutes_LostFocus(object sender, RoutedEventArgs e)
        {
            if (MinutesTextBox.Text.Length == 0)
            {
                MinutesTextBox.Text = "00";
                Minute = 0;
            }

            UpdateSourceBinding(MinutesTextBox);
        }

        /// <summary>
        /// The designator cannot be typed; it changes only through Up and Down or the repeat
        /// buttons.
        /// </summary>
        private void AMPM_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = true;
        }

        private void AMPM_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up ||
                e.Key == Key.Down)
            {
                Flip12HourClockIndicator();
            }
        }

        private void AMPM_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up ||
                e.Key == Key.Down)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Points the repeat buttons at the designator, so they flip the half of the day.
        /// </summary>
        private void AMPM_GotKeyboardFocus(object sender, RoutedEventArgs e)
        {
            _repeatButtonsModify = RepeatButtonsModify.AMPM;
            AMPMTextBox.SelectAll();
            e.Handled = true;
        }

        /// <summary>
        /// Sets the initial designator once the field has loaded.
        /// </summary>
        private void AMPM_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateAMPM();
        }

        /// <summary>
        /// Cancels a paste whose text converts to an out-of-range number for the box it targets;
        /// for example, "75" pasted into minutes is refused. Conversion errors are caught and
        /// logged as warnings.
        /// </summary>
        private void PasteHandler(object sender, DataObjectPastingEventArgs e)
        {
            try
            {
                if (e.DataObject.GetDataPresent(typeof(String)))
                {
                    Object dataObj = e.DataObject.GetData(typeof(String));
                    int data = Convert.ToInt32(dataObj, CultureInfo.CurrentCulture);
                    if ((sender.Equals(HoursTextBox) && InvalidHour(data)) ||
                        (sender.Equals(MinutesTextBox) && InvalidMinute(data)))
                    {
                        e.CancelCommand();
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Warn(exception);
            }
        }

        /// <summary>
        /// Writes the box's current text to the source of its Text binding; this runs on Return, on
        /// focus loss and when the window closes.
        /// </summary>
        private static void UpdateSourceBinding(TextBox tb)
        {
            BindingExpression binding = tb.GetBindingExpression(TextBox.TextProperty);
            binding.UpdateSource();
        }

        /// <summary>
        /// Subscribes to the host window's Closing event so pending text gets committed; the
        /// subscription is skipped when the control is not yet in a window.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Window win = Window.GetWindow(this);
            if (win != null)
            {
                win.Closing += MainWindow_Closing;
            }
        }

        /// <summary>
        /// Only a visible control flushes; both text boxes are pushed to their sources so edits
        /// still being typed are saved.
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (Visibility == Visibility.Visible)
            {
                _logger.Debug(string.Format("Saving TimeValue={0}:{1}", HoursTextBox.Text, MinutesTextBox.Text));
                UpdateSourceBinding(HoursTextBox);
                UpdateSourceBinding(MinutesTextBox);
            }
        }
    }
}
