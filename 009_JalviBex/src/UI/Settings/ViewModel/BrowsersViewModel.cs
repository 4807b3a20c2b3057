/*
 * Finds a browser's launch command in the Windows registry by matching its display name. Each
 * property read runs a fresh search, with no caching. The search checks the machine-wide hive
 * first. Only if that finds nothing does it try the logged-in user's hive, opened under HKEY_USERS
 * by SID. In each hive, the native StartMenuInternet key comes before the WOW6432Node one, and the
 * first non-empty command found wins.
 */
using System;
using Microsoft.Win32;
using JalviBex.UI.Settings.Model;
using NLog;

namespace JalviBex.UI.Settings.ViewModel
{
    class BrowsersViewModel
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        public BrowserInfo Chrome { get { return GetBrowser("Google Chrome"); } }

        public BrowserInfo Edge { get { return GetBrowser("Microsoft Edge"); } }

        public BrowserInfo Firefox { get { return GetBrowser("Mozilla Firefox"); } }

        private BrowserInfo GetBrowser(string name)
        {
            var browserInfo = new BrowserInfo();
            // A null Path means no match anywhere, and callers receive that null inside a
            // BrowserInfo.
            browserInfo.Path = GetBrowserPathFromRegistry(Registry.LocalMachine, name);

            if (browserInfo.Path == null)
            {
                // A using block accepts a null key, so the null check inside it still runs and
                // disposes nothing.
                using (RegistryKey loggedInUserKey = GetLoggedInUserRegistryKey())
                {
                    if (loggedInUserKey != null)
                    {
                        _logger.Debug("Global browser '" + name + "' not found, trying to find one for logged in user");
                        browserInfo.Path = GetBrowserPathFromRegistry(loggedInUserKey, name);
                    }
                    else
                    {
                        _logger.Warn("Logged in user registry key not found");
                    }
                }
            }

            // Only whether a path was found is logged, not the path itself.
            _logger.Debug(String.Format("Browser path for '{0}' found = {1}", name, browserInfo.Path != null));
            return browserInfo;
        }

        private RegistryKey GetLoggedInUserRegistryKey()
        {
            string sid = String.Empty;
            // If no SID is obtained, null is returned and the caller logs a warning.
            if (JalviBex.Tools.User.TryGetLoggedInUserSid(out sid))
            {
                return Registry.Users.OpenSubKey(sid);
            }
            else
            {
                return null;
            }
        }

        private string GetBrowserPathFromRegistry(RegistryKey key, string name)
        {
            string[] strList = new string[] { @"SOFTWARE\Clients\StartMenuInternet", @"SOFTWARE\WOW6432Node\Clients\StartMenuInternet" };

            foreach (var item in strList)
            {
                using (RegistryKey subKey = key.OpenSubKey(item))
                {
                    if (subKey != null)
                    {
                        // An empty result counts as not found, so the search moves on to the next
                        // key.
                        string result = GetBrowserPathFromAllBrowsersKey(subKey, name);

                        if (!String.IsNullOrEmpty(result))
                        {
                            return result;
                        }
                    }
                }
            }

            //if nothing is found
            return null;
        }

        private string GetBrowserPathFromAllBrowsersKey(RegistryKey allBrowsersKey, string name)
        {
            String[] names = allBrowsersKey.GetSubKeyNames();

            if (names != null)
            {
                foreach (String nameKey in names)
                {
                    using (RegistryKey browserKey = allBrowsersKey.OpenSubKey(nameKey))
                    {
                        // The match is an exact, case-sensitive comparison with the subkey's
                        // default value; a missing default becomes "".
                        if (browserKey?.GetValue(null, "").ToString() == name)
                        {
                            using (RegistryKey browserPath = browserKey?.OpenSubKey(@"shell\open\command"))
                            {
                                if (browserPath != null)
                                    return browserPath.GetValue(null, "").ToString();
                            }
                        }
                    }
                }
            }

            // value not found
            return null;
        }

    }
}
