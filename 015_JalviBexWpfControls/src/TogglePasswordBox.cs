using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace JalviBex.Wpf.Controls
{
    /// <summary>
    /// Password box with a toggle that reveals the typed text in a plain text box at the same place.
    /// </summary>
    public class TogglePasswordBox : UserControl
    {
        /// <summary>
        /// Bindings are two-way by default, and the default value is an empty string, never null.
        /// </summary>
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register(
            "Password",
            typeof(string),
            typeof(TogglePasswordBox),
            new FrameworkPropertyMetadata(string.Empty,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                PasswordPropertyChanged));

        private readonly PasswordBox _passwordBox;
        private readonly TextBox _textBox;
        private readonly ToggleButton _toggle;
        /// <summary>
        /// Set while PasswordPropertyChanged writes to the boxes.
        /// </summary>
        private bool _updating;

        public TogglePasswordBox()
        {
            _passwordBox = new PasswordBox();
            // Both boxes share one grid cell, and only one of them is visible at a time.
            _textBox = new TextBox { Visibility = Visibility.Collapsed };
            // Not focusable, so a click leaves focus to ShowPlainText, which moves it to the
            // visible box.
            _toggle = new ToggleButton { Content = "\uE052", FontFamily = new System.Windows.Media.FontFamily("Segoe MDL2 Assets"), Focusable = false };

            // Typing in either box writes Password, and the property change then copies the value
            // into the other box.
            _passwordBox.PasswordChanged += (s, e) => SetFromBox(_passwordBox.Password);
            _textBox.TextChanged += (s, e) => SetFromBox(_textBox.Text);
            _toggle.Checked += (s, e) => ShowPlainText(true);
            _toggle.Unchecked += (s, e) => ShowPlainText(false);

            var boxes = new Grid();
            boxes.Children.Add(_passwordBox);
            boxes.Children.Add(_textBox);

            var panel = new DockPanel();
            DockPanel.SetDock(_toggle, Dock.Right);
            panel.Children.Add(_toggle);
            panel.Children.Add(boxes);

            Content = panel;
        }

        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        /// <summary>
        /// Empties both boxes and the Password property.
        /// </summary>
        public void Clear()
        {
            // Clearing each box already sets Password through its change event. The final
            // assignment also covers the case where both boxes were already empty.
            _passwordBox.Clear();
            _textBox.Clear();
            Password = string.Empty;
        }

        private void ShowPlainText(bool show)
        {
            _textBox.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            _passwordBox.Visibility = show ? Visibility.Collapsed : Visibility.Visible;
            if (show)
            {
                _textBox.Focus();
                // The caret is placed at the end so that typing continues after the revealed text.
                _textBox.CaretIndex = _textBox.Text.Length;
            }
            else
            {
                _passwordBox.Focus();
            }
        }

        private void SetFromBox(string value)
        {
            // Ignores the change events that PasswordPropertyChanged itself causes, so they do not
            // re-enter the property.
            if (_updating)
            {
                return;
            }
            Password = value;
        }

        private static void PasswordPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (TogglePasswordBox)d;
            // A null Password is shown as empty in both boxes.
            var value = e.NewValue as string ?? string.Empty;

            // Keeps both boxes in step without feeding their change events back into the property.
            control._updating = true;
            try
            {
                // The box the user typed in already holds the value, so only the other box is
                // written.
                if (control._passwordBox.Password != value)
                {
                    control._passwordBox.Password = value;
                }
                if (control._textBox.Text != value)
                {
                    control._textBox.Text = value;
                }
            }
            finally
            {
                // Cleared even when a setter throws; otherwise the boxes would stop updating
                // Password.
                control._updating = false;
            }
        }
    }
}
