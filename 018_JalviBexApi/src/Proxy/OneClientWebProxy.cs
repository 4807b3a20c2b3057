/*
 * Implements IWebProxy by keeping one ProxyResolver per destination Uri, and all of them share a
 * single native ProxyResolverDll. GetProxy creates and caches the resolver for a destination on
 * first use, under a lock on the map, and then asks it for a proxy. ProxyFailed and ProxySucceeded
 * pass the outcome back to a resolver that already exists, and do nothing for destinations not yet
 * seen. Dispose releases every cached resolver before the shared library wrapper.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace JalviBex.Api.Proxy
{
    /// <summary>
    /// Provides a proxy resolver implementation for uses case of One Client based apps 
    /// </summary>
    public class OneClientWebProxy : IWebProxy, IDisposable
    {
        /// <summary>
        /// Keyed by the exact destination Uri, and guarded by locking on the dictionary itself.
        /// </summary>
        private readonly Dictionary<Uri, ProxyResolver> _map;
        /// <summary>
        /// Passed to each resolver through the internal constructor, so those resolvers leave
        /// _disposeDll false and never dispose it themselves.
        /// </summary>
        private readonly ProxyResolverDll _dll;

        public OneClientWebProxy()
        {
            _map = new Dictionary<Uri, ProxyResolver>();
            _dll = new ProxyResolverDll();
        }


        public bool ProxyFailed(Uri destination)
        {
            bool result = false;
            lock (_map)
            {
                if (_map.TryGetValue(destination, out ProxyResolver resolver))
                {
                    // True only when the native call reports Exhausted.
                    result = resolver.ProxyFailed();
                }
            }
            return result;
        }

        public void ProxySucceeded(Uri destination)
        {
            lock (_map)
            {
                if (_map.TryGetValue(destination, out ProxyResolver resolver))
                {
                    resolver.ProxySucceeded();
                }
            }
        }

        public ICredentials Credentials { get; set; } = null;

        public Uri GetProxy(Uri destination)
        {
            Uri resultProxy;
            lock(_map)
            {
                if (!_map.TryGetValue(destination, out ProxyResolver resolver))
                {
                    resolver = new ProxyResolver(destination, _dll);
                    _map.Add(destination, resolver);
                }
                // The boolean result is ignored, so resultProxy is null whenever the lookup fails
                // or the returned location cannot be parsed as a Uri.
                resolver.TryGetProxy(out resultProxy);
            }

            return resultProxy;
        }

        public bool IsBypassed(Uri host)
        {
            // No host is bypassed, so every request goes through GetProxy.
            return false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (KeyValuePair<Uri, ProxyResolver> pair in _map)
                {
                    pair.Value.Dispose();
                }
                // Released only after the loop, because closing each resolver's session calls
                // CloseSession through this wrapper.
                _dll.Dispose();
            }
        }
    }
}
