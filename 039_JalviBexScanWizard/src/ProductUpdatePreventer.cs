/*
 * Defers product updates while a scan runs. Each update notification is answered with Defer while
 * Prevent is set and with Ok otherwise. OnScanProgress, fed with scan progress events, clears
 * Prevent on Done or Error. Prevent starts true, so updates are deferred before any progress
 * arrives.
 */
using System;
using JalviBex.Api;

namespace JalviBex.ScanWizard {
    public class ProductUpdatePreventer : ProductUpdateListener {
        public ProductUpdatePreventer() : base("JalviBex.ScanWizard") { }

        /// <summary>
        /// Volatile, so a write from the progress handler is seen by the notification callback
        /// without locking.
        /// </summary>
        private volatile bool _prevent = true;
        public bool Prevent
        {
            get
            {
                return _prevent;
            }
            set
            {
                _prevent = value;
            }
        }

        public void OnScanProgress(Object sender, ScanApiProgressEventArgs e) {
            if (e == null) {
                throw new ArgumentNullException(nameof(e));
            }
            // Any progress event other than Done or Error turns deferral back on, so a new
            // scan blocks updates again.
            switch (e.Type) {
                case ScanProgressEventType.Done:
                case ScanProgressEventType.Error:
                    Prevent = false;
                    break;
                default:
                    Prevent = true;
                    break;
            }
        }

        protected override OneClientProductUpdateResponse OnProductUpdateNotification(DateTime latestTimeOfProductUpdate) {
            return Prevent ? OneClientProductUpdateResponse.Defer : OneClientProductUpdateResponse.Ok;
        }
    }
}
