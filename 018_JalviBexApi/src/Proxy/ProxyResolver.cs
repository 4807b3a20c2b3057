using JalviBex.OneClient;
using System;

namespace JalviBex.Api.Proxy
{
    public class ProxyResolver: IDisposable
    {
        ProxyResolverDll _dll = null;
        private bool _disposeDll = false;
        bool _disposed = false;

        /// <summary>
        /// This resolver loads its own copy of the library and therefore unloads it on dispose.
        /// </summary>
        public ProxyResolver(Uri destination)
            :this(destination, new ProxyResolverDll())
        {
            _disposeDll = true;
        }

        IntPtr _session = IntPtr.Zero;

        /// <summary>
        /// The shared library passed in stays owned by the caller and is not unloaded here.
        /// </summary>
        internal ProxyResolver(Uri destination, ProxyResolverDll dll)
        {
            string nameSpace = Resolvers.CurrentNamespace;
            // A session cannot be opened without a namespace, so construction stops before any
            // native call.
            if (string.IsNullOrEmpty(nameSpace))
            {
                throw new NotSupportedException("Namespace is empty.");
            }

            _dll = dll ?? throw new ArgumentNullException(nameof(dll));
            _session = _dll.OpenSession(nameSpace);

            if (destination != null)
            {
                SetServer(destination);
            }
        }

        public bool TryGetProxy(out Uri proxy)
        {
            bool result;
            IntPtr pointer;

            // The pointer refers to memory held by the session and is read only while the call
            // still holds it.
            result = (_dll.GetProxy(_session, out pointer) == ProxyResolverError.Success);

            // proxy stays null on any failure and also when the library succeeds with an empty
            // string; that case returns true.
            proxy = null;
            if (result)
            {
                // Do not free proxyLocation, it is not allocated memory but direct pointer
                // to resolver internals
                string location = System.Runtime.InteropServices.Marshal.PtrToStringAuto(pointer);
                if (!string.IsNullOrEmpty(location))
                {
                    try
                    {
                        // there might be a back slash in the user name (automatic proxy credential case)
                        // which Uri constructor would consume as an escaping for the next character
                        // which in the authority part of the uri would be a second part or the domain
                        // eg `@"mydomain\user@server.com` would become `mydomain\tuser@server.com`
                        // The backslash is escaped here, which makes it double escaped by Uri
                        int domainSeparatorIndex = location.IndexOf('\\');
                        if (domainSeparatorIndex != -1)
                        {
                            location = location.Substring(0, domainSeparatorIndex)
                                + Uri.EscapeDataString(@"\")
                                + location.Substring(domainSeparatorIndex + 1);
                        }
                        proxy = new Uri(location);
                    }
                    catch
                    {
                        // A location that Uri cannot parse is reported as failure rather than
                        // thrown.
                        result = false;
                    }
                }
            }
            return result;
        }

        public ProxyResolverError SetServer(Uri uri)
        {
            return _dll.SetServer(_session, uri.ToString());
        }


        public bool ProxyFailed()
        {
            // Only Exhausted counts as true; Success and the other error codes all give false.
            return ((ProxyResolverError)ProxyResolverError.Exhausted ==
                _dll.ProxyFailed(_session)) ? true : false;
        }

        public void ProxySucceeded()
        {
            _dll.ProxySucceeded(_session);
        }

        public void Reset()
        {
            _dll.ProxyReset(_session);
        }

        private void Close()
        {
            _dll.CloseSession(_session);
            _session = IntPtr.Zero;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // The session is closed before any owned library is unloaded, since Close calls
                // into it.
                Close();
                if (_disposeDll)
                {
                    _dll.Dispose();
                }
            }
            _disposed = true;
        }
    }
}
