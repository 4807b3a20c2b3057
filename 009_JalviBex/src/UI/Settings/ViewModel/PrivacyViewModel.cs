/*
 * View model for the privacy settings page. It wraps the system settings in a nested model with
 * two consent flags, each naming its full setting key. It offers two commands that open
 * privacy-policy pages whose addresses come from application resources. It also derives a
 * visibility flag for the usage-data option from a resource. Each command is created on first
 * access and cached, and any lookup or launch failure is logged rather than raised.
 */
using JalviBex.Api;
using JalviBex.Settings.Model;
using JalviBex.Tools;
using NLog;
using System;
using System.Windows;
using System.Windows.Input;

namespace JalviBex.UI.Settings.ViewModel
{
    class PrivacyViewModel
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        private ICommand _viewOrspPrivacyPolicy;
        private ICommand _viewPrivacyPolicy;

        public PrivacyViewModel(ISettings systemSettings)
        {
            PrivacySettings = new PrivacySettingsModel(systemSettings);
        }

        public PrivacySettingsModel PrivacySettings { get; private set; }
        
        public ICommand ViewOrspPrivacyPolicy
        {
            get
            {
                // Created only on first access, so every later read of the property returns the
                // same command instance.
                if (_viewOrspPrivacyPolicy == null)
                {
                    _viewOrspPrivacyPolicy = new Wpf.Commands.RelayCommand(x =>
                        {
                            // The link is looked up each time the command runs, not when the
                            // command is created, so it reflects the resources present at click
                            // time.
                            var link = Application.Current.TryFindResource("Product.Links.OrspPrivacyPolicy");
                            // A resource that exists but is not a string is handled the same as a
                            // missing one and goes to the error log below.
                            var webAddress = link as string;
                            if (webAddress != null)
                            {
                                try
                                {
                                    // new Uri throws on a malformed or relative address. That
                                    // exception, like a failed launch, is caught below and logged.
                                    ExplorerShell.LaunchUrl(new Uri(webAddress));
                                }
                                catch(Exception ex)
                                {
                                    _logger.Error(ex, "Failed to start default browser or link malformed");
                                }
                            }
                            else
                            {
                                _logger.Error("ORSP Privacy policy link not found or malformed");
                            }
                        });
                }
                return _viewOrspPrivacyPolicy;
            }
        }

        public ICommand ViewPrivacyPolicy
        {
            get
            {
                if (_viewPrivacyPolicy == null)
                {
                    _viewPrivacyPolicy = new Wpf.Commands.RelayCommand(x =>
                        {
                            var link = Application.Current.TryFindResource("Product.Links.PrivacyPolicy");
                            var webAddress = link as string;
                            if (webAddress != null)
                            {
                                try
                                {
                                    ExplorerShell.LaunchUrl(new Uri(webAddress));
                                }
                                catch (Exception ex)
                                {
                                    _logger.Error(ex, "Failed to start default browser or link malformed");
                                }
                            }
                            else
                            {
                                _logger.Error("Privacy policy link not found or malformed");
                            }
                        });
                }
                return _viewPrivacyPolicy;
            }
        }

        /// <summary>
        /// Unlike the other settings models, this class has no group name; each property gives its
        /// full key and its own Listen flag.
        /// </summary>
        public class PrivacySettingsModel : SettingsModel
        {
            public PrivacySettingsModel(ISettings settings)
                : base(settings)
            {
            }

            [SettingName("windows.datapipeline.consent.product_improvement", Listen = true)]
            public bool ProductImprovement
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue<bool>(value); }
            }

            [SettingName("windows.orsp.metadata_upstream.enabled", Listen = true)]
            public bool UpstreamEnabled
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue<bool>(value); }
            }
        }

        /// <summary>
        /// Inverts the "hide" resource and never returns null. A missing resource gives true, and a
        /// boxed false gives true. A boxed true gives false, and so does any non-bool value such as
        /// the string "False", because Equals also compares types.
        /// </summary>
        public bool? IsShowPrivacySettingsSendUsageData
        {
            get
            {
                object value = Application.Current.TryFindResource("Settings.PrivacyView.HidePrivacySettingsSendUsageData");
                if (value != null)
                    return Equals(value, false);
                else
                    return true;
            }
        }
    }
}
