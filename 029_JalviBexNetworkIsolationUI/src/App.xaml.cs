/*
 * Runs the UI as a single instance: a second launch asks the running instance to activate and then
 * shuts itself down. The first launch builds the main window over system-scope settings named
 * after the entry assembly. Dispose releases the window first, then the settings connection, then
 * the guard.
 */
using System;
using System.Reflection;
using System.Windows;

using JalviBex.Api;
using JalviBex.Logging;
using JalviBex.Tools;

namespace JalviBex.NetworkIsolationUI {
    public sealed partial class App : Application, IDisposable {
        private SingleInstanceGuard _guard;
        private CosmosApi _systemCosmos;

        private void ApplicationStartup(object sender, StartupEventArgs e) {
            _guard = new SingleInstanceGuard("EB870F60D563415EB286AEF746E2871B");
            if (!_guard.IsFirstInstance) {
                _guard.SendActivateRequest();
                Shutdown();
                return;
            }
            // Only the first instance subscribes, so activate requests from later launches bring
            // its window forward.
            _guard.Activated += ActivatedRequestHandler;
            _systemCosmos = new CosmosApi(CosmosScope.System, Assembly.GetEntryAssembly().GetName().Name);
            MainWindow = new MainWindow(new SettingsApi(_systemCosmos));
            MainWindow.Show();
            MainWindow.Activate();
        }

        private void ActivatedRequestHandler(object sender, EventArgs e) {
            MainWindow?.Activate();
        }

        /// <summary>
        /// The window goes first because its view model reads settings through the connection that
        /// is disposed next.
        /// </summary>
        public void Dispose() {
            (this.MainWindow as IDisposable)?.Dispose();
            this.MainWindow = null;
            if (_systemCosmos != null) {
                _systemCosmos.Dispose();
                _systemCosmos = null;
            }
            if (_guard != null) {
                _guard.Dispose();
                _guard = null;
            }
        }
    }
}
