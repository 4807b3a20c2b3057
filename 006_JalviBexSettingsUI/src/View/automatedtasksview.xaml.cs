/*
 * Settings page for automated tasks. The constructor checks the context, keeps it, builds the
 * XAML-defined UI and reads once whether the page is shown. Icon and title come from resources
 * reachable from this view. The data context is a view model over the context's system settings,
 * with a localization helper tied to this view.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using JalviBex.Settings.UI.ViewModel;
using JalviBex.UI.Settings;

namespace JalviBex.Settings.UI.View
{
    /// <summary>
    /// Interaction logic for AutomatedTasksView.xaml
    /// </summary>
    [ComVisible(false)]
    [SettingsPlugin("AutomatedTasksView", PluginOrder.AutomatedTasks, HelpTopic = "SETTINGS_AUTOMATED_TASKS")]
    public sealed partial class AutomatedTasksView : SettingsPluginView
    {
        /// <summary>
        /// Set once in the constructor and never refreshed, so a later change to the activation
        /// setting does not change IsVisible for this instance.
        /// </summary>
        private readonly bool _visible;
        private SettingsContext _settingsContext;

        public AutomatedTasksView(SettingsContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            _settingsContext = context;
            InitializeComponent();

            // A missing setting counts as not activated, so the page stays hidden.
            _visible = context.SystemSettings.GetValue("windows.advanced_scheduler.activated", false);
        }
        public override bool IsVisible => _visible;

        /// <summary>
        /// The icon for the settings view
        /// </summary>
        public override FrameworkElement Icon
        {
            get
            {
                return TryFindResource("Icon") as FrameworkElement;
            }
        }

        /// <summary>
        /// Main title of the view
        /// </summary>
        public override string Title
        {
            get
            {
                // A missing or non-string resource gives the literal fallback "►AutomatedTasks".
                return TryFindResource("AutomatedTasksView.MainTitle") as string ?? "►AutomatedTasks";
            }
        }

        /// <summary>
        /// Uses _settingsContext, so it relies on the constructor having stored the context first.
        /// </summary>
        protected override object CreateDataContext()
        {
            return new AutomatedTasksViewModel(_settingsContext.SystemSettings, new LocalizationHelper(this));
        }

    }
}
