/*
 * Turns the product status and three Guts2 settings into the image, message and visibility of the
 * updates entry. The constructor sets the automation id and subscribes to the enabled flag, last
 * check result and last check time. UpdateStatus reads them fresh through properties and checks in
 * order: hidden when expired, Attention when updates are old, Success when Guts2 is off, Progress
 * when no check time is stored or an update is running, and otherwise the outcome of the last
 * check result.
 */
using JalviBex.Api;
using JalviBex.UI.Main.Corporate.ViewModel;
using NLog;
using System;
using System.Windows;

namespace JalviBex.UI.Main.Corporate.ViewModel.Status
{
    public sealed class UpdatesStatusInfo : ProtectionStatusInfoBase
    {
        /// <summary>
        /// Used only when the last check time cannot be read.
        /// </summary>
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        // Settings: Whether Guts2 is enabled
        private static readonly string _guts2EnabledSettingName = "windows.guts2.enabled";

        // Settings: Result of last Guts2 check (see Guts2CheckResult)
        private static readonly string _lastCheckResultSettingName = "windows.guts2.last_check_result";

        // Settings: Time of last Guts2 update check
        private static readonly string _lastCheckTimeSettingName = "windows.guts2.last_check_time";
        
        private const string _guts2SettingName = "windows.guts2";

        private const string _automationId = "MainUI.StatusDetails.UpdateStatus";

        // Result of last Guts2 statistics and futures check
        public enum Guts2CheckResult
        {
            Undefined = 0,      // Guts2 is probably inactive
            Unknown = -1,       // Setting is not set                  
            /// <summary>
            /// LastCheckResult casts the stored int straight to this enum, so an int with no member
            /// here reaches the default case in UpdateStatus and shows up to date.
            /// </summary>
            Success = 4,
            ConnectionError = 3,
            DiskFull = 5,
            InvalidServer = 6,
            Suspended = 20
        }

        /// <summary>
        /// Keys handed to GetMessage by UpdateStatus.
        /// </summary>
        public enum MessageId
        {
            UpToDate,
            CheckForUpdates,
            WaitingForUpdates,
            ConnectionError,
            DiskFull,
            InvalidServer
        }

        // Names of messages, available here in order to avoid use
        // of string literals for Message property of StatusInformations.
        public static readonly MessageId UpToDate = MessageId.UpToDate;
        public static readonly MessageId CheckForUpdates = MessageId.CheckForUpdates;
        public static readonly MessageId WaitingForUpdates = MessageId.WaitingForUpdates;
        public static readonly MessageId ConnectionError = MessageId.ConnectionError;
        public static readonly MessageId DiskFull = MessageId.DiskFull;
        public static readonly MessageId InvalidServer = MessageId.InvalidServer;

        /// <summary>
        /// Passes settings to the base class; the getters below read values through the inherited
        /// Settings member.
        /// </summary>
        public UpdatesStatusInfo(ISettings settings)
            : base(settings)
        {
            AutomationId = _automationId;
            // Result, time and the enabled flag each trigger a refresh.
            SubscribeForChanges(_guts2EnabledSettingName);
            SubscribeForChanges(_lastCheckResultSettingName);
            SubscribeForChanges(_lastCheckTimeSettingName);
        }

        public bool Guts2Enabled
        {
            get { return Settings.GetValue<bool>(_guts2EnabledSettingName); }
        }

        private Guts2CheckResult LastCheckResult
        {
            // A missing setting defaults to Unknown (-1), which UpdateStatus shows as waiting for
            // updates.
            get { return (Guts2CheckResult)Settings.GetValue(_lastCheckResultSettingName, (int)Guts2CheckResult.Unknown); }
        }

        /// <summary>
        /// Stored check times are seconds after this epoch; a stored 0 gives exactly this value,
        /// which UpdateStatus treats as no check yet.
        /// </summary>
        private static DateTime MinLastCheckTime
        {
            get { return new DateTime(1970, 1, 1); }
        }

        /// <summary>
        /// A stored 86400 gives one day after the epoch. Any exception from the read or the
        /// addition, such as an overflow from a huge value, is logged and gives DateTime.MinValue.
        /// That differs from MinLastCheckTime, so a failed read skips the waiting branch and goes
        /// to the result switch.
        /// </summary>
        private DateTime LastCheckTime
        {
            get
            {
                try
                {
                    return MinLastCheckTime + TimeSpan.FromSeconds(Settings.GetValue<long>(_lastCheckTimeSettingName));
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Cannot rest setting '" + _lastCheckTimeSettingName + "'");
                    return DateTime.MinValue;
                }
            }
        }

        protected override void UpdateStatus()
        {
            // Expired products hide the entry and skip every later check; otherwise Visibility is
            // set back to Visible on each run.
            if (Status == ProductStatus.Expired ||
                Status == ProductStatus.ExpiredAndDisabled)
            {
                Visibility = Visibility.Collapsed;
                return;
            }
            else
            {
                Visibility = Visibility.Visible;
            }
            // Old updates win over all Guts2 checks, so even with Guts2 disabled UpdatesOld shows
            // Attention.
            if (Status == ProductStatus.UpdatesOld ||
                Status == ProductStatus.UpdatesVeryOld)
            {
                Image = AquireImage(StatusImage.Attention);
                Message = GetMessage(CheckForUpdates);
            }
            else if (!Guts2Enabled)
            {
                // With Guts2 off, the stored result and time are ignored.
                Image = AquireImage(StatusImage.Success);
                Message = GetMessage(UpToDate);
            }
            else if (LastCheckTime == MinLastCheckTime || 
                     Status == ProductStatus.Updating)
            {
                // Reached when Guts2 is on and the stored time is zero or the product reports
                // Updating.
                Image = AquireImage(StatusImage.Progress);
                Message = GetMessage(WaitingForUpdates);
            }
            else
            {
                // Success, Undefined, Suspended and any unlisted stored int fall to default and
                // show up to date.
                switch (LastCheckResult)
                {
                    // A recorded time without a recorded result still reads as waiting.
                    case Guts2CheckResult.Unknown:
                        Image = AquireImage(StatusImage.Progress);
                        Message = GetMessage(WaitingForUpdates);
                        break;

                    case Guts2CheckResult.ConnectionError:
                        Image = AquireImage(StatusImage.Attention);
                        Message = GetMessage(ConnectionError);
                        break;

                    case Guts2CheckResult.DiskFull:
                        Image = AquireImage(StatusImage.Attention);
                        Message = GetMessage(DiskFull);
                        break;

                    case Guts2CheckResult.InvalidServer:
                        Image = AquireImage(StatusImage.Attention);
                        Message = GetMessage(InvalidServer);
                        break;

                    default:
                        Image = AquireImage(StatusImage.Success);
                        Message = GetMessage(UpToDate);
                        break;
                }
            }
        }
    }
}
