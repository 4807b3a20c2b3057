/*
 * Creates and reads an X-Transaction header that tags HTTP requests with an id.
 * CreateTransactionId builds a "0000-" prefixed id from eight cryptographically random bytes.
 * AddTransactionId puts such an id on request headers only when none is present, and the two
 * GetTransactionId overloads read it back, either from HttpHeaders or from plain key/value pairs.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;

namespace JalviBex.Tools
{
    public static class HeadersExtensions
    {
        private static string _xtransaction = "X-Transaction";

        public static string             CreateTransactionId()
        {
            // This produces 16 hex character transaction id after a "0000-" prefix, 21 characters in total.
            var bytes = new byte[8];
            using (var rng = RandomNumberGenerator.Create())
            {
                // Bytes are random
                rng.GetBytes(bytes);
            }

            var result = new StringBuilder("0000-", 21);
            foreach (var byteItem in bytes)
            {
                // Each byte gives two lowercase hex digits, so eight bytes yield sixteen
                // characters; for example, 0x0a becomes "0a".
                result.Append($"{byteItem:x2}");
            }

            return result.ToString();
        }

        public static bool AddTransactionId(
            this HttpRequestHeaders headers)
        {
            if (headers == null)
            {
                throw new ArgumentNullException(nameof(headers));
            }

            bool result = false;

            // An existing value is left untouched and false is returned, so callers can tell
            // whether a new id was added.
            if (!headers.Contains(_xtransaction))
            {
                headers.Add(_xtransaction, CreateTransactionId());
                result = true;
            }

            return result;
        }

        public static string GetTransactionId(
            this HttpHeaders headers)
        {
            if (headers == null)
            {
                throw new ArgumentNullException(nameof(headers));
            }

            // When the header holds several values, only the first is returned.
            if (headers.TryGetValues(_xtransaction, out var values))
            {
                var enumerator = values.GetEnumerator();
                enumerator.MoveNext();

                return enumerator.Current;
            }

            return null;
        }

        public static string GetTransactionId(this IEnumerable<KeyValuePair<string, string>> headers)
        {
            if (headers == null)
            {
                throw new ArgumentNullException(nameof(headers));
            }

            // The first pair whose key matches in any letter case wins, and null means the header
            // is absent.
            foreach (var header in headers)
            {
                if (header.Key.Equals(_xtransaction, StringComparison.OrdinalIgnoreCase))
                {
                    return header.Value;
                }
            }

            return null;
        }
    }
}
