/*
 * A main-window view model that reports RADAR state from two settings, the enabled flag and the
 * stored main status. CurrentStatus combines them into one RadarProductStatus, and StatusSeverity
 * and IsProtectionTurnedOn are both derived from that value. The handler for either setting raises
 * change notifications for CurrentStatus and StatusSeverity. Read failures are logged and become
 * Unknown instead of reaching the UI as exceptions. One detailed-status tile built from the same
 * settings is added to the inherited Statuses list.
 */
using JalviBex.Api;
using JalviBex.UI.Main.Corporate.ViewModel.Status;
using JalviBex.Wpf.Commands;
using System;
using System.Collections.Generic;

namespace JalviBex.UI.Main.Corporate.ViewModel
{
    #region viewmodel

    internal sealed class RadarMainWindowViewModel : BaseMainWindowViewModel, IMainWindowData, IDisposable
    {
        public RadarMainWindowViewModel(ISettings settings)
            : base(settings)
        {
            // Both subscriptions share one handler because either setting can change
            // CurrentStatus. The handler ignores the setting name.
            SubscribeForSettingChanges(RadarCosmosNames.MainStatus, StatusChangedHandler);
            SubscribeForSettingChanges(RadarCosmosNames.EnabledSetting, StatusChangedHandler);

            Statuses.Add(new RadarDetailedStatusInfo(settings));
        }

        #region properties

        public override bool IsDefaultContext
        {
            get { return false; }
        }

        /// <summary>
        /// A missing or unreadable Enabled gives Unknown. An explicit false gives NotScanned,
        /// whatever the stored main status is. Only true defers to MainStatus.
        /// </summary>
        public override object CurrentStatus
        {
            get
            {
                bool? enabled = Enabled;
                if (!enabled.HasValue)
                {
                    return RadarProductStatus.Unknown;
                }

                return enabled == false ? RadarProductStatus.NotScanned : MainStatus;
            }
        }

        /// <summary>
        /// The severity of CurrentStatus is looked up in _severityMap. For example, Enabled false
        /// gives NotScanned, which maps to Information.
        /// </summary>
        public override StatusSeverity StatusSeverity => _severityMap[(RadarProductStatus)CurrentStatus];

        public override bool? IsProtectionTurnedOn
        {
            get
            {
                // An explicitly disabled feature is reported as off before the status is examined.
                // A null Enabled falls through to Unknown below, which also yields false.
                if (Enabled == false)
                {
                    return false;
                }

                RadarProductStatus status = (RadarProductStatus)CurrentStatus;
                // NotScanned here can only come from the stored main status, because a disabled
                // feature has already returned false.
                return status is RadarProductStatus.Ok or RadarProductStatus.Scanning or RadarProductStatus.NotScanned;
            }
        }

        private RadarProductStatus MainStatus
        {
            get
            {
                try
                {
                    // NotScanned is the default passed to GetValue. Any exception from the read is
                    // logged and reported as Unknown instead.
                    return Settings.GetValue(RadarCosmosNames.MainStatus, RadarProductStatus.NotScanned);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Failed to get RADAR main status");
                    return RadarProductStatus.Unknown;
                }
            }
        }

        private bool? Enabled
        {
            get
            {
                bool? enabled = null;
                try
                {
                    // Passing null as the default keeps "no value" distinct from false, and
                    // CurrentStatus turns null into Unknown.
                    enabled = Settings.GetValue<bool?>(RadarCosmosNames.EnabledSetting, null);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Failed to get RADAR enabled setting");
                    enabled = null;
                }

                return enabled;
            }
        }

        #endregion

        #region Private

        private void StatusChangedHandler(string settingName)
        {
            RaisePropertyChanged("CurrentStatus");
            RaisePropertyChanged("StatusSeverity");
        }

        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// This is the lookup table for StatusSeverity. Ok and Scanning count as Success, Error as
        /// Attention, and Unknown and NotScanned as Information.
        /// </summary>
        private readonly Dictionary<RadarProductStatus, StatusSeverity> _severityMap = new()
        {
            { RadarProductStatus.Unknown, StatusSeverity.Information },
            { RadarProductStatus.Ok, StatusSeverity.Success },
            { RadarProductStatus.Scanning, StatusSeverity.Success },
            { RadarProductStatus.NotScanned, StatusSeverity.Information },
            { RadarProductStatus.Disabled, StatusSeverity.Unknown },
            { RadarProductStatus.Error, StatusSeverity.Attention },
        };

        #endregion
    }

    #endregion
}
