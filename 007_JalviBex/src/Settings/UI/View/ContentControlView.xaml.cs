/*
 * Drag-to-toggle for the parental control checkboxes. Pressing on a checkbox flips it and records
 * the new state. Every other checkbox the pointer enters while the left button stays down gets
 * that same state, until a mouse-up on the view clears it. The page is listed only when an
 * application resource marks it activated, and its data context is a view model built from the
 * settings context.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalviBex.Settings.UI.ViewModel;
using JalviBex.UI.Settings;
using NLog;

namespace JalviBex.Settings.UI.View
{
    [SettingsPlugin("ContentControlView", 40, HelpTopic = "SETTINGS_CONTENT_CONTROL")]
    public sealed partial class ContentControlView : SettingsPluginView
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        public ContentControlView(SettingsContext context)
        {
            _settingsContext = context;
            InitializeComponent();
        }

        public override bool IsVisible => Equals(Application.Current.TryFindResource("Settings.ContentControlView.Activated"), true);

        public override FrameworkElement Icon { get => TryFindResource("ContentControlViewIcon") as FrameworkElement; }

        public override string Title { get => TryFindResource("Settings.ContentControl.Title") as string ?? "►Parental Controls"; }

        protected override object CreateDataContext() => new ContentControlViewModel(_settingsContext);

        /// <summary>
        /// State applied to checkboxes during a drag; null means no drag is active, so entering a
        /// checkbox changes nothing.
        /// </summary>
        bool? _checkBoxTargetValue;
        JalviBex.UI.Settings.SettingsContext _settingsContext;

        private void CheckBox_MouseEnter(object sender, MouseEventArgs e) => CheckBox_Click(sender as CheckBox, e);

        private void CheckBox_GotMouseCapture(object sender, MouseEventArgs e)
        {
            // The LeftButton event fires first time only when the mouse event is synthesized
            // But, for the sake of clearness, this still included
            if (sender is CheckBox checkBox)
            {
                // If IsChecked is null the negation stays null, and no checkbox is changed during
                // this drag.
                _checkBoxTargetValue = !checkBox.IsChecked;
                CheckBox_Click(checkBox, e);
                // Releasing capture lets other checkboxes receive MouseEnter while the button is
                // still held.
                checkBox.ReleaseMouseCapture();
            }
        }

        private void CheckBox_Click(CheckBox checkBox, MouseEventArgs e)
        {
            if (checkBox != null && e.LeftButton == MouseButtonState.Pressed)
                if (_checkBoxTargetValue.HasValue)
                    checkBox.IsChecked = _checkBoxTargetValue;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e) => _checkBoxTargetValue = null;
    }
}
