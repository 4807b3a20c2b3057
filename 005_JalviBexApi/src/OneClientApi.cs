using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using JalviBex.OneClient;
using NLog;

namespace JalviBex.Api
{
    public enum OneClientErrorCode
    {
        SUCCESS = 0,
        /// <summary>
        /// The client service library could not be loaded or opened.
        /// </summary>
        Unavailable = 1
    }

    public enum MessageType
    {
    }

    /// <summary>
    /// Requests to the client service of the current namespace. Creating it never throws: when
    /// the library cannot be loaded or opened, every call answers Unavailable.
    /// </summary>
    public sealed class OneClientApi : IDisposable
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// One lock serializes every call with Dispose, so no request runs on a closed handle or an
        /// unloaded library.
        /// </summary>
        private readonly object _lock = new object();
        private OneClientDll _dll;
        private IntPtr _handle;

        public OneClientApi()
        {
            try
            {
                _dll = new OneClientDll();
                // When opening fails, the library is unloaded and _dll stays null, so every later
                // call answers Unavailable.
                OneClientErrorCode code = _dll.Open(Resolvers.CurrentNamespace, out _handle);
                if (code != OneClientErrorCode.SUCCESS)
                {
                    _logger.Error($"Failed to open the client service: {code}");
                    _dll.Dispose();
                    _dll = null;
                }
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown, so creating this object never fails.
                _logger.Error(e, "Failed to load the client service library");
                _dll = null;
            }
        }

        /// <summary>
        /// Asks the client service to check the backend for updates now.
        /// </summary>
        public OneClientErrorCode Synchronize()
        {
            lock (_lock)
            {
                return _dll == null ? OneClientErrorCode.Unavailable : _dll.Synchronize(_handle);
            }
        }

        public Task<KeyGetEventArgs> RetrieveReinstallKeyAsync()
        {
            // Runs on a thread-pool thread. The lock still orders it against Synchronize and
            // Dispose.
            return Task.Run(() =>
            {
                var result = new KeyGetEventArgs();
                lock (_lock)
                {
                    if (_dll == null)
                    {
                        result.Error = OneClientErrorCode.Unavailable;
                        return result;
                    }

                    // The key pointer is checked whatever Error says. A non-zero pointer is
                    // copied, then freed through the library that allocated it.
                    result.Error = _dll.GetReinstallKey(_handle, out IntPtr key);
                    if (key != IntPtr.Zero)
                    {
                        result.ReinstallKey = Marshal.PtrToStringUni(key);
                        _dll.FreeString(key);
                    }
                }

                return result;
            });
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (_dll == null)
                {
                    return;
                }

                // The handle is closed while the library that owns it is still loaded.
                _dll.Close(_handle);
                _handle = IntPtr.Zero;
                _dll.Dispose();
                _dll = null;
            }
        }
    }
}
