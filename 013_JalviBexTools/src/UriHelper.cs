using System;

namespace JalviBex.Tools
{
    public static class UriHelper
    {
        public static string CutAddressScheme(string address, out string scheme)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            scheme = "";
            var result = address;
            if (address.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                || address.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                var pos = address.IndexOf("://", StringComparison.OrdinalIgnoreCase);
                if (pos > 0)
                {
                    pos += 3; // skip "://"
                    scheme = address.Substring(0, pos);
                    result = address.Substring(pos);
                }
            }
            return result;
        }

        public static void ParseAddress(string address, out string scheme, out string host, out string port, out string userName, out string password)
        {
            scheme = "";
            host = "";
            port = "";
            userName = "";
            password = "";

            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            var withoutScheme = CutAddressScheme(address, out scheme);            
            var pos = withoutScheme.LastIndexOf('@');
            // An '@' at index 0 is not taken as a separator, so "@h" becomes host "@h".
            if (pos > 0)
            {
                userName = withoutScheme.Substring(0, pos);
                host = withoutScheme.Substring(pos + 1);
                pos = host.LastIndexOf(':');
                if (pos > 0)
                {
                    port = host.Substring(pos + 1);
                    host = host.Substring(0, pos);
                }

                pos = userName.LastIndexOf(':');
                if (pos > 0)
                {
                    password = userName.Substring(pos + 1);
                    userName = userName.Substring(0, pos);
                }
            }
            else
            {
                pos = withoutScheme.LastIndexOf(':');
                if (pos > 0)
                {
                    host = withoutScheme.Substring(0, pos);
                    port = withoutScheme.Substring(pos + 1);
                }
                else
                {
                    host = withoutScheme;
                }
            }

            // Throws for an empty host, as for "u@" or ":80"; input like "h:" gives host "h" with
            // an empty port.
            if (string.IsNullOrEmpty(host))
            {
                throw new Exception("Empty host value");
            }

            if (string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
            {
                throw new Exception("Empty user name");
            }
        }
    }
}
