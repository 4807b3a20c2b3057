/*
 * Pairs a proxy URI with where it came from and gives proxies a sort order.
 */
using System;

namespace JalviBex.Tools.OneClient.ConnectionChecker.Model
{
    class Proxy : IComparable<Proxy>
    {
        public Proxy(Uri uri, ProxySource source)
        {
            Uri = uri;
            Source = source;
        }

        public Uri Uri { get; }
        public ProxySource Source { get; }

        public int CompareTo(Proxy other)
        {
            int ProxySourceOrder(ProxySource proxySource)
            {
                switch (proxySource)
                {
                    case ProxySource.Custom: return 0;
                    case ProxySource.Discovered: return 1;
                    default: return int.MaxValue;
                }
            }

            // Custom ranks 0, Discovered 1 and any other source int.MaxValue, so custom proxies
            // sort first. The ranks are non-negative, so the difference cannot overflow: Custom
            // minus another source is -int.MaxValue. Equal ranks fall back to URI order.
            var c = ProxySourceOrder(Source) - ProxySourceOrder(other.Source);

            if (c == 0)
            {
                return UriExtensions.Compare(Uri, other.Uri);
            }

            return c;
        }
    }
}
