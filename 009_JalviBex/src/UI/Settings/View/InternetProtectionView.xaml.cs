/*
 * Settings page for internet protection, shown only when browsing protection or banking protection
 * is activated in the system settings, each setting read with a default of true. It takes its
 * title and icon from resources and builds an InternetProtectionViewModel over the system settings
 * as its data context.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using JalviBex.UI.Settings.ViewModel;
using JalviBex.UI.Settings.Model;

namespace JalviBex.UI.Settings.View
{
    [SettingsPluginAttribute("InternetProtectionView",30, HelpTopic="SETTINGS_SECURE_BROWSING")]
    public sealed partial class InternetProtectionView : SettingsPluginView
    {
        private readonly SettingsContext _settingsContext;
        /// <summary>
        /// Overwritten in the constructor, so the page's visibility is fixed at construction and
        /// not read again.
        /// </summary>
        private readonly bool _visible=true;
        public InternetProtectionView(SettingsContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            _settingsContext = context;
            
            InitializeComponent();

            // Either setting being on keeps the page; a missing setting counts as activated, so
            // the page is hidden only when both are stored as false.
            bool visible = context.SystemSettings.GetValue<bool>("windows.browsing_protection.activated", true) ||
                context.SystemSettings.GetValue<bool>("windows.browsing_protection.banking_protection.activated", true);

            _visible = visible;
        }

        public override String Title
        {
            get
            {
                // Falls back to built-in text when no resource has this key.
                return TryFindResource("Settings.InternetProtection.Title") as String ?? "►Internet protection";
            }
        }

        public override Boolean IsVisible
        {
            get
            {
                return _visible;
            }
        }

        public override FrameworkElement Icon
        {
            get
            {
                return TryFindResource("InternetProtectionViewIcon") as FrameworkElement;
            }
        }

        protected override Object CreateDataContext()
        {
            return new InternetProtectionViewModel(_settingsContext.SystemSettings);
        }
    }
}
