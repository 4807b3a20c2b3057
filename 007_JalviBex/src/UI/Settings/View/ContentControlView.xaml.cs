/*
 * Settings page for parental controls that shows only when an application resource flag is true
 * and builds a ContentControlViewModel from the settings context it is given. Its checkbox
 * handlers let the user press on one checkbox and drag across others, so every checkbox the
 * pointer enters while the left button is held gets the same new state. Pressing sets that state,
 * entering applies it, and releasing the button clears it.
 */
using System.Windows;
using System.Windows.Input;
using JalviBex.UI.Settings.ViewModel;

namespace JalviBex.UI.Settings.View
{
    /// <summary>
    /// Interaction logic for ContentControlView.xaml
    /// </summary>
    [SettingsPlugin("ContentControlView"
        , 40
        , HelpTopic = "SETTINGS_CONTENT_CONTROL")]
    public sealed partial class ContentControlView : SettingsPluginView
    {
        public ContentControlView(SettingsContext context)
        {
            // CreateDataContext reads this field, so it is assigned before InitializeComponent
            // runs.
            _settingsContext = context;
            InitializeComponent();
        }

        /// <summary>
        /// Visible only when the resource is a boxed true; a missing resource or any other value
        /// hides the page.
        /// </summary>
        public override bool IsVisible => Equals(Application.Current.TryFindResource("Settings.ContentControlView.Activated"), true);

        public override FrameworkElement Icon => TryFindResource("ContentControlViewIcon") as FrameworkElement;

        public override string Title
        {
            // Falls back to the literal title when the resource is missing or is not a string.
            get { return TryFindResource("Settings.ContentControl.Title") as string ?? "►Parental Controls"; }
        }

        protected override object CreateDataContext() => new ContentControlViewModel(_settingsContext);

        // Used to toggle settings with drag action when the checkboxes are clicked.
        private bool? _checkBoxTargetValue = null;
        private SettingsContext _settingsContext;

        private void CheckBox_MouseEnter(object sender, MouseEventArgs e)
        {
            // Applies the press target to each checkbox the pointer enters, but only while the
            // left button is still down.
            CheckBox_Click(sender as System.Windows.Controls.CheckBox, e);
        }

        private void CheckBox_GotMouseCapture(object sender, MouseEventArgs e)
        {
            if (sender is System.Windows.Controls.CheckBox checkBox)
            {
                // The target is the opposite of the pressed box's state, so pressing a checked box
                // makes the drag uncheck the others; a null state stays null and disables
                // dragging.
                _checkBoxTargetValue = checkBox.IsChecked == null ? null : (bool?)!checkBox.IsChecked.Value;
                CheckBox_Click(checkBox, e);
                // Releasing capture lets the other checkboxes get MouseEnter during the drag.
                checkBox.ReleaseMouseCapture();
            }
        }

        private void CheckBox_Click(System.Windows.Controls.CheckBox checkBox, MouseEventArgs e)
        {
            if (checkBox != null)
            {
                if (e.LeftButton == MouseButtonState.Pressed && _checkBoxTargetValue.HasValue)
                {
                    checkBox.IsChecked = _checkBoxTargetValue;
                }
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            // Clearing the target ends the drag, so later pointer entries change nothing.
            _checkBoxTargetValue = null;
        }
    }
}
