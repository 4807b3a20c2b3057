/*
 * Settings page for virus protection. It keeps the settings context given at construction and,
 * when asked for its data context, builds a VirusProtectionViewModel over that context's system
 * settings.
 */
using JalviBex.UI.Settings.ViewModel;
using System.Windows;
using System.Windows.Controls;


namespace JalviBex.UI.Settings.View
{
    /// <summary>
    /// View for a VirusProtection feature of Satellite
    /// </summary>
    [SettingsPlugin("VirusProtectionView", 10, HelpTopic = "SETTINGS_VIRUSES_THREATS")]
    public sealed partial class VirusProtectionView : SettingsPluginView
    {
        private readonly SettingsContext _settingsContext;
        
        public VirusProtectionView(SettingsContext context)
        {
            _settingsContext = context;
            InitializeComponent();            
        }

        /// <see cref="JalviBex.UI.Settings.SettingsPluginView.Title"/>
        public override string Title
        {
            get { return TryFindResource("Settings.VirusProtection.Title") as string ?? "►Virus protection"; }
        }

        public override FrameworkElement Icon 
        {
            // Looks only in this view's own resource dictionary instead of searching up the
            // element tree as TryFindResource does. A missing key yields a null icon.
            get { return Resources["VirusProtectionViewIcon"] as FrameworkElement; }
        }

        protected override object CreateDataContext()
        {
            return new VirusProtectionViewModel(_settingsContext.SystemSettings);
        }

    }
}
