using System;
using System.Reflection;

namespace JalviBex.Api
{
    /// <summary>
    /// Progress of the update agent, raised on the thread that created this object (through
    /// AutomaticUpdateAgentApi's dispatcher). Creating it throws when the agent cannot be
    /// initialized or registered.
    /// </summary>
    public sealed class AuaApi : IDisposable
    {
        private AutomaticUpdateAgentApi _api;

        public AuaApi()
        {
            _api = new AutomaticUpdateAgentApi();
            try
            {
                // Without a managed entry assembly, this library's own assembly is used instead.
                // Its name is passed both as the module and as the application.
                AssemblyName entry = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName();
                // An assembly without a version is reported with an empty version string.
                string version = entry.Version?.ToString() ?? string.Empty;
                AUAError code = _api.Initialize(entry.Name, version, entry.Name, version);
                if (code == AUAError.Ok)
                {
                    code = _api.RegisterForProgressNotification(OnAgentProgress);
                    if (code != AUAError.Ok)
                    {
                        // Initialize has already succeeded, so it is undone before the throw
                        // below.
                        _api.Uninitialize();
                    }
                }

                if (code != AUAError.Ok)
                {
                    throw new InvalidOperationException(_api.ErrorToString(code));
                }
            }
            catch
            {
                // Any failure, including a throw from Initialize itself, unloads the agent, so no
                // failed construction keeps the library loaded.
                _api.Dispose();
                _api = null;
                throw;
            }
        }

        public event EventHandler<AuaProgressEventArgs> OnProgress;

        public void Dispose()
        {
            // After a first Dispose _api is null, so later calls do nothing.
            if (_api == null)
            {
                return;
            }

            // Teardown runs in reverse order of the constructor: unregister, then uninitialize,
            // then unload.
            _api.UnRegisterForProgressNotification(OnAgentProgress);
            _api.Uninitialize();
            _api.Dispose();
            _api = null;
        }

        private void OnAgentProgress(ProgressEventArgs e)
        {
            OnProgress?.Invoke(this, new AuaProgressEventArgs { Status = e.Status, Progress = e.Progress });
        }
    }

    public class AuaProgressEventArgs : EventArgs
    {
        public AuaCommunicationStatus Status { get; internal set; }
        public int Progress { get; internal set; }
    }
}
