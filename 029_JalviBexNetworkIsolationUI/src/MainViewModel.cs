/*
 * Main window view model: wraps the system settings in a nested settings model that exposes the
 * network isolation flag and message through INetworkIsolation. Disposing the view model also
 * disposes that model.
 */
using System;
using System.ComponentModel;

using JalviBex.Api;
using JalviBex.Settings.Model;

namespace JalviBex.NetworkIsolationUI {
    internal sealed class MainViewModel : IDisposable {
        public MainViewModel(ISettings systemSettings) {
            NetworkIsolation = new NetworkIsolationModel(systemSettings);
        }

        public INetworkIsolation NetworkIsolation { get; private set; }

        public void Dispose() {
            (this.NetworkIsolation as IDisposable)?.Dispose();
        }

        private class NetworkIsolationModel : SettingsModel, INetworkIsolation {
            /// <summary>
            /// Both settings are declared with Listen = true, but only Message declares a default,
            /// an empty string.
            /// </summary>
            [SettingName("status.windows.firewall.network_isolation.enabled", Listen = true)]
            public bool Enabled { get { return GetPropertySettingValue<bool>(); } }

            [SettingName("windows.firewall.network_isolation.message", Listen = true), DefaultValue("")]
            public string Message { get { return GetPropertySettingValue<string>(); } }

            public NetworkIsolationModel(ISettings settings) : base(settings) { }
        }
    }
}
