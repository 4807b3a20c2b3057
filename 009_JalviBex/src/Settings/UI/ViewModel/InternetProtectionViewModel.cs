/*
 * View model for an internet protection settings page. It wraps one settings source in two models,
 * exposes a resource flag for clipboard clearing, and offers a command for installing a browser
 * add-on. The command scans the registry for Firefox: when it finds a path it launches that path
 * with the add-on store link from application resources, and otherwise it shows
 * FirefoxNotInstalledDialog modally. BrowsingProtectionSettingsModel maps bool properties to named
 * settings through SettingName attributes, and reads and writes them through the SettingsModel
 * base class.
 */
using JalviBex.Settings.Gui;
using JalviBex.Settings.Model;
using JalviBex.Tools;
using JalviBex.Wpf.Commands;
using JalviBex.Wpf.Controls;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Input;
using NLog;

namespace JalviBex.Settings.UI.ViewModel
{
    internal class InternetProtectionViewModel
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Holds only the most recent dialog; ShowDialog blocks until it closes.
        /// </summary>
        private FirefoxNotInstalledDialog _dialog;
        private ICommand _installFirefox;

        public InternetProtectionViewModel(JalviBex.Api.ISettings systemSettings)
        {
            // Both models wrap the same ISettings instance.
            BrowsingProtectionSettings = new BrowsingProtectionSettingsModel(systemSettings);
            StatusSettings = new StatusSettingsModel(systemSettings);
        }

        public BrowsingProtectionSettingsModel BrowsingProtectionSettings { get; private set; }
        public StatusSettingsModel StatusSettings { get; private set; }
        /// <summary>
        /// Null when the resource is missing or is not a bool; the nullable type lets a binding
        /// tell that case apart from false.
        /// </summary>
        public bool? ClearClipboardActivated
        {
            get
            {
                return Application.Current.TryFindResource("Settings.Banking.ClearClipboard.Activated") as bool?;
            }
        }
        /// <summary>
        /// Created on first access and reused afterwards. When Firefox is found the registry is
        /// scanned twice, once to test and once to launch; an empty string means nothing was found.
        /// </summary>
        public ICommand InstallFirefox
        {
            get
            {
                if (_installFirefox == null)
                {
                    _installFirefox = new RelayCommand(e =>
                    {
                        if (GetFirefoxFromRegistry() != "")
                        {
                            LaunchXpiFile(GetFirefoxFromRegistry());
                        }
                        else
                        {
                            _dialog = new FirefoxNotInstalledDialog();
                            _dialog.ShowDialog();
                        }
                    });
                }
                return _installFirefox;
            }
        }
        public string GetFirefoxFromRegistry()
        {
            string firefoxFilePath = "";
            // HKLM is opened in the 32-bit, 64-bit and default views in turn, and a match in a
            // later view overwrites an earlier one, so the result is the last match found across
            // all three.
            RegistryView[] views = new RegistryView[] { RegistryView.Registry32, RegistryView.Registry64, RegistryView.Default };
            foreach (RegistryView view in views)
            {
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                {
                    string registeredApplications = @"SOFTWARE\RegisteredApplications";
                    using (RegistryKey registryKey = hklm.OpenSubKey(registeredApplications))
                    {
                        // Any value name starting with "Firefox" counts, so several entries can
                        // match, and each later match replaces firefoxFilePath.
                        foreach (string valueName in registryKey.GetValueNames())
                        {
                            if (valueName.StartsWith("Firefox"))
                            {
                                string firefoxRegInfo = registryKey.GetValue(valueName).ToString();
                                string suffixInFirefoxString = @"\Capabilities";
                                // Only values of the form X\Capabilities are used. The suffix is
                                // swapped to get X\shell\open\command, e.g. A\B\Capabilities
                                // becomes A\B\shell\open\command, and that key's unnamed default
                                // value is read with the empty name.
                                if (firefoxRegInfo.EndsWith(suffixInFirefoxString))
                                {
                                    string firefoxSpecificServer = firefoxRegInfo.Remove(firefoxRegInfo.Length - suffixInFirefoxString.Length) + @"\shell\open\command";
                                    RegistryKey firefoxServerKey = hklm.OpenSubKey(firefoxSpecificServer);
                                    firefoxFilePath = firefoxServerKey.GetValue("").ToString();
                                }
                            }
                        }
                    }
                }
            }
            // An empty string when no view gives a match.
            return firefoxFilePath;
        }
        public void LaunchXpiFile(string firefoxPath)
        {
            // Looks up the store link on each call; the browser path and the link go to
            // ExplorerShell.LaunchExecutable, and both a missing or non-string resource and any
            // launch exception are logged, not thrown back to the command.
            var uriLink = Application.Current.TryFindResource("Ols.Links.MozillaAddOnStore");
            var value = uriLink as string;
            if (value != null)
            {
                try
                {
                    ExplorerShell.LaunchExecutable(firefoxPath, value);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Failed to start firefox or link malformed");
                }
            }
            else
            {
                _logger.Error("Mozilla xpi link not found or malformed");
            }
        }

        /// <summary>
        /// The class-level SettingName carries Listen = true; the properties only name their own
        /// entries. Each getter and setter calls the base helpers with no key, so adding a setting
        /// means adding a property with its own attribute in the same pattern.
        /// </summary>
        [SettingName("windows.browsing_protection", Listen = true)]
        public class BrowsingProtectionSettingsModel : SettingsModel
        {
            public BrowsingProtectionSettingsModel(JalviBex.Api.ISettings settings) : base(settings)
            {
            }

            /// <summary>
            /// activated and enabled are separate settings, and the banking_protection pair below
            /// follows the same split.
            /// </summary>
            [SettingName("activated")]
            public bool BrowsingProtectionActivated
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

            [SettingName("enabled")]
            public bool BrowsingProtectionEnabled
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

            [SettingName("block_suspicious_websites")]
            public bool BlockSuspicious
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

            [SettingName("block_illegal_websites")]
            public bool BlockIllegal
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

            [SettingName("show_link_reputations_on_search_results")]
            public bool ShowLinkReputations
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
            /// The banking protection entries share the banking_protection prefix in their dotted
            /// names.
            /// </summary>
            [SettingName("banking_protection.activated")]
            public bool BankingProtectionActivated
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

            [SettingName("banking_protection.enabled")]
            public bool BankingProtectionEnabled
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

            [SettingName("banking_protection.allow_all_internet_connections")]
            public bool BankingProtectionAllowAll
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

            [SettingName("banking_protection.clear_clipboard_after_banking_session")]
            public bool BankingProtectionClearClipboard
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
            
            [SettingName("banking_protection.block_tools")]
            public bool BankingProtectionBlockTools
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
