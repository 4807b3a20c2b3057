/*
 * Describes one address to check and whether server or client certificate errors and given HTTP
 * status codes are to be ignored. A null code list becomes an empty array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalviBex.Tools.OneClient.ConnectionChecker.Model
{
    class EndPoint : IComparable<EndPoint>
    {
        public EndPoint(Uri uri, bool ignoreServerCertificateErrors = false, bool ignoreClientCertificateErrors = false, IEnumerable<ushort> ignoredHttpCodes = null)
        {
            Uri = uri;
            IgnoreServerCertificateErrors = ignoreServerCertificateErrors;
            IgnoreClientCertificateErrors = ignoreClientCertificateErrors;
            IgnoreHttpCodes = (ignoredHttpCodes ?? Enumerable.Empty<ushort>()).ToArray();
        }

        public Uri Uri { get; }
        public bool IgnoreServerCertificateErrors { get; }
        public bool IgnoreClientCertificateErrors { get; }
        public ushort[] IgnoreHttpCodes { get; }

        /// <summary>
        /// Orders by URI, then puts false before true for IgnoreServerCertificateErrors. The
        /// client-certificate flag and the ignored codes play no part, so endpoints differing only
        /// in those compare as 0.
        /// </summary>
        public int CompareTo(EndPoint other)
        {
            var c = UriExtensions.Compare(Uri, other.Uri);

            if (c == 0)
            {
                if (IgnoreServerCertificateErrors != other.IgnoreServerCertificateErrors) c = IgnoreServerCertificateErrors ? 1 : -1;
            }

            return c;
        }
    }
}
