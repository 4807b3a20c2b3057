using System;
using JalviBex.OneClient;
using NLog;

namespace JalviBex.Api
{
    public enum OneClientProductUpdateResponse
    {
        Ok = 0,
        Defer = 1
    }

    /// <summary>
    /// Answers the client service when it is about to install a product update: Ok lets it
    /// proceed, Defer postpones it. Listening failures are logged, never thrown.
    /// </summary>
    public class ProductUpdateListener : IDisposable
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly string _appName;
        private readonly Func<DateTime, OneClientProductUpdateResponse> _handler;
        /// <summary>
        /// Kept in a field so native code can call it for as long as the listener is registered.
        /// </summary>
        private readonly OneClientDll.ProductUpdateCallback _callback;
        private OneClientDll _dll;
        private IntPtr _handle;

        public ProductUpdateListener(string appName, Func<DateTime, OneClientProductUpdateResponse> handler = null)
        {
            _appName = appName;
            _handler = handler;
            _callback = OnNativeNotification;
        }

        public void StartListening()
        {
            if (_dll != null)
            {
                return;
            }

            try
            {
                _dll = new OneClientDll();
                OneClientErrorCode code = _dll.Open(Resolvers.CurrentNamespace, out _handle);
                if (code == OneClientErrorCode.SUCCESS)
                {
                    code = _dll.RegisterUpdateListener(_handle, _appName, _callback, IntPtr.Zero);
                }

                if (code != OneClientErrorCode.SUCCESS)
                {
                    _logger.Error($"Failed to listen for product updates: {code}");
                    Release(false);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to listen for product updates");
                Release(false);
            }
        }

        /// <summary>
        /// Answers for an update due at the given local time; the base asks the handler, else Ok.
        /// </summary>
        protected virtual OneClientProductUpdateResponse OnProductUpdateNotification(DateTime latestTimeOfProductUpdate)
        {
            return _handler?.Invoke(latestTimeOfProductUpdate) ?? OneClientProductUpdateResponse.Ok;
        }

        public void Dispose()
        {
            Release(true);
        }

        private int OnNativeNotification(long unixSeconds, IntPtr context)
        {
            try
            {
                DateTime time = DateTimeOffset.FromUnixTimeSeconds(unixSeconds).LocalDateTime;
                return (int) OnProductUpdateNotification(time);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Product update notification failed");
                return (int) OneClientProductUpdateResponse.Ok;
            }
        }

        private void Release(bool unregister)
        {
            if (_dll == null)
            {
                return;
            }

            if (_handle != IntPtr.Zero)
            {
                if (unregister)
                {
                    _dll.UnregisterUpdateListener(_handle);
                }

                _dll.Close(_handle);
                _handle = IntPtr.Zero;
            }

            _dll.Dispose();
            _dll = null;
        }
    }
}
