/*
 * Hosts the support settings page and turns the view model's cache reset outcome into message
 * boxes. The view model is built in CreateDataContext, where the view subscribes to its reset
 * event. Each reset raises that event, and a failed reset offers a retry that calls the view
 * model's reset again, so the dialog can repeat until a reset succeeds or the user declines. Page
 * visibility, title and dialog texts come from application resources. Two handlers give text boxes
 * select-all on focus and Up/Down focus movement.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Wpf = JalviBex.Wpf.Controls;
using LateboundRes = JalviBex.Latebound.Resources;

namespace JalviBex.UI.Settings.View
{
    using JalviBex.UI.Settings.ViewModel;

    /// <summary>
    /// Interaction logic for SupportView.xaml
    /// </summary>
    [SettingsPlugin("SupportView", 500, HelpTopic = "SETTINGS_SUPPORT")]
    public sealed partial class SupportView : SettingsPluginView
    {
        /// <summary>
        /// Kept from construction until CreateDataContext, which needs its system settings to build
        /// the view model.
        /// </summary>
        private readonly SettingsContext _settingsContext;

        /// <summary>
        /// Creates the view.
        /// </summary>
        /// <param name="context">The context.</param>
        public SupportView(SettingsContext context)
        {
            _settingsContext = context;

            InitializeComponent();
        }

        public override bool IsVisible
        {
            get
            {
                var result = Application.Current.TryFindResource("Settings.Support.Activated");

                // A missing resource counts as visible; a present one shows the page only when it
                // equals boxed true, so false or a string such as "true" hides it.
                return result == null || object.Equals(result, true);
            }
        }

        /// <summary>
        /// Falls back to a fixed label when the resource is missing or is not a string.
        /// </summary>
        public override string Title => TryFindResource("Settings.Support.Title") as string ?? "►Support";
        public override FrameworkElement Icon => Resources["SupportViewIcon"] as FrameworkElement;

        protected override object CreateDataContext()
        {
            var supportDataContext = new SupportViewModel(_settingsContext.SystemSettings);

            // Subscribed here so every result of ResetKarmaCache reaches this view, including the
            // results of retries started below.
            supportDataContext.ReputationCacheResetted
                += this.ViewModel_ReputationCacheResetted;

            return supportDataContext;
        }

        private void ViewModel_ReputationCacheResetted(
            object sender,
            SupportViewModel.ResetReputationCacheEventArgs e)
        {
            if (e.Result)
            {
                string title = GetResString("Settings.Support.ResetUrlCache.Success.Title");
                string text = GetResString("Settings.Support.ResetUrlCache.Success.Text");
                string okButton = GetResString("Settings.Support.ResetUrlCache.Success.Button");

                // The return value is ignored on success, since no follow-up action depends on the
                // answer.
                this.ShowResetResult(
                    Wpf.MsgBoxSeverity.Info,
                    title,
                    text,
                    okButton,
                    cancelButton: string.Empty);
            }
            else
            {
                string title = GetResString("Settings.Support.ResetUrlCache.Failure.Title");
                string text = GetResString("Settings.Support.ResetUrlCache.Failure.Text");
                string okButton = GetResString("Settings.Support.ResetUrlCache.Failure.Button.Retry");
                string cancelButton = GetResString("Settings.Support.ResetUrlCache.Failure.Button.Cancel");

                var result = this.ShowResetResult(
                    Wpf.MsgBoxSeverity.Info,
                    title,
                    text,
                    okButton,
                    cancelButton);

                // True only when the user chose Retry; the repeated reset raises the event again
                // and so re-enters this handler with its new result.
                if (result)
                {
                    // DataContext is read at retry time; if it is no longer a SupportViewModel, no
                    // retry happens.
                    var resetCommand = this.DataContext as SupportViewModel;

                    resetCommand?.ResetKarmaCache();
                }
            }
        }

        private static string GetResString(string id)
        {
            // Returns null when the resource is absent or is not a string.
            return LateboundRes.FindResource(null, id) as string;
        }

        private bool ShowResetResult(
            Wpf.MsgBoxSeverity severity,
            string title,
            string text,
            string okButton,
            string cancelButton)
        {
            // The window containing this page becomes the owner of the message box.
            Window thisWindow = Window.GetWindow(this);
            string windowTitle = GetResString("Settings.Window.Title");

            var result =
                Wpf.MsgBox.Show(
                    owner: thisWindow,
                    title: windowTitle,
                    severity: severity,
                    primaryText: title,
                    secondaryText: text,
                    tertiaryText: string.Empty,
                    okButtonText: okButton,
                    cancelButtonText: cancelButton);

            // A null or false dialog result, such as closing the box without choosing, counts as
            // declining.
            return result == true;
        }

        /// <summary>
        /// Selects the whole text of a text box when it gets focus.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // OriginalSource is tested so the handler acts on the text box that actually took
            // focus.
            if (e.OriginalSource is TextBox textBox)
            {
                textBox.SelectAll();
            }
        }

        /// <summary>
        /// Moves focus to the previous or next element on Up/Down keys.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Other keys pass through untouched, so normal typing and caret movement keep working.
            if (e.Key != Key.Up && e.Key != Key.Down)
            {
                return;
            }

            var textBox = e.OriginalSource as TextBox;
            var direction = FocusNavigationDirection.Next;

            if (e.Key == Key.Up)
            {
                direction = FocusNavigationDirection.Previous;
            }

            var request = new TraversalRequest(direction);

            textBox.MoveFocus(request);

            // Marking the key handled in the preview phase stops the text box from also processing
            // Up or Down.
            e.Handled = true;
        }
    }
}
