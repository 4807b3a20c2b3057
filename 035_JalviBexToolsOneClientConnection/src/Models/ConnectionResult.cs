/*
 * Holds the outcome of one connection check, together with values shaped for display: a proxy
 * string with credentials masked, a visibility for the details text and a one-line title.
 */
using System;
using System.Windows;
using JalviBex.Cosmos.Api;
using JalviBex.Tools;
using JalviBex.Tools.OneClient.ConnectionChecker.HelperAgent;

namespace JalviBex.Tools.OneClient.ConnectionChecker.Models
{
    class ConnectionResult
    {
        public string Server { set; get; }
        public int Port { set; get; }
        public string Proxy { set; get; }
        public string ProxyWithoutCredentials => CredentialsGuard.HideCredentials(Proxy);
        public string User { get; set; }
        public bool Success { set; get; }
        public string ServiceName { get; set; }
        public string Path { get; set; }
        public bool IgnoreCertificateErrors { get; set; }
        public string Details { set; get; }
        /// <summary>
        /// Whitespace-only details also collapse; for example "  " trims to empty and gives
        /// Collapsed.
        /// </summary>
        public Visibility DetailsVisible => Details != null && !String.Equals(Details.Trim(), String.Empty) ? Visibility.Visible : Visibility.Collapsed;

        public string UserFriendlyTitle
        {
            get
            {
                string userServerPort;

                userServerPort = $"{Server}:{Port}";

                // Only an exactly empty Proxy suppresses the suffix; a null Proxy still appends "
                // via ". For example Server "host", Port 443 and Proxy "" give "host:443".
                if (!string.Equals(Proxy,string.Empty))
                {
                    userServerPort += " via " + ProxyWithoutCredentials;
                }
                
                return userServerPort;
            }
        }
    }
}
