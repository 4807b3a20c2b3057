/*
 * Settings page for support, registered as a settings plugin, whose data context is a
 * SupportViewModel built from the system settings of the SettingsContext given to the constructor.
 * Whether the page is shown and its title come from resources. Text boxes on the page select their
 * whole contents on focus and use the Up and Down keys to move focus.
 */
using System;
using JalviBex.UI.Settings;
using System.Windows;
using JalviBex.Settings.UI.ViewModel;
using System.Windows.Input;
using System.Windows.Controls;

namespace JalviBex.Settings.UI.View
{
    /// <summary>
    /// Interaction logic for SupportView.xaml
    /// </summary>
    [SettingsPlugin("SupportView", 500, HelpTopic = "SETTINGS_SUPPORT")]
    public sealed partial class SupportView: SettingsPluginView
    {
        public SupportView(SettingsContext context)
        {
            _settingsContext = context;

            InitializeComponent();
        }

        SettingsContext _settingsContext;

        public override bool IsVisible
        {
            get
            {
                var v = Application.Current.TryFindResource("Settings.Support.Activated");
                // A missing resource still shows the page, so it is hidden only when the resource
                // exists and is not true.
                return v == null || Object.Equals(v, true);
            }
        }

        public override string Title
        {
            // Falls back to a fixed title when the resource is missing or not a string.
            get { return this.TryFindResource("Settings.Support.Title") as string ?? "►Support"; }
        }

        public override FrameworkElement Icon
        {
            get { return this.Resources["SupportViewIcon"] as FrameworkElement; }
        }

        protected override object CreateDataContext()
        {
            return new SupportViewModel(_settingsContext.SystemSettings);
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // OriginalSource is used so that a handler on a container also catches focus landing
            // on any nested TextBox.
            TextBox tb = e.OriginalSource as TextBox;
            if (tb != null)
                tb.SelectAll();
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Up and Down are taken over: Up moves to the previous element and Down to the
            // next, and all other keys pass through.
            if (e.Key != Key.Up && e.Key != Key.Down)
                return;

            TextBox tb = e.OriginalSource as TextBox;
            FocusNavigationDirection d = FocusNavigationDirection.Next;
            if (e.Key == Key.Up)
                d = FocusNavigationDirection.Previous;
            TraversalRequest r = new TraversalRequest(d);
            // Move to next and prevent the 'beep' that follows
            tb.MoveFocus(r);
            e.Handled = true;
        }
    }
}
