/*
 * Gives the privacy page its data and actions. A nested settings model exposes two consent flags
 * stored under full setting names. Two commands each look up a link in the application resources
 * and open it through ExplorerShell.LaunchUrl. Both commands are created on first access and
 * cached, and each logs failures instead of throwing.
 */
using JalviBex.Api;
using JalviBex.Settings.Model;
using NLog;
using System;
using System.Windows.Input;

namespace JalviBex.Settings.Gui.ViewModel
{
    class PrivacyViewModel : PropertyNotifyBase
    {
        /// <summary>
        /// Cached so bindings reading the property repeatedly get the same command instance.
        /// </summary>
        private ICommand _viewOrspPrivacyPolicy;
        private ICommand _viewPrivacyPolicy;

        private static Logger _logger = LogManager.GetCurrentClassLogger();

        public PrivacyViewModel(ISettings systemSettings)
        {
            PrivacySettings = new PrivacySettingsModel(systemSettings);
        }

        public PrivacySettingsModel PrivacySettings { get; private set; }

        public ICommand ViewOrspPrivacyPolicy
        {
            get
            {
                // Lazy creation; the lookup and launch happen on each execution, not when the
                // command is built.
                if (_viewOrspPrivacyPolicy == null)
                {
                    _viewOrspPrivacyPolicy = new JalviBex.UI.Settings.Commands.RelayCommand(x =>
                    {
                        // The pattern fails for a missing resource or a non-string one, so neither
                        // case reaches LaunchUrl.
                        if (System.Windows.Application.Current.TryFindResource("Product.Links.OrspPrivacyPolicy") is string link)
                        {
                            try
                            {
                                JalviBex.Tools.ExplorerShell.LaunchUrl(link);
                            }
                            catch (Exception e)
                            {
                                // Launch errors are logged and swallowed so a click cannot crash
                                // the page.
                                _logger.Error(e, "Failed to start default browser or link malformed");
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
                    _viewPrivacyPolicy = new JalviBex.UI.Settings.Commands.RelayCommand(x =>
                    {
                        // Same flow as the ORSP command, with a different resource key.
                        if (System.Windows.Application.Current.TryFindResource("Product.Links.PrivacyPolicy") is string link)
                        {
                            try
                            {
                                JalviBex.Tools.ExplorerShell.LaunchUrl(link);
                            }
                            catch (Exception e)
                            {
                                _logger.Error(e, "Failed to start default browser or link malformed");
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
        /// Unlike the internet protection model, there is no class-level name here; each property
        /// carries its complete dotted key and its own Listen flag.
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
                set { SetPropertySettingValue(value); }
            }

            [SettingName("windows.orsp.metadata_upstream.enabled", Listen = true)]
            public bool UpstreamEnabled
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }
        }
    }
}
