namespace JalviBex.Settings.Gui
{
    using System;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    /// <summary>
    /// Timespin box for neatly displaying timespans.
    /// </summary>
    public partial class TimeSpinBox : UserControl
    {
        /// <summary>
        /// Shared by all instances of the control.
        /// </summary>
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Hour is stored as a long with a default of 0. The stepping methods keep it within 0 to
        /// 23.
        /// </summary>
        public static readonly DependencyProperty HourProperty =
           DependencyProperty.Register("Hour", typeof(long), typeof(TimeSpinBox),
              new UIPropertyMetadata((long)0, HourPropertyChanged));

        public static readonly DependencyProperty MinuteProperty =
          DependencyProperty.Register("Minute", typeof(long), typeof(TimeSpinBox),
             new UIPropertyMetadata((long)0, MinutePropertyChanged));

        /// <summary>
        /// Dependency property callback. Checks that the value stays in the given limits.
        /// </summary>
        /// <param name="dependencyObject">The dependency object.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private static void HourPropertyChanged(DependencyObject dependencyObject,
           DependencyPropertyChangedEventArgs e)
        {
            // These are boxed values, so != compares references and is true even when the numbers
            // are equal.
            if (e.OldValue != e.NewValue)
            {
                TimeSpinBox timeSpinBox = dependencyObject as TimeSpinBox;
                // Writes back through the CLR setter, which applies the enabled-and-visible check.
                // While the control is hidden or disabled, the value set on the property is left
                // as it is.
                timeSpinBox.Hour = (long)e.NewValue;
            }
        }

        /// <summary>
        /// Gets or sets the hour.
        /// Hour value of the timespan.
        /// </summary>
        /// <value>
        /// The hour.
        /// </value>
        public long Hour
        {
            get
            {
                return (long)this.GetValue(HourProperty);
            }

            set
            {
                // Do not try to set the hour value if the control is not in the visual tree or used.
                if (this.IsEnabled && this.IsVisible)
                {
                    // Inside the property-changed callback this sets the same value again, which
                    // WPF treats as no change, so the callback does not recurse.
                    this.SetValue(HourProperty, value);
                }
            }
        }

        /// <summary>
        /// Dependency property callback. Checks that the value stays in the given limits.
        /// </summary>
        /// <param name="dependencyObject">The dependency object.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private static void MinutePropertyChanged(DependencyObject dependencyObject,
           DependencyPropertyChangedEventArgs e)
        {
            // These are boxed values, so != compares references and is true even when the numbers
            // are equal.
            if (e.OldValue != e.NewValue)
            {
                TimeSpinBox timeSpinBox = dependencyObject as TimeSpinBox;
                // Writes back through the CLR setter, which applies the enabled-and-visible check.
                timeSpinBox.Minute = (long)e.NewValue;
            }
        }

        /// <summary>
        /// Gets or sets the minute.
        /// Minute value of the timespan.
        /// </summary>
        /// <value>
        /// The minute.
        /// </value>
        public long Minute
        {
            get
            {
                return (long)this.GetValue(MinuteProperty);
            }

            set
            {
                // Do not try to set the minute value if the control is not in the visual tree.
                if (this.IsEnabled && this.IsVisible)
                {
                    // Every Minute++ and Minute-- in this class is dropped silently while the
                    // control is disabled or not visible.
                    this.SetValue(MinuteProperty, value);
                }
            }
        }

        /// <summary>
        /// Modify repeat buttons.
        /// </summary>
        private enum RepeatButtonsModify
        {
            /// <summary>
            /// Do not modify repeat buttons.
            /// </summary>
            Nothing = 0,

            /// <summary>
            /// Modify hours.
            /// </summary>
            Hours = 1,

            /// <summary>
            /// Modify minutes.
            /// </summary>
            Minutes = 2,

            /// <summary>
            /// Modify AM/PM.
            /// </summary>
            AMPM = 3
        }

        /// <summary>
        /// Gets or sets the modify repeat buttons.
        /// When AM/PM textbox gains keyboard focus we don't want repeat button to increase hour.
        /// This is the way to get it to do nothing.
        /// </summary>
        /// <value>
        /// The current value of enumeration.
        /// </value>
        private RepeatButtonsModify _repeatButtonsModify { get; set; }

        /// <summary>
        /// Regular expression Text pattern for numbers 0 to 9.
        /// </summary>
        private readonly Regex _regex = new Regex("[0-9]+");

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSpinBox" /> class.
        /// </summary>
        public TimeSpinBox()
        {
            this.InitializeComponent();
            // Pasting is filtered only for the hour and minute boxes. The AM/PM box gets no paste
            // handler.
            DataObject.AddPastingHandler(HoursTextBox, PasteHandler);
            DataObject.AddPastingHandler(MinutesTextBox, PasteHandler);

            // Set hour as default modifier to repeat buttons.
            this._repeatButtonsModify = RepeatButtonsModify.Hours;
        }

        /// <summary>
        /// Check that the text is an number.
        /// </summary>
        /// <param name="text">The text to check.</param>
        /// <returns>A boolean.</returns>
        private bool IsTextAllowed(string text)
        {
            // The regex is unanchored, so any string that contains a digit passes. "1a" is
            // accepted and "a" is rejected.
            return this._regex.IsMatch(text);
        }

        /// <summary>
        /// Flips hours between 12 hour clock. 1pm == 13, become == 1
        /// </summary>
        private void Flip12HourClockIndicator()
        {
            // Moves between the AM and PM halves of the same clock hour. 13 becomes 1 and 1
            // becomes 13. The result stays within 0 to 23 when Hour starts in that range.
            if (Hour >= 12)
            {
                Hour -= 12;
            }
            else
            {
                Hour += 12;
            }
        }

        /// <summary>
        /// Increases the hours.
        /// </summary>
        private void IncreaseHours()
        {
            // Wraps from 23 back to 0.
            if (Hour < 23)
            {
                Hour++;
            }
            else
            {
                Hour = 0;
            }
        }

        /// <summary>
        /// Increases the time.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void Increase_Click(object sender, RoutedEventArgs e)
        {
            // The field being stepped follows the box that last had focus.
            switch (this._repeatButtonsModify)
            {
                case RepeatButtonsModify.Hours:
                    this.IncreaseHours();
                    break;
                case RepeatButtonsModify.Minutes:
                    if (Minute < 59)
                    {
                        Minute++;
                    }
                    else
                    {
                        // Rolling past 59 minutes carries one hour. 10:59 becomes 11:00, and 23:59
                        // becomes 0:00.
                        Minute = 0;
                        this.IncreaseHours();
                    }

                    break;
                case RepeatButtonsModify.AMPM:
                    this.Flip12HourClockIndicator();
                    break;
            }
        }

        /// <summary>
        /// Decreases the hours.
        /// </summary>
        private void DecreaseHours()
        {
            // Wraps from 0 back to 23.
            if (Hour > 0)
            {
                Hour--;
            }
            else
            {
                Hour = 23;
            }
        }

        /// <summary>
        /// Decreases the time.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void Decrease_Click(object sender, RoutedEventArgs e)
        {
            switch (this._repeatButtonsModify)
            {
                case RepeatButtonsModify.Hours:
                    this.DecreaseHours();
                    break;
                case RepeatButtonsModify.Minutes:
                    if (Minute > 0)
                    {
                        Minute--;
                    }
                    else
                    {
                        // Rolling below 0 minutes borrows one hour. 10:00 becomes 9:59, and 0:00
                        // becomes 23:59.
                        Minute = 59;
                        this.DecreaseHours();
                    }

                    break;
                case RepeatButtonsModify.AMPM:
                    this.Flip12HourClockIndicator();
                    break;
            }
        }

        /// <summary>
        /// Hours_s the preview text input.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TextCompositionEventArgs" /> instance containing the event data.</param>
        private void Hours_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Input with no digit at all is swallowed before it reaches the text box.
            if (!this.IsTextAllowed(e.Text))
            {
                e.Handled = true;
            }
            else
            {
                string previousNumber = string.Empty;
                if (this.HoursTextBox.Text.Length > 0)
                {
                    // The text left after removing the selection is combined with the new input at
                    // the caret. Typing "5" after "1" gives 15 and is accepted.
                    previousNumber = this.HoursTextBox.Text.Remove(this.HoursTextBox.SelectionStart, this.HoursTextBox.SelectionLength);
                }
                // Typing "9" after "2" gives 29, which is above 23, so the box is set to "23" and the
                // typed digit is not inserted.
                var value = Convert.ToInt32(previousNumber.Insert(this.HoursTextBox.SelectionStart, e.Text));
                // Digits alone cannot form a negative number, so this branch cannot be reached
                // from typed digits.
                if (value < 0)
                {
                    this.HoursTextBox.Text = "00";
                    this.Hour = 0;
                }

                if (value > 23)
                {
                    this.HoursTextBox.Text = "23";
                    this.Hour = 23;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Hours_s the preview key down.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="KeyEventArgs" /> instance containing the event data.</param>
        private void Hours_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Using key tunneling to call repeat buttons.
            if (e.Key == Key.Up)
            {
                // Arrow keys step the hour directly instead of going through the repeat buttons.
                this.IncreaseHours();
            }

            if (e.Key == Key.Down)
            {
                this.DecreaseHours();
            }
        }

        /// <summary>
        /// Hours_s the preview key up.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="KeyEventArgs" /> instance containing the event data.</param>
        private void Hours_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Disable up and down arrow keys to skip IsPressed when key is released.
            if (e.Key == Key.Up)
            {
                // Handling the key release stops the up and down keys from reaching anything
                // further.
                e.Handled = true;
            }

            if (e.Key == Key.Down)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Hours_s the got keyboard focus.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void Hours_GotKeyboardFocus(object sender, RoutedEventArgs e)
        {
            // Both a keyboard focus and a mouse capture make the hour the field that the repeat
            // buttons change.
            this._repeatButtonsModify = RepeatButtonsModify.Hours;
            this.HoursTextBox.SelectAll();

            // Disable default handler to set focus on the text box by clicking up/down
            // button when AM/PM textbox has focus.
            e.Handled = true;
        }

        /// <summary>
        /// Hourses the lost focus.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void Hours_LostFocus(object sender, RoutedEventArgs e)
        {
            // If text box is empty put 0 in it.
            if (this.HoursTextBox.Text.Length == 0)
            {
                // An empty box is normalised to "00" and 0 when focus leaves it.
                this.HoursTextBox.Text = "00";
                this.Hour = 0;
            }
        }

        /// <summary>
        /// Minutes the preview text input.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TextCompositionEventArgs" /> instance containing the event data.</param>
        private void Minutes_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!this.IsTextAllowed(e.Text))
            {
                e.Handled = true;
            }
            else
            {
                string previousNumber = string.Empty;
                if (this.MinutesTextBox.Text.Length > 0)
                {
                    // The text left after removing the selection plus the new one at the caret.
                    // "7" after "6" gives 67, which is clamped to "59".
                    previousNumber = this.MinutesTextBox.Text.Remove(this.MinutesTextBox.SelectionStart, this.MinutesTextBox.SelectionLength);
                }
                var value = Convert.ToInt32(previousNumber.Insert(this.MinutesTextBox.SelectionStart, e.Text));
                if (value < 0)
                {
                    this.MinutesTextBox.Text = "00";
                    this.Minute = 0;
                }

                if (value > 59)
                {
                    this.MinutesTextBox.Text = "59";
                    this.Minute = 59;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Minutes the preview key down.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="KeyEventArgs" /> instance containing the event data.</param>
        private void Minutes_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Tunnel the up/down keys to the repeat buttons.
            if (e.Key == Key.Up)
            {
                // Call Click.
                this.TimeIncrease.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

                // Set IsPressed.
                var pressed = typeof(Button).GetMethod("set_IsPressed", BindingFlags.NonPublic | BindingFlags.Instance);
                // IsPressed has no public setter, so it is set through reflection to show the
                // button as pressed while the key is held.
                pressed.Invoke(this.TimeIncrease, new object[] { true });
            }

            if (e.Key == Key.Down)
            {
                // Call Click.
                this.TimeDecrease.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

                // Set IsPressed.
                var pressed = typeof(Button).GetMethod("set_IsPressed", BindingFlags.NonPublic | BindingFlags.Instance);
                pressed.Invoke(this.TimeDecrease, new object[] { true });
            }
        }

        /// <summary>
        /// Minutes the preview key up.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="KeyEventArgs" /> instance containing the event data.</param>
        private void Minutes_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Tunnel the up/down keys to the repeat buttons.
            if (e.Key == Key.Up)
            {
                // Set IsPressed.
                var pressed = typeof(Button).GetMethod("set_IsPressed", BindingFlags.NonPublic | BindingFlags.Instance);
                // Clears the pressed look when the key is released.
                pressed.Invoke(this.TimeIncrease, new object[] { false });
            }

            if (e.Key == Key.Down)
            {
                // Set IsPressed.
                var pressed = typeof(Button).GetMethod("set_IsPressed", BindingFlags.NonPublic | BindingFlags.Instance);
                pressed.Invoke(this.TimeDecrease, new object[] { false });
            }
        }

        /// <summary>
        /// Minutes the got keyboard focus.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void Minutes_GotKeyboardFocus(object sender, RoutedEventArgs e)
        {
            this._repeatButtonsModify = RepeatButtonsModify.Minutes;
            this.MinutesTextBox.SelectAll();

            // Disable default handler to set focus on the text box by clicking up/down
            // button when AM/PM textbox has focus.
            e.Handled = true;
        }

        /// <summary>
        /// Minutes the lost focus.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void Minutes_LostFocus(object sender, RoutedEventArgs e)
        {
            // If text box is empty put 0 in it.
            if (this.MinutesTextBox.Text.Length == 0)
            {
                this.MinutesTextBox.Text = "00";
                this.Minute = 0;
            }
        }

        /// <summary>
        /// AMs the PM preview text input.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TextCompositionEventArgs" /> instance containing the event data.</param>
        private void AMPM_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The AM/PM box ignores all typed text. It changes only through the arrow keys or the
            // buttons.
            e.Handled = true;
        }

        /// <summary>
        /// AMs the PM preview key down.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="KeyEventArgs" /> instance containing the event data.</param>
        private void AMPM_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Using key tunneling to call repeat buttons.
            if (e.Key == Key.Up)
            {
                // Call modification.
                this.Flip12HourClockIndicator();
            }

            if (e.Key == Key.Down)
            {
                // Call modification.
                this.Flip12HourClockIndicator();
            }
        }

        /// <summary>
        /// AMs the PM preview key up.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="KeyEventArgs" /> instance containing the event data.</param>
        private void AMPM_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Disable up and down arrow keys to skip IsPressed when key is released.
            if (e.Key == Key.Up)
            {
                e.Handled = true;
            }

            if (e.Key == Key.Down)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// AMs the PM got keyboard focus.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void AMPM_GotKeyboardFocus(object sender, RoutedEventArgs e)
        {
            // While this box has focus, both buttons flip AM/PM instead of stepping a number.
            this._repeatButtonsModify = RepeatButtonsModify.AMPM;
            this.AMPMTextBox.SelectAll();

            // Disable default handler to set focus on the text box by clicking up/down
            // button when AM/PM textbox has focus.
            e.Handled = true;
        }

        /// <summary>
        /// Pastes the handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DataObjectPastingEventArgs" /> instance containing the event data.</param>
        private void PasteHandler(object sender, DataObjectPastingEventArgs e)
        {
            bool isText = false;

            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                // The as-cast yields null when the data is not a string.
                string content = e.DataObject.GetData(typeof(string)) as string;

                if (this.IsTextAllowed(content))
                {
                    isText = true;
                }
            }

            if (!isText)
            {
                // Cancels the paste when there is no text, or when the text has no digit.
                e.CancelCommand();
            }
        }
    }
}
