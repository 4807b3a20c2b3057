using System;

namespace JalviBex.Tools.OneClient.ConnectionChecker
{
    static class UriExtensions
    {
        /// <summary>
        /// Accepts an absolute http or https address; text without a scheme is taken as http.
        /// </summary>
        public static bool TryCreateUri(this string s, out Uri uri)
        {
            uri = null;

            if (string.IsNullOrWhiteSpace(s))
            {
                return false;
            }

            UriHelper.CutAddressScheme(s, out var scheme);
            if (scheme.Length == 0)
            {
                s = "http://" + s;
            }

            if (Uri.TryCreate(s, UriKind.Absolute, out var result)
                && (result.Scheme == Uri.UriSchemeHttp || result.Scheme == Uri.UriSchemeHttps))
            {
                uri = result;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Null sorts first; otherwise the full addresses are compared ordinally.
        /// </summary>
        public static int Compare(Uri a, Uri b)
        {
            if (a == null)
            {
                return b == null ? 0 : -1;
            }

            if (b == null)
            {
                return 1;
            }

            return string.CompareOrdinal(a.AbsoluteUri, b.AbsoluteUri);
        }

        public static string FullString(this Uri uri) => uri.AbsoluteUri;

        /// <summary>
        /// Keeps the user name and shows the password as "***".
        /// </summary>
        public static Uri MaskCredentials(this Uri uri)
        {
            if (uri.UserInfo.IndexOf(':') < 0)
            {
                return uri;
            }

            return new UriBuilder(uri) { Password = "***" }.Uri;
        }
    }
}
