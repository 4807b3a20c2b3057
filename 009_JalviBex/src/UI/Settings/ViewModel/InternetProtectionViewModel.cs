using JalviBex.Settings.Gui;
using JalviBex.Settings.Model;
using JalviBex.Tools;
using JalviBex.UI.Settings.Model;
using NLog;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using JalviBex.Api;

namespace JalviBex.UI.Settings.ViewModel
{
    /// <summary>
    /// View Model for the Internet Protection Settings.
    /// This is where we also handles settings for the Browsing Protection
    /// It is default based on settings found in settings.db.
    /// </summary>
    class InternetProtectionViewModel
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        public InternetProtectionViewModel(ISettings systemSettings)
        {
            // Both models read from the same settings store, so changes made in one are visible
            // through that store to the other.
            BrowsingProtectionSettings = new BrowsingProtectionSettingsModel(systemSettings);
            StatusSettings = new StatusSettingsModel(systemSettings);
        }

        /// <summary>
        /// This class provides access to settings needed for Browsing Protection
        /// </summary>
        [SettingName("windows.browsing_protection", Listen = true)]
        public class BrowsingProtectionSettingsModel : SettingsModel
        {
            public BrowsingProtectionSettingsModel(ISettings settings)
                : base(settings)
            {
            }

            /// <summary>
            /// Note! This was old setting for Browsing protection. It is replaced by "enabled". 
            /// This got to be here as currently there are 2 settings "activated" and "enabled" that 
            /// are used as same. The product will later keep only "enabled"
            /// </summary>
            [SettingName("activated")]
            public bool BrowsingProtectionActivated
            {
                // Old and new keys ("activated" and "enabled") are stored separately; nothing here
                // keeps them in sync.
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue<bool>(value); }
            }

            /// <summary>
            /// This is the "enabled" setting in settings.db for PC security
            /// </summary>
            [SettingName("enabled")]
            public bool BrowsingProtectionEnabled
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue<bool>(value); }
            }

            /// <summary>
            /// This is the "block_suspicious_websites" setting in settings.db for PC security
            /// </summary>
            [SettingName("block_suspicious_websites")]
            public bool BlockSuspicious
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue<bool>(value); }
            }

            /// <summary>
            /// This is the "block_illegal_websites" setting in settings.db for PC security
            /// </summary>
            [SettingName("block_illegal_websites")]
            public bool BlockIllegal
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue<bool>(value); }
            }

            /// <summary>
            /// This is the "show_link_reputations_on_search_results" setting in settings.db for PC security
            /// </summary>
            [SettingName("show_link_reputations_on_search_results")]
            public bool ShowLinkReputations
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue<bool>(value); }
            }

            //keys in setting.db for Banking protection
            /// <summary>
            /// This setting activates banking protection, roughly "activates" the bank icon on task bar
            /// </summary>
            [SettingName("banking_protection.activated")]
            public bool BankingProtectionActivated
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue<bool>(value); }
            }

            /// <summary>
            /// Separate from BankingProtectionActivated; the two keys are read and written
            /// independently.
            /// </summary>
            [SettingName("banking_protection.enabled")]
            public bool BankingProtectionEnabled
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue<bool>(value); }
            }

            [SettingName("banking_protection.allow_all_internet_connections")]
            public bool BankingProtectionAllowAll
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue<bool>(value); }
            }

            /// <summary>
            /// This setting enables/disables Clearing the clipboard after banking session
            /// </summary>
            [SettingName("banking_protection.clear_clipboard_after_banking_session")]
            public bool BankingProtectionClearClipboard
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue<bool>(value); }
            }

            /// <summary>
            /// This setting enables/disables blocking tools used for stealing banking information
            /// </summary>
            [SettingName("banking_protection.block_tools")]
            public bool BankingProtectionBlockTools
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue<bool>(value); }
            }

            /// <summary>
            /// This setting enables/disables blocking of remote access software during an online banking session
            /// </summary>
            [SettingName("banking_protection.block_remote_access")]
            public bool BankingProtectionBlockRemoteAccess
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue<bool>(value); }
            }
        }

        public BrowsingProtectionSettingsModel BrowsingProtectionSettings { get; private set; }

        public StatusSettingsModel StatusSettings { get; private set; }
        

        /// <summary>
        /// The Open*Store function 
        /// 
        /// </summary>
        private void OpenBrowser(string url, string path, string message)
        {
            //Check if we have url, if not fallback
            if(string.IsNullOrEmpty(path))
            {
                var dialog = new ErrorDialog();
                dialog.Message = message;
                dialog.ShowDialog();
                return;
            }

            // The store URL is passed as the argument to the browser command read from the
            // registry, with the current directory as working folder.
            if (!ExplorerShell.LaunchExecutable(path, url, Environment.CurrentDirectory, "open"))
            {
                _logger.Error("Error launching '" + path + "' '" + url + "'");
            }
        }

        public ICommand CopyToClipboard
        {
            get
            {
                // A new command is built on every get, so bindings that read this property more
                // than once get different instances.
                return new Wpf.Commands.RelayCommand(url =>
                {
                    try
                    {
                        // The clipboard can be locked by another process, which shows up as
                        // COMException; it is logged and the copy is dropped.
                        Clipboard.SetText(url.ToString());
                    }
                    catch(COMException ex)
                    {
                        _logger.Warn("Failed to set clipboard text: " + ex.Message);
                    }
                });
            }
        }


        public ICommand OpenChromeStoreCommand
        {
            get
            {
                // Browsers.Chrome.Path searches the registry again on every execution, so a
                // browser installed while the page is open is still found.
                return new Wpf.Commands.RelayCommand(url =>
                        OpenBrowser((string)url,
                                    Browsers.Chrome.Path,
                                    Application.Current.TryFindResource(
                                            "Settings.BrowserExtensions.ChromeNotFoundDialog.Description") as
                                    string ?? "►Settings.BrowserExtensions.ChromeNotFoundDialog.Description")
                );
            }
        }

        public ICommand OpenEdgeStoreCommand
        {
            get
            {
                return new Wpf.Commands.RelayCommand(url =>
                        OpenBrowser((string)url,
                                    Browsers.Edge.Path,
                            Application.Current.TryFindResource(
                                            "Settings.BrowserExtensions.EdgeNotFoundDialog.Description") as
                                    string ?? "►Settings.BrowserExtensions.EdgeNotFoundDialog.Description")
                );
            }
        }

        public ICommand OpenFirefoxStoreCommand
        {
            get
            {
                return new Wpf.Commands.RelayCommand(url =>
                        OpenBrowser((string)url,
                                    Browsers.Firefox.Path,
                            Application.Current.TryFindResource(
                                            "Settings.BrowserExtensions.FirefoxNotFoundDialog.Description") as
                                    string ?? "►Settings.BrowserExtensions.FirefoxNotFoundDialog.Description")
                );
            }
        }

        public bool? ClearClipboardActivated
        {
            get
            {
                // Null when the resource is missing or is not a bool, so bindings can tell "not
                // configured" apart from false.
                return Application.Current.TryFindResource("Settings.Banking.ClearClipboard.Activated") as bool?;
            }
        }

        public bool? BlockRemoteAccessActivated
        {
            get
            {
                return Application.Current.TryFindResource("Settings.Banking.BlockRemoteAccess.Activated") as bool?;
            }
        }
    }


    /// <summary>
    /// Looks up browsers by the display name stored as the default value of their StartMenuInternet
    /// registry key.
    /// </summary>
    static class Browsers
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        public static BrowserInfo Chrome { get { return GetBrowser("Google Chrome"); } }
        public static BrowserInfo Edge { get { return GetBrowser("Microsoft Edge"); } }
        public static BrowserInfo Firefox { get { return GetBrowser("Mozilla Firefox"); } }

        private static BrowserInfo GetBrowser(string name)
        {
            var browserInfo = new BrowserInfo();
            // Machine-wide registrations win; the logged-in user's hive is searched only when HKLM
            // has no match.
            browserInfo.Path = GetBrowserPathFromRegistry(Microsoft.Win32.Registry.LocalMachine, name);

            //if not defined in HKLM, try loading for the logged in user
            if (browserInfo.Path == null)
            {
                // Uses the logged-in user's hive under HKEY_USERS rather than CurrentUser, which
                // may belong to another account when running elevated or as a service.
                using (var loggedInUserRegistryKey = GetLoggedInUserRegistryKey())
                {
                    if (loggedInUserRegistryKey != null)
                    {
                        _logger.Debug("Global browser '" + name + "' not found, trying to find one for logged in user");
                        browserInfo.Path = GetBrowserPathFromRegistry(loggedInUserRegistryKey, name);
                    }
                    else
                    {
                        _logger.Warn("Logged in user registry key not found");
                    }
                }
            }

            _logger.Debug(string.Format("Browser path for '{0}' found = {1}", name, browserInfo.Path != null));
            return browserInfo;
        }


        /// <summary>
        /// Opens HKEY_USERS HKEY subkey of logged in user
        /// </summary>
        /// <returns>Registry key or null if failed to get logged in user</returns>
        private static Microsoft.Win32.RegistryKey GetLoggedInUserRegistryKey()
        {
            // The output argument is assigned by the call either way; only the return value
            // decides whether the hive is opened.
            string userSid = string.Empty;
            if(User.TryGetLoggedInUserSid(out userSid))
            {
                // Returns null if the hive for this SID is not loaded, which the caller treats the
                // same as an unknown user.
                return Microsoft.Win32.Registry.Users.OpenSubKey(userSid);
            }

            return null;
        }

        /// <summary>
        /// Retrieves browser path from registry
        /// </summary>
        /// <param name="key">Use Registry.LocalMachine,Registry.CurrentUser or USER HKEY as root key</param>
        /// <param name="name">Name of the browser</param>
        private static string GetBrowserPathFromRegistry(Microsoft.Win32.RegistryKey key, string name)
        {
            //browsers are located under a few different keys
            string[] startMenuInternetPaths = new string[]
                {"SOFTWARE\\Clients\\StartMenuInternet",
                "SOFTWARE\\WOW6432Node\\Clients\\StartMenuInternet",
                };

            //Find 'Default' value for key matching 'name'
            foreach (var startMenuInternetPath in startMenuInternetPaths)
            {
                // The 64-bit key is searched before WOW6432Node; the first non-empty command found
                // is returned.
                using (var allBrowsersRegistryKey = key.OpenSubKey(startMenuInternetPath))
                {
                    if (allBrowsersRegistryKey != null)
                    {
                        var path = GetBrowserPathFromAllBrowsersKey(allBrowsersRegistryKey, name);
                        if (!string.IsNullOrEmpty(path))
                        {
                            return path;
                        }
                    }
                }
            }

            return null;
        }

        private static string GetBrowserPathFromAllBrowsersKey(Microsoft.Win32.RegistryKey allBrowsersKey, string name)
        {
            string[] allBrowserNames = allBrowsersKey.GetSubKeyNames();
            if (allBrowserNames != null)
            {
                foreach (var browserName in allBrowserNames)
                {
                    using (var browserKey = allBrowsersKey.OpenSubKey(browserName))
                    {
                        // Match is exact and case-sensitive against the default value; a subkey
                        // with no default value compares as an empty string.
                        if (browserKey?.GetValue(null, "").ToString() == name)
                        {
                            using (var commandKey = browserKey?.OpenSubKey("shell\\open\\command"))
                            {
                                if (commandKey != null)
                                {
                                    // Returns the raw command line from shell\open\command, which
                                    // may include quotes or arguments, and is used as the
                                    // executable path.
                                    return commandKey.GetValue(null, "").ToString();
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }        
    }
}
