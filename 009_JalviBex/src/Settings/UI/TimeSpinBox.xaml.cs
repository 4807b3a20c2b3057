/*
 * Backs a time entry control made of hour, minute and AM/PM text boxes plus increase and decrease
 * repeat buttons. Hour and Minute are dependency properties. Hour is kept in 24-hour form (0 to
 * 23) even when the culture uses a 12-hour clock, and UpdateAMPM derives the designator text from
 * it and tells the HourDigitConverter resource whether the hour is in the afternoon. Keyboard
 * focus decides which field the buttons and arrow keys change, through _repeatButtonsModify. Typed
 * and pasted digits are checked before they reach the boxes, and the text bindings are pushed to
 * their sources on Return, on lost focus and when the owning window closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NLog;

namespace JalviBex.Settings.UI
{
    public partial class TimeSpinBox
    {
        /// <summary>
        /// One logger shared by all instances, used for paste conversion failures and for the time
        /// logged when the window closes.
        /// </summary>
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Typed as long, so the getter unboxes a long; passing a boxed int to SetValue would fail
        /// WPF's type check for this property.
        /// </summary>
        public static readonly DependencyProperty HourProperty =
            DependencyProperty.Register("Hour",
                typeof(long),
                typeof(TimeSpinBox),
                new UIPropertyMetadata(0L,
                    TimeSpinBox.HourPropertyChanged));

        /// <summary>
        /// Runs after WPF has stored the new Hour and writes it back through the CLR setter, so the
        /// value passes the IsEnabled and IsVisible check there; since the value is already stored,
        /// WPF sees no change and does not call back again.
        /// </summary>
        private static void HourPropertyChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != e.NewValue)
            {
                TimeSpinBox tsb = dependencyObject as TimeSpinBox;
                tsb.Hour = (long)e.NewValue;
            }
        }
        /// <summary>
        /// Designators are read from the current culture on every access, unlike _12hourClock,
        /// which is fixed once.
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
        /// In .NET time patterns 't' is the AM/PM designator specifier, so its presence marks a
        /// 12-hour culture; this is evaluated once, when the type is initialised.
        /// </summary>
        private static readonly bool _12hourClock =
            CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("t");
        /// <summary>
        /// Static initialisers run in textual order, so these two must stay below _12hourClock;
        /// placed above it they would read false and always give the 24-hour range. The range is 1
        /// to 12 on a 12-hour clock and 0 to 23 otherwise, and it applies only to typed and pasted
        /// hours.
        /// </summary>
        private static readonly int _minHour = _12hourClock ? 1 : 0;
        private static readonly int _maxHour = _12hourClock ? 12 : 23;

        /// <summary>
        /// True when a typed or pasted hour is outside the culture's range, e.g. 13 on a 12-hour
        /// clock or 24 on a 24-hour clock.
        /// </summary>
        private static bool InvalidHour(int hour)
        {
            return (hour < _minHour || hour > _maxHour);
        }

        public long Hour
        {
            get
            {
                return (long)GetValue(TimeSpinBox.HourProperty);
            }
            set
            {
                // Writes are silently dropped while the control is disabled or not visible, so the
                // step, flip and lost-focus code changes nothing in those states.
                if (IsEnabled == true && IsVisible == true)
                {
                    SetValue(TimeSpinBox.HourProperty, value);
                }
            }
        }

        public static readonly DependencyProperty MinuteProperty =
            DependencyProperty.Register("Minute",
                typeof(long),
                typeof(TimeSpinBox),
                new UIPropertyMetadata(0L,
                    TimeSpinBox.MinutePropertyChanged));

        private static void MinutePropertyChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != e.NewValue)
            {
                TimeSpinBox tsb = dependencyObject as TimeSpinBox;
                tsb.Minute = (long)e.NewValue;
            }
        }

        /// <summary>
        /// Minutes use the same 0 to 59 range in both clock styles.
        /// </summary>
        private static bool InvalidMinute(int minute)
        {
            return (minute < 0 || minute > 59);
        }

        public long Minute
        {
            get
            {
                return (long)GetValue(TimeSpinBox.MinuteProperty);
            }
            set
            {
                if (IsEnabled == true && IsVisible == true)
                {
                    SetValue(TimeSpinBox.MinuteProperty, value);
                }
            }
        }

        /// <summary>
        /// The default is the AM designator taken from the culture at the moment the property is
        /// registered.
        /// </summary>
        public static readonly DependencyProperty AMPMProperty =
            DependencyProperty.Register("AMPM",
                typeof(string),
                typeof(TimeSpinBox),
                new UIPropertyMetadata(AMDesignator, TimeSpinBox.AMPMPropertyChanged));

        private static void AMPMPropertyChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != e.NewValue)
            {
                TimeSpinBox tsb = dependencyObject as TimeSpinBox;
                tsb.AMPM = (string)e.NewValue;
            }
        }
        /// <summary>
        /// Clears the text first, so on a 24-hour clock AMPM stays empty. On a 12-hour clock hours
        /// 0 to 11 give the AM designator and 12 to 23 the PM designator; e.g. Hour 15 shows PM and
        /// sets IsAfternoonWith12hClock to true. FindResource throws when the key is not found, so
        /// this must only run once the control's resources are available.
        /// </summary>
        private void UpdateAMPM()
        {
            AMPM = string.Empty;
            if (_12hourClock == true)
            {
                bool isAM = Hour >= 0 && Hour < 12;
                AMPM = isAM ? AMDesignator : PMDesignator;
                HourDigitConverter converter = FindResource("HourDigitConverter") as HourDigitConverter;
                converter.IsAfternoonWith12hClock = !isAM;
            }
        }

        public string AMPM
        {
            get
            {
                return (string)GetValue(TimeSpinBox.AMPMProperty);
            }
            set
            {
                // Unlike Hour and Minute, only visibility gates this setter.
                if (IsVisible == true)
                {
                    SetValue(TimeSpinBox.AMPMProperty, value);
                }
            }
        }

        /// <summary>
        /// Which field the repeat buttons act on; the constructor starts with Hours and each box's
        /// focus handler switches it.
        /// </summary>
        private enum RepeatButtonsModify
        {
            Nothing,
            Hours,
            Minutes,
            AMPM
        }

        private RepeatButtonsModify _repeatButtonsModify { get; set; }

        public TimeSpinBox()
        {
            InitializeComponent();

            // Pastes into the hour and minute boxes go through PasteHandler, which can cancel
            // out-of-range numbers; typed characters are filtered separately by the
            // PreviewTextInput handlers.
            DataObject.AddPastingHandler(HoursTextBox, this.PasteHandler);
            DataObject.AddPastingHandler(MinutesTextBox, this.PasteHandler);

            _repeatButtonsModify = RepeatButtonsModify.Hours;
        }

        /// <summary>
        /// Falip 12-hour clock time indicator AM <--> PM
        /// </summary>
        private void Flip12HourClockIndicator()
        {
            // Moves Hour by 12 within 0 to 23: 12 becomes 0, 15 becomes 3, 3 becomes 15 and 0
            // becomes 12; the designator is refreshed afterwards.
            if (Hour == 12)
            {
                Hour = 0;
            }
            else if (Hour > 12)
            {
                Hour -= 12;
            }
            else if (Hour < 12)
            {
                Hour += 12;
            }
            UpdateAMPM();
        }

        /// <summary>
        /// Wraps 23 to 0, and refreshes AMPM because stepping from 11 to 12 or from 23 to 0 changes
        /// the designator.
        /// </summary>
        private void IncreaseHours()
        {
            if (Hour < 23)
            {
                Hour += 1;
            }
            else
            {
                Hour = 0;
            }
            UpdateAMPM();
        }

        /// <summary>
        /// Dispatches on the field that last had keyboard focus. Minutes carry into hours: 10:59
        /// becomes 11:00, and 23:59 becomes 00:00 because IncreaseHours wraps as well.
        /// </summary>
        private void Increase_Click(object sender, RoutedEventArgs e)
        {
            switch (_repeatButtonsModify)
            {
                case RepeatButtonsModify.Hours:
                    IncreaseHours();
                    break;
                case RepeatButtonsModify.Minutes:
                    if (Minute < 59)
                    {
                        Minute += 1;
                    }
                    else
                    {
                        Minute = 0;
                        IncreaseHours();
                    }
                    break;
                case RepeatButtonsModify.AMPM:
                    /* AM and PM is 12 hours between themselves
                     so we can use the same function that changes +-12 hours */
                    Flip12HourClockIndicator();
                    break;
            }
        }

        /// <summary>
        /// Mirror of IncreaseHours: 0 wraps to 23.
        /// </summary>
        private void DecreaseHours()
        {
            if (Hour > 0)
            {
                Hour -= 1;
            }
            else
            {
                Hour = 23;
            }
            UpdateAMPM();
        }

        /// <summary>
        /// Minutes borrow from hours: 11:00 becomes 10:59, and 00:00 becomes 23:59.
        /// </summary>
        private void Decrease_Click(object sender, RoutedEventArgs e)
        {
            switch (_repeatButtonsModify)
            {
                case RepeatButtonsModify.Hours:
                    DecreaseHours();
                    break;
                case RepeatButtonsModify.Minutes:
                    if (Minute > 0)
                    {
                        Minute -= 1;
                    }
                    else
                    {
                        Minute = 59;
                        DecreaseHours();
                    }
                    break;
                case RepeatButtonsModify.AMPM:
                    /* AM and PM is 12 hours between themselves
                     so we can use the same function that changes +-12 hours */
                    Flip12HourClockIndicator();
                    break;
               }
        }

        /// <summary>
        /// Builds the text the box would hold if the input were accepted, and parses it. A
        /// selection is replaced by the input; otherwise the input is inserted at the caret, and a
        /// caret at position 2 or beyond throws. Example: text "1", caret 1, input "7" gives "17"
        /// and returns 17. Non-digit input makes int.Parse throw, and callers treat any exception
        /// as a rejected keystroke.
        /// </summary>
        private int TextBoxPreviewNumber(object sender, TextCompositionEventArgs e)
        {
            TextBox tb = sender as TextBox;
            string text_before_change = tb.Text;
            string new_text = e.Text;

            if (tb.SelectionLength > 0)
            {
                new_text = text_before_change.Remove(tb.SelectionStart, tb.SelectionLength);
                new_text = new_text.Insert(tb.SelectionStart, e.Text);
            }
            else
            {
                if(tb.CaretIndex >= 2)
                    throw new ArgumentOutOfRangeException("Invalid caret position");

                new_text = text_before_change.Insert(tb.CaretIndex, e.Text);
            }

            int hours_value = int.Parse(new_text);
            return hours_value;
        }

        /// <summary>
        /// Setting Handled keeps the character out of the box, so out-of-range values and parse
        /// failures never appear; e.g. on a 12-hour clock, typing "3" after "1" gives 13 and is
        /// rejected.
        /// </summary>
        private void Hours_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                int hours_value = TextBoxPreviewNumber(sender, e);
                if (InvalidHour(hours_value))
                {
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Arrow keys step the hour directly rather than through the repeat buttons, and Return
        /// pushes the typed text to the binding source without waiting for focus loss.
        /// </summary>
        private void Hours_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Up)
            {
                IncreaseHours();
            }

            if(e.Key == Key.Down)
            {
                DecreaseHours();
            }

            if(e.Key == Key.Return)
            {
                UpdateSourceBinding(HoursTextBox);
            }
        }

        /// <summary>
        /// Marks the arrow key releases as handled, so the bubbling KeyUp that follows is treated
        /// as handled too.
        /// </summary>
        private void Hours_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Up || e.Key == Key.Down)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Retargets the repeat buttons to hours and selects the whole text, so the next digit
        /// replaces the value through the selection branch of TextBoxPreviewNumber.
        /// </summary>
        private void Hours_GotKeyboardFocus(object sender, RoutedEventArgs e)
        {
            _repeatButtonsModify = RepeatButtonsModify.Hours;
            HoursTextBox.SelectAll();
            e.Handled = true;
        }

        /// <summary>
        /// An emptied box is reset to "00" and Hour 0 before the push, so the source is never sent
        /// an empty hour.
        /// </summary>
        private void Hours_LostFocus(object sender, RoutedEventArgs e)
        {
            if(HoursTextBox.Text.Length == 0)
            {
                HoursTextBox.Text = "00";
                Hour = 0;
            }
            UpdateSourceBinding(HoursTextBox);
        }

        /// <summary>
        /// Same filter as the hour box, checked against 0 to 59; e.g. "6" typed after "5" gives 56
        /// and is kept, while "7" typed before "5" gives 75 and is dropped.
        /// </summary>
        private void Minutes_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                int minutes_value = TextBoxPreviewNumber(sender, e);
                if (InvalidMinute(minutes_value))
                {
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
                e.Handled = true;
            }
        }

        private void Minutes_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //Makes increment/dec buttons show pressed state
            if(e.Key == Key.Up)
            {  
                // Unlike the hour box, arrow keys here go through the repeat buttons: raising
                // Click runs the buttons' click handling, and with focus in this box
                // _repeatButtonsModify is Minutes.
                TimeIncrease.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                // IsPressed has no public setter, so its non-public accessor is invoked by
                // reflection; Minutes_PreviewKeyUp sets it back to false.
                typeof(Button).GetMethod("set_IsPressed",
                    BindingFlags.Instance | BindingFlags.NonPublic).Invoke(TimeIncrease, new object[] { true });
            }

            if(e.Key == Key.Down)
            {
                TimeDecrease.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                typeof(Button).GetMethod("set_IsPressed",
                    BindingFlags.Instance | BindingFlags.NonPublic).Invoke(TimeDecrease, new object[] { true });
            };
            
            if(e.Key == Key.Return)
            {
                // Return commits the typed minutes without waiting for focus loss.
                UpdateSourceBinding(MinutesTextBox);
            }
        }

        private void Minutes_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            //Switches increment/dec buttons show pressed state back off when Increment/Dec key is lifted
            if(e.Key == Key.Up)
            {
                typeof(Button).GetMethod("set_IsPressed",
                    BindingFlags.Instance | BindingFlags.NonPublic).Invoke(TimeIncrease, new object[] { false });   
            }

            if(e.Key == Key.Down)
            {
                typeof(Button).GetMethod("set_IsPressed",
                    BindingFlags.Instance | BindingFlags.NonPublic).Invoke(TimeDecrease, new object[] { false });       
            }
        }

        private void Minutes_GotKeyboardFocus(object sender, RoutedEventArgs e)
        {
            // Retargets the repeat buttons to minutes and selects the text so the next digit
            // replaces it.
            _repeatButtonsModify = RepeatButtonsModify.Minutes;
            MinutesTextBox.SelectAll();
            e.Handled = true;
        }

        private void Minutes_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same reset as the hour box: empty text becomes "00" and Minute 0 before the push.
            if(MinutesTextBox.Text.Length == 0)
            {
                MinutesTextBox.Text = "00";
                Minute = 0;
            }

            UpdateSourceBinding(MinutesTextBox);
        }

        private void AMPM_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            /* 12-hourclock works like toggle button. Not possible to set manually to
             AM or PM. We have to toggle between them with arrow keys or repeat buttons */
            e.Handled = true;
        }

        private void AMPM_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Either arrow key flips by 12 hours; with only two states, direction does not matter.
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
               Flip12HourClockIndicator();
            }
        }

        private void AMPM_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Marks the arrow key releases as handled, as the hour box does.
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                e.Handled = true;
            }
        }

        private void AMPM_GotKeyboardFocus(object sender, RoutedEventArgs e)
        {
            // Retargets the repeat buttons so Increase_Click and Decrease_Click flip AM/PM instead
            // of changing a number.
            _repeatButtonsModify = RepeatButtonsModify.AMPM;
            AMPMTextBox.SelectAll();
            e.Handled = true;
        }

        private void AMPM_Loaded(object sender, RoutedEventArgs e)
        {
            // Sets the designator when the AM/PM box loads, so it matches the initial Hour.
            UpdateAMPM();
        }

        /// <summary>
        /// Verify that the pasted hour/minute value is valid. 
        /// Playing with the pasting so that it does not allow to enter negative values or some very big numbers
        /// </summary>
        private void PasteHandler(object sender, DataObjectPastingEventArgs e)
        {          
            // Convert.ToInt32 parses the pasted string, and the sender decides which range
            // applies; a value outside it cancels the whole paste, e.g. pasting 75 into the minute
            // box. The pasted text is checked on its own, not combined with what the box already
            // holds, and conversion exceptions are logged as warnings.
            try
            {
                if (e.DataObject.GetDataPresent(typeof(String)))
                {
                    object strdata = e.DataObject.GetData(typeof(System.String));
                    int val = Convert.ToInt32(strdata);

                    if (sender.Equals(HoursTextBox) && InvalidHour(val))
                    {
                        e.CancelCommand();
                    }
                    if (sender.Equals(MinutesTextBox) && InvalidMinute(val))
                        e.CancelCommand();
                }
            }
            catch (Exception exception)
            {
                _logger.Warn(exception);
            } 
        }

        /// <summary>
        /// Updates binding source so that manually edited hours/minutes/AMPM values would
        /// be saved even without LostFocus event triggering.
        /// </summary>
        private void UpdateSourceBinding(TextBox tb)
        {
            // Pushes the box's current Text to the bound source, running any converter back, as if
            // the binding's update trigger had fired.
            var be = tb.GetBindingExpression(TextBox.TextProperty);
            be.UpdateSource();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // GetWindow returns null when the control is not hosted in a window, and then no
            // closing hook is added.
            Window mainWindow = Window.GetWindow(this);
            //When popup dialog is closed (main dlg OK clicked) , save bound values to ensure 
            //that nothing is left unsaved
            if (mainWindow != null)
                mainWindow.Closing += MainWindow_Closing;
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Only a visible control saves. Hours and then minutes are pushed; AMPM is not,
            // because it only ever follows Hour.
            if (this.Visibility == Visibility.Visible)
            {
                _logger.Debug("Saving TimeValue=" + HoursTextBox.Text + ":" + MinutesTextBox.Text);
                UpdateSourceBinding(HoursTextBox);
                UpdateSourceBinding(MinutesTextBox);
            }
        }
    }
}
