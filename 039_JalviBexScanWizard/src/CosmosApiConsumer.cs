/*
 * Lazily creates one system-scope CosmosApi settings provider per instance and disposes it
 * together with the instance.
 */
using System;
using JalviBex.Api;

namespace JalviBex.ScanWizard
{
    // This class is responsible for using the Cosmos API.
    public class CosmosApiConsumer : IDisposable
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        private ISettingsProvider _settingsProvider = null;
        private bool _disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs once, guarded by _disposed. The provider is disposed only when it implements
        /// IDisposable and only on the explicit Dispose path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if(_settingsProvider != null)
                    {
                        var disposable = _settingsProvider as IDisposable;
                        if (disposable != null)
                        {
                            _logger.Debug("Disposing _settingsProvider");
                            disposable.Dispose();
                        }
                    }
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// The first call fixes the client id: a non-empty clientId is used, otherwise the runtime
        /// type name, e.g. "Excluder" for an Excluder. Later calls return the cached provider and
        /// ignore their argument.
        /// </summary>
        protected virtual ISettingsProvider GetSettingsProvider(string clientId = null)
        {
            if (_settingsProvider == null)
                _settingsProvider = new CosmosApi(CosmosScope.System, string.IsNullOrEmpty(clientId) ? this.GetType().Name : clientId);
            return _settingsProvider;
        }
    }
}
