/*
 * View model for a privacy settings page. It holds two consent settings in PrivacySettingsModel,
 * two commands that pass privacy policy links from application resources to
 * ExplorerShell.LaunchUrl, and a flag that controls whether the usage data option is shown. Both
 * commands are created on first access, look up their link each time they run, and log instead of
 * throwing when the resource is missing or the launch fails.
 */
using System;
using JalviBex.Settings.Model;
using JalviBex.Tools;
using JalviBex.Wpf.Controls;
using System.Windows;
using System.Windows.Input;
using JalviBex.Settings.Gui;
using NLog;
using JalviBex.Wpf.Commands;

namespace JalviBex.Settings.UI.ViewModel
{
    internal class PrivacyViewModel
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Each command field is filled once by its getter and then reused.
        /// </summary>
        private ICommand _viewOrspPrivacyPolicy, _viewPrivacyPolicy;

        public PrivacyViewModel(JalviBex.Api.ISettings systemSettings)
        {
            PrivacySettings = new PrivacySettingsModel(systemSettings);
        }

        public PrivacySettingsModel PrivacySettings { get; private set; }

        public ICommand ViewOrspPrivacyPolicy
        {
            get
            {
                if (_viewOrspPrivacyPolicy == null)
                {
                    _viewOrspPrivacyPolicy = new RelayCommand(x =>   
                    {
                        // The link is read when the command runs, not when it is created, so a
                        // resource that is replaced later is still picked up.
                        var url = Application.Current.TryFindResource("Product.Links.OrspPrivacyPolicy");
                        var value = url as string;
                        if (value != null)
                        {
                            try
                            {
                                ExplorerShell.LaunchUrl(value);
                            }
                            catch (Exception ex)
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
                    _viewPrivacyPolicy = new RelayCommand(x =>   
                    {
                        // Same flow as the ORSP command, with a different resource key and log
                        // message.
                        var url = Application.Current.TryFindResource("Product.Links.PrivacyPolicy");
                        var value = url as string;
                        if (value != null)
                        {
                            try
                            {
                                ExplorerShell.LaunchUrl(value);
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
        /// Inverts the hide resource: a missing resource gives true and a boxed false gives true.
        /// Any other value gives false, including true or a string such as "False", because Equals
        /// compares it with a boxed bool.
        /// </summary>
        public bool? IsShowPrivacySettingsSendUsageData
        {
            get
            {
                var data = Application.Current.TryFindResource("Settings.PrivacyView.HidePrivacySettingsSendUsageData");
                if(data != null)
                    return Equals(data, false);

                return true;
            }
        }

        /// <summary>
        /// Unlike BrowsingProtectionSettingsModel, this class has no class-level SettingName; each
        /// property's attribute carries the full dotted name and Listen = true itself.
        /// </summary>
        public class PrivacySettingsModel : SettingsModel
        {
            public PrivacySettingsModel(JalviBex.Api.ISettings settings): base(settings)
            {
            }

            [SettingName("windows.datapipeline.consent.product_improvement", Listen = true)]
            public bool ProductImprovement
            {
                get
                {
                    return GetPropertySettingValue<bool>();
                }
                set
                {
                    SetPropertySettingValue(value);
                }
            }

            /// <summary>
            /// Stored independently of ProductImprovement, so a user can turn on one consent
            /// without the other.
            /// </summary>
            [SettingName("windows.orsp.metadata_upstream.enabled", Listen = true)]
            public bool UpstreamEnabled
            {
                get
                {
                    return GetPropertySettingValue<bool>();
                }
                set
                {
                    SetPropertySettingValue(value);
                }
            }
	    }
	}
}
