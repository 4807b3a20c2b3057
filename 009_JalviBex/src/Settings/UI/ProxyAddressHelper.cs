/*
 * Converts between one proxy address string, [http(s)://][user[:password]@]host[:port], and
 * separate host, port, user name and password fields. FormProxyAddress joins the fields and
 * restores the http or https prefix. ParseProxyAddress splits an address at the last '@' and at
 * colons, putting the password into a SecureString. IsHostNameCorrect checks a host field, and
 * CutProtocolPrefix serves all three.
 */
using System;
using System.Security;

namespace JalviBex.Settings.UI
{
    public static class ProxyAddressHelper
    {
        /// <summary>
        /// Joins master and slave with the separator, placing slave after or before master. A slave
        /// without a master is dropped, so a port without a host, or a password without a user
        /// name, produces an empty string.
        /// </summary>
        private static string JoinStrings(string separator, string master, string slave, bool slaveToEnd = true)
        {
            // No slave string - just return master
            if (string.IsNullOrEmpty(slave))
            {
                return string.IsNullOrEmpty(master) ? string.Empty : master;
            }
            // No master - nothing to join
            if (string.IsNullOrEmpty(master))
            {
                return string.Empty;
            }
            // Make string joined with separator
            return slaveToEnd ? string.Join(separator, master, slave) : string.Join(separator, slave, master);
        }

        private static string CutProtocolPrefix(string address, out string prefix)
        {
            prefix = "";
            string retVal = address;
            if (address.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                address.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                int pos = address.IndexOf("://");
                if (pos > 0)
                {
                    pos += 3;
                    retVal = address.Substring(pos);
                    prefix = address.Substring(0, pos);
                }
            }
            return retVal;
        }

        public static bool IsHostNameCorrect(string host)
        {
            // An empty host field counts as valid.
            if (string.IsNullOrEmpty(host))
            {
                return true;
            }
            string dummy;
            var hostName = CutProtocolPrefix(host, out dummy);
            return !string.IsNullOrEmpty(hostName) && Uri.CheckHostName(hostName) != UriHostNameType.Unknown;
        }

        public static string FormProxyAddress(string host, string port, string userName, SecureString password)
        {
            if (string.IsNullOrEmpty(host))
            {
                return "";
            }

            string protocol;
            var trimmedHost = CutProtocolPrefix(host, out protocol);

            var hostPort = JoinStrings(":", trimmedHost, port);
            // A null password decrypts to "", which leaves just the user name as the credentials.
            var credentials = JoinStrings(":", userName, password.Decrypt());
            // Credentials go in front, so host "proxy", port "3128", user "u" and password "p"
            // give "u:p@proxy:3128", and then the saved prefix is added.
            var proxyAddress = JoinStrings("@", hostPort, credentials, false);
            if (!string.IsNullOrEmpty(proxyAddress))
            {
                proxyAddress = protocol + proxyAddress;
            }
            return proxyAddress;
        }

        public static bool ParseProxyAddress(string proxyAddress, out string host, out string port,
            out string userName, out SecureString password)
        {
            host = "";
            port = "";
            userName = "";
            password = new SecureString();
            string protocol, trimmedAddress = CutProtocolPrefix(proxyAddress, out protocol);

            // The last '@' is used, so an '@' inside the credentials stays in the user part; an
            // '@' at position 0 counts as no credentials.
            var index = trimmedAddress.LastIndexOf('@');
            if (index > 0)
            {
                // Credentials are present
                userName = trimmedAddress.Substring(0, index);
                host = trimmedAddress.Substring(index + 1);
                index = host.LastIndexOf(':');
                if (index > 0)
                {
                    // Port is present
                    port = host.Substring(index + 1);
                    host = host.Substring(0, index);
                }
                // The first ':' separates the user from the password, so a password may itself
                // contain ':'.
                index = userName.IndexOf(':');
                if (index > 0)
                {
                    // Password is present
                    password = userName.Substring(index + 1).Encrypt();
                    userName = userName.Substring(0, index);
                }
            }
            else
            {
                // No Credentials
                index = trimmedAddress.LastIndexOf(':');
                if (index > 0)
                {
                    // Port is present
                    host = trimmedAddress.Substring(0, index);
                    port = trimmedAddress.Substring(index + 1);
                }
                else
                {
                    // No port either
                    host = trimmedAddress;
                }
            }

            // Incorrect address check
            var errorsFound = true;
            // The result is true when the address is accepted. It is false for an empty host, such
            // as "user@", or for a password without a user name. The prefix is added back to host
            // only when the result is true.
            if (string.IsNullOrEmpty(host))
            {
                errorsFound = false;
            }
            else if (string.IsNullOrEmpty(userName) && !password.IsNullOrEmpty())
            {
                errorsFound = false;
            }
            if (errorsFound)
                host = protocol + host;

            return errorsFound;
        }
    }
}
