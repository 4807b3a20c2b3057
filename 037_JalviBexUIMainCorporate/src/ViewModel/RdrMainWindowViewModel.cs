/*
 * A main-window view model that summarizes four status tiles instead of reading settings itself.
 * It listens to PropertyChanged on each tile and re-raises CurrentStatus and StatusSeverity, both
 * taken from the tile chosen by MainItem. Dispose detaches those handlers before the base class
 * disposes.
 */
using JalviBex.Api;
using JalviBex.UI.Main.Corporate.ViewModel.Status;
using JalviBex.Wpf.Commands;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace JalviBex.UI.Main.Corporate.ViewModel
{
    #region viewmodel

    internal sealed class RdrMainWindowViewModel : BaseMainWindowViewModel, IMainWindowData, IDisposable
    {
        public RdrMainWindowViewModel(ISettings settings)
            : base(settings)
        {
            // Order matters here: the first entry seeds MainItem and keeps the pick when
            // severities tie.
            Statuses.Add(new NetworkIsolationStatusInfo(settings, false));
            Statuses.Add(new RdrSensorStatusInfo(settings));
            Statuses.Add(new RdrLicenseStatusInfo(settings));
            Statuses.Add(new RadarStatusInfo(settings));

            // Each handler added here is removed again in Dispose, over the same Statuses list.
            foreach (var i in Statuses)
            {
                i.PropertyChanged += StatusChanged;
            }
        }

        private void StatusChanged(object sender, PropertyChangedEventArgs args)
        {
            RaisePropertyChanged("CurrentStatus");
            RaisePropertyChanged("StatusSeverity");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var i in Statuses)
                {
                    i.PropertyChanged -= StatusChanged;
                }
            }

            base.Dispose(disposing);
        }

        #region properties

        public override bool IsDefaultContext
        {
            get { return false; }
        }

        /// <summary>
        /// This is always true, independent of what the tiles report.
        /// </summary>
        public override bool? IsProtectionTurnedOn
        {
            get { return true; }
        }

        public override object CurrentStatus
        {
            get { return MainItem?.MainStatus; }
        }

        public override StatusSeverity StatusSeverity => MainItem == null ? StatusSeverity.Unknown : MainItem.Severity;

        /// <summary>
        /// The fold starts from Statuses[0] even if that tile is hidden or has no MainStatus. A
        /// later tile replaces the pick only if it is visible, has a MainStatus and has a strictly
        /// higher Severity value, so with equal severities the earlier tile stays.
        /// </summary>
        private StatusInfo MainItem => Statuses.Aggregate(Statuses[0], (result, item) => item.Severity > result.Severity && item.Visibility == Visibility.Visible && item.MainStatus != null ? item : result);

        #endregion
    }

    #endregion
}
