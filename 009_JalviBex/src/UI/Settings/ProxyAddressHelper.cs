/*
 * Builds a proxy address string of the form scheme, optional "user:password@", then host and
 * optional ":port" from separate settings fields, and splits such a string back into those fields.
 * The scheme is cut from the host and later added back through UriHelper. User name and password
 * are percent-escaped on the way in and unescaped on the way out, and the password is held as a
 * SecureString on both sides.
 */
using JalviBex.Tools;
using System;
using System.Linq;
using System.Security;
using System.Diagnostics.CodeAnalysis;

namespace JalviBex.UI.Settings
{
    public static class ProxyAddressHelper
    {
        /// <summary>
        /// The master part is required. If the slave part is empty, the master alone (or empty
        /// text) is returned. If the master is empty, the result is empty even when a slave exists.
        /// For example, ("@", "proxy:8080", "u:p", false) gives "u:p@proxy:8080".
        /// </summary>
        private static string JoinStrings(string separator, string master, string slave, bool slaveToEnd = true)
        {
            if (String.IsNullOrEmpty(slave))
            {
                return (String.IsNullOrEmpty(master)) ? String.Empty : master;
            }
            else
            {
                if (String.IsNullOrEmpty(master))
                {
                    return String.Empty;
                }
                else
                {
                    return (slaveToEnd)
                        ? String.Join(separator, new string[] { master, slave })
                        : String.Join(separator, new string[] { slave, master });
                }
            }
        }

        /// <summary>
        /// An empty host is accepted because the proxy is optional. Otherwise the scheme is removed
        /// and Uri.CheckHostName must recognize the remainder as a DNS name or an IP address.
        /// </summary>
        public static bool IsHostNameCorrect(string host)
        {
            if (String.IsNullOrEmpty(host)) { return true; }

            string hostAddress;
            string schemeName;
            hostAddress = UriHelper.CutAddressScheme(host, out schemeName);

            if (String.IsNullOrEmpty(hostAddress)) { return false; }

            var isCorrect = Uri.CheckHostName(hostAddress);
            return !(isCorrect == UriHostNameType.Unknown);
        }

        /// <summary>
        /// An empty host gives an empty address even if port or credentials are filled in.
        /// </summary>
        public static string FormProxyAddress(string host, string port, string userName, SecureString password)
        {
            if (String.IsNullOrEmpty(host))
            {
                return "";
            }

            string hostAddress;
            string schemeName;
            hostAddress = UriHelper.CutAddressScheme(host, out schemeName);

            // A port without a host is dropped by JoinStrings, and a host without a port stays
            // alone.
            var endpoint = JoinStrings(":", hostAddress, port);
            // The user name is the required part here, so a password with no user name is
            // discarded. For user "a b" and password "p", this gives "a%20b:p".
            var credentials = JoinStrings(":", (String.IsNullOrEmpty(userName)) ? null : Uri.EscapeDataString(userName),
                                          (password == null) ? null : Uri.EscapeDataString(SecureStringHelper.Decrypt(password)));

            // Credentials go in front of the endpoint. For host part proxy, port 8080 and the
            // credentials above, the text after the scheme is "a%20b:p@proxy:8080".
            var addr = JoinStrings("@", endpoint, credentials, false);
            if (!String.IsNullOrEmpty(addr))
            {
                // The scheme is added only to a non-empty result, so an address without a host
                // stays empty.
                addr = schemeName + addr;
            }
            return addr;
        }

        /// <summary>
        /// The outputs start empty so the caller always receives assigned values. Any exception
        /// from parsing or unescaping makes the method return false, and outputs assigned before
        /// the exception keep those values.
        /// </summary>
        public static bool ParseProxyAddress(string proxyAddress, out string host, out string port, out string userName, out SecureString password)
        {
            host = "";
            port = "";
            userName = "";
            password = new SecureString();
            try
            {
                string addressScheme, addressHost, addressPort, addressUserName, addressPassword;
                UriHelper.ParseAddress(proxyAddress, out addressScheme, out addressHost, out addressPort, out addressUserName, out addressPassword);

                // The scheme is kept on the front of the host, which matches the host text that
                // FormProxyAddress accepts.
                host = (String.IsNullOrEmpty(addressScheme) ? "" : addressScheme) + addressHost;
                port = addressPort;
                if (!String.IsNullOrEmpty(addressUserName))
                {
                    userName = Uri.UnescapeDataString(addressUserName);
                    // The password is read only when a user name is present, in line with
                    // FormProxyAddress.
                    password = SecureStringHelper.Encrypt(Uri.UnescapeDataString(addressPassword));
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
