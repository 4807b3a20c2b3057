/*
 * Turns product settings into status tiles for the main window. Each StatusInfo subclass
 * implements UpdateStatus, which reads settings and decides Visibility, Image, Message and
 * sometimes Severity. The base class runs UpdateStatus lazily, the first time any of its
 * properties is read, so a tile reads no settings until something asks for its state. Tools holds
 * the shared reads of the overall product status and of the subscription expiration timestamp,
 * which the license notifier uses for its visibility test, its message choice and its countdown.
 * LocalTask and LocalTaskInfo are Json.NET mapping types for JSON shaped {"task": {"name": ...}}.
 */
using JalviBex.Api;
using JalviBex.Tools;
using System.Windows;

namespace JalviBex.UI.Main.Corporate.ViewModel
{
    /// <summary>
    /// Stateless helpers shared by the tiles. Each one handles a null settings object without
    /// throwing.
    /// </summary>
    internal static class Tools
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        public const string StatusSettingName = "status.windows.av.computer_security_protection_status";

        private const string _disableNagging = "windows.secl.subscriptions.disable_nagging";
        private const string _remindPeriod = "windows.secl.subscriptions.remind_period";    // in days
        private const string _expirationDate = "status.windows.secl.subscription.expiration";

        /// <summary>
        /// Null settings or any read failure gives null, and the failure is logged, so callers must
        /// treat null as an unknown status.
        /// </summary>
        public static ProductStatus? GetProductStatus(ISettings settings)
        {
            ProductStatus? result = null;
            try
            {
                result = settings?.GetValue<ProductStatus?>(StatusSettingName, null);
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex, "Failed to read product status");
            }

            return result;
        }

        /// <summary>
        /// True only inside the reminder window before expiration. Nagging defaults to disabled, so
        /// a missing flag means never expiring. Read exceptions are not caught here.
        /// </summary>
        public static bool IsProductExpiring(ISettings settings)
        {
            if (settings == null)
            {
                return false;
            }

            bool isDisableNagging = settings.GetValue(_disableNagging, true);
            if (isDisableNagging)
            {
                return false;
            }

            long expirationDate = settings.GetValue(_expirationDate, 0L);   // in seconds
            // The period setting is in days and is converted to seconds to match the Unix
            // timestamps. A missing period gives 0, which makes the window below empty.
            long remindPeriod = (long)System.TimeSpan.FromDays(settings.GetValue(_remindPeriod, 0L)).TotalSeconds;
            var nowTimestamp = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            // Example: an expiration of 1,000,000 and a 7-day period (604,800 s) give true for now
            // in [395,200, 1,000,000) and false from the expiration second on.
            return nowTimestamp >= (expirationDate - remindPeriod) && nowTimestamp < expirationDate;
        }

        /// <summary>
        /// The result is positive before expiration and negative after it. Null settings give 0,
        /// and a missing expiration (default 0) gives minus the current Unix time.
        /// </summary>
        public static long GetSecondsUntilSubscriptionIsExpired(ISettings settings)
        {
            if (settings == null)
            {
                return 0;
            }

            long expirationDate = settings.GetValue(_expirationDate, 0L);   // in seconds
            var nowTimestamp = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            return expirationDate - nowTimestamp;
        }
    }

    #region classes

    /// <summary>
    /// Base for one status tile. The fields hold the last values that UpdateStatus produced. Tiles
    /// start collapsed with Unknown severity until UpdateStatus says otherwise.
    /// </summary>
    public abstract class StatusInfo : NotifyPropertyChangedBase
    {
        private Visibility _visibility = Visibility.Collapsed;
        private FrameworkElement _image;
        private FrameworkElement _message;
        private StatusSeverity _severity = StatusSeverity.Unknown;
        private string _automationId;
        private bool _initialized;
        private object _mainStatus;

        protected abstract void UpdateStatus();

        public Visibility Visibility
        {
            get { return Get(ref _visibility); }
            set { Set(ref _visibility, value); }
        }

        public FrameworkElement Image
        {
            get { return Get(ref _image); }
            set { Set(ref _image, value); }
        }

        public FrameworkElement Message
        {
            get { return Get(ref _message); }
            set { Set(ref _message, value); }
        }

        public string AutomationId
        {
            get { return Get(ref _automationId); }
            set { Set(ref _automationId, value); }
        }

        public StatusSeverity Severity
        {
            get { return Get(ref _severity); }
            set { Set(ref _severity, value); }
        }

        public object MainStatus
        {
            get { return Get(ref _mainStatus); }
            set { Set(ref _mainStatus, value); }
        }

        /// <summary>
        /// Every property getter goes through here, which is what makes initialization lazy. The
        /// setters do not call Initialize.
        /// </summary>
        protected T Get<T>(ref T value)
        {
            if (!_initialized)
            {
                Initialize();
            }

            return value;
        }

        /// <summary>
        /// After the first call, this does nothing.
        /// </summary>
        protected void Initialize()
        {
            if (_initialized)
            {
                return;
            }

            // The flag is set before UpdateStatus runs, so property reads made inside UpdateStatus
            // pass through Get without running UpdateStatus again.
            _initialized = true;
            UpdateStatus();
        }
    }

    #endregion
}

namespace JalviBex.UI.Main.Corporate.ViewModel.Status
{
    #region BrowsingProtectionStatus

    /// <summary>
    /// Browsing-protection tile. It is hidden when the product is expired or malfunctioning, when
    /// the feature is not activated, or when it is switched off through a read-only setting.
    /// Otherwise it shows not active, not available or active, chosen from the product status, the
    /// enabled flag and the nif2 update status setting.
    /// </summary>
    public class BrowsingProtectionStatusInfo : ProtectionStatusInfoBase
    {
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        private const string _activatedSettingName = "windows.browsing_protection.activated";
        private const string _enabledSettingName = "windows.browsing_protection.enabled";
        private const string _nif2UpdateStatusSettingName = "status.windows.scanning_platform.updates.nif2.status";
        private const string _automationId = "MainUI.StatusDetails.BrowsingProtectionStatus";

        public static readonly MessageId Active = MessageId.Active;
        public static readonly MessageId NotActive = MessageId.NotActive;
        public static readonly MessageId NotAvailable = MessageId.NotAvailable;

        public BrowsingProtectionStatusInfo(ISettings settings)
            : base(settings)
        {
            AutomationId = _automationId;

            SubscribeForChanges(_activatedSettingName);
            SubscribeForChanges(_enabledSettingName);
            SubscribeForChanges(_nif2UpdateStatusSettingName);
        }

        /// <summary>
        /// These getters read settings anew on every access, so one UpdateStatus pass may query the
        /// same setting several times. Exceptions from these two reads are not caught here.
        /// </summary>
        private bool? Activated
        {
            get { return Settings.GetValue<bool?>(_activatedSettingName); }
        }

        private bool? Enabled
        {
            get { return Settings.GetValue<bool?>(_enabledSettingName); }
        }

        /// <summary>
        /// Three-valued. A missing setting counts as not read-only. Any other failure is logged and
        /// gives null, which UpdateStatus shows as not available.
        /// </summary>
        private bool? IsEnabledReadOnly
        {
            get
            {
                try
                {
                    return (Settings.GetFlags(_enabledSettingName) & SettingFlag.ReadOnly) == SettingFlag.ReadOnly;
                }
                catch (SettingNotFoundException)
                {
                    return false;
                }
                catch (System.Exception ex)
                {
                    _logger.Error(ex, $"Cannot read flags for '{_enabledSettingName}' setting");
                    return null;
                }
            }
        }

        /// <summary>
        /// True only when the setting holds exactly "active". A missing setting gives false, which
        /// shows the tile as not available. Other exceptions propagate.
        /// </summary>
        private bool? IsNif2StatusActive
        {
            get
            {
                try
                {
                    return Settings.GetValue<string>(_nif2UpdateStatusSettingName) == "active";
                }
                catch (SettingNotFoundException)
                {
                    return false;
                }
            }
        }

        protected override void UpdateStatus()
        {
            // The hiding checks come first, so an expired or malfunctioning product never shows
            // this tile, whatever the enabled state.
            if (Status == ProductStatus.Expired || Status == ProductStatus.ExpiredAndDisabled || Status == ProductStatus.ProductMalfunction || Activated == false)
            {
                Visibility = Visibility.Collapsed;
                return;
            }

            // A feature switched off through a read-only setting is hidden instead of shown as not
            // active. If the flags cannot be read (null), this test fails and the tile stays
            // visible.
            if (Enabled == false && IsEnabledReadOnly == true)
            {
                Visibility = Visibility.Collapsed;
                return;
            }

            Visibility = Visibility.Visible;

            // Product-level disabled states take precedence over unknown or updating states and
            // are shown as not active.
            if (Status == ProductStatus.BrowsingProtectionDisabled || Status == ProductStatus.ProtectionDisabled)
            {
                Image = AquireImage(StatusImage.Attention);
                Message = GetMessage(NotActive);
            }
            else if (Enabled == null || IsEnabledReadOnly == null || Status == ProductStatus.Updating || (IsNif2StatusActive != null && IsNif2StatusActive == false))
            {
                // Reached when the enabled flag or its flags are unknown, the product is updating,
                // or the nif2 status is not active. All of these show progress with NotAvailable.
                Image = AquireImage(StatusImage.Progress);
                Message = GetMessage(NotAvailable);
            }
            else if (Enabled == true)
            {
                Image = AquireImage(StatusImage.Success);
                Message = GetMessage(Active);
            }
            else
            {
                // Enabled is false here and the setting is writable, because the read-only case
                // was hidden and the unknown case was handled above.
                Image = AquireImage(StatusImage.Attention);
                Message = GetMessage(NotActive);
            }
        }

        public enum MessageId
        {
            Active,
            NotActive,
            NotAvailable
        }
    }
    #endregion

    #region CentrallyManagedStatus

    /// <summary>
    /// Central-management tile, always visible. It shows success when the profile number and the
    /// standalone-mode flag agree: a profile above 1 with central management, or a profile of 1 or
    /// less without it. It shows a warning when they disagree in either direction.
    /// </summary>
    public class CentrallyManagedStatusInfo : SettingBasedStatusInfo
    {
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        private const string _currentProfileSettingName = "common.profile_management.current_profile";
        private const string _policyManagerStandaloneModeSettingName = "windows.policy_manager.standalone_mode";
        private const string _automationId = "MainUI.StatusDetails.CentrallyManagedStatus";

        public static readonly MessageId CentrallyManaged = MessageId.CetrallyManaged;
        public static readonly MessageId CentralManagementNotAvailable = MessageId.CentralManagementNotAvailable;
        public static readonly MessageId SecurityInStandaloneMode = MessageId.SecurityInStandaloneMode;

        public CentrallyManagedStatusInfo(ISettings settings)
            : base(settings)
        {
            AutomationId = _automationId;

            SubscribeForChanges(_currentProfileSettingName);
            SubscribeForChanges(_policyManagerStandaloneModeSettingName);
        }

        protected override void UpdateStatus()
        {
            Visibility = Visibility.Visible;

            bool isCentrallyManaged = IsCentrallyManaged();
            int currentProfile = CurrentProfile();

            // Example: profile "3" with standalone_mode false gives success and CentrallyManaged,
            // while profile "0" with the same flag gives a warning and
            // CentralManagementNotAvailable.
            if (currentProfile > 1)
            {
                if (isCentrallyManaged)
                {
                    Image = AquireImage(StatusImage.Success);
                    Message = GetMessage(CentrallyManaged);
                }
                else
                {
                    Image = AquireImage(StatusImage.Warning);
                    Message = GetMessage(CentralManagementNotAvailable);
                }
            }
            else
            {
                if (isCentrallyManaged)
                {
                    Image = AquireImage(StatusImage.Warning);
                    Message = GetMessage(CentralManagementNotAvailable);
                }
                else
                {
                    Image = AquireImage(StatusImage.Success);
                    Message = GetMessage(SecurityInStandaloneMode);
                }
            }
        }

        /// <summary>
        /// The setting stores standalone mode, hence the negation. A missing flag, or a read error
        /// (which is logged), counts as centrally managed.
        /// </summary>
        private bool IsCentrallyManaged()
        {
            try
            {
                return !Settings.GetValue<bool>(_policyManagerStandaloneModeSettingName);
            }
            catch (SettingNotFoundException)
            { }
            catch (System.Exception ex)
            {
                _logger.Error(ex, "Failed to read standalone mode flag");
            }

            return true;
        }

        /// <summary>
        /// Empty, non-numeric or unreadable values give 0, which takes the "profile 1 or less"
        /// branch.
        /// </summary>
        private int CurrentProfile()
        {
            try
            {
                var rawProfile = Settings.GetValue<string>(_currentProfileSettingName);
                if (!string.IsNullOrEmpty(rawProfile) && int.TryParse(rawProfile, out int currentProfile))
                {
                    return currentProfile;
                }
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex, "Failed to read current profile");
            }

            return 0;
        }

        public enum MessageId
        {
            CetrallyManaged,
            CentralManagementNotAvailable,
            SecurityInStandaloneMode
        }
    }
    #endregion

    #region LicenseNotifier

    /// <summary>
    /// Subscription-expiry reminder tile. It is visible only while Tools.IsProductExpiring holds,
    /// and then it always has Attention severity. The message id and the number shown in the
    /// message both come from the seconds left until expiration.
    /// </summary>
    public sealed class LicenseNotifierStatusInfo : SettingBasedStatusInfo
    {
        public static readonly MessageId ExpiresGenerally = MessageId.ExpiresGenerally;
        public static readonly MessageId ExpiresInDay = MessageId.ExpiresInDay;
        public static readonly MessageId ExpiresInDays = MessageId.ExpiresInDays;
        public static readonly MessageId ExpiresInLessThanHour = MessageId.ExpiresInLessThanHour;
        public static readonly MessageId ExpiresInHours = MessageId.ExpiresInHours;
        private const string _automationId = "MainUI.StatusDetails.LicenseNotifier";
        private const string _disableNagging = "windows.secl.subscriptions.disable_nagging";
        private const string _remindPeriod = "windows.secl.subscriptions.remind_period"; // in days
        private const string _expirationMessage = "windows.secl.subscriptions.expiration_message";
        private const string _expirationDate = "status.windows.secl.subscription.expiration"; // in seconds

        /// <summary>
        /// A trimmed custom message. Null settings or a blank value give an empty string.
        /// </summary>
        public string ExpirationMessage
        {
            get
            {
                if (Settings == null)
                {
                    return "";
                }

                string expirationMsg = Settings.GetValue(_expirationMessage, "");
                return string.IsNullOrWhiteSpace(expirationMsg) ? "" : expirationMsg.Trim();
            }
        }

        /// <summary>
        /// Looks up the localized template for the current message id, for example the key
        /// String.MainUi.Status.LicenseNotifier.ExpiresInDays, and fills placeholder {0} with
        /// ExpirationTime. A blank template gives an empty string.
        /// </summary>
        public string FormattedText
        {
            get
            {

                var localizationKey = GetLocalizationKey(GetMessageId(Settings));
                var expirationMessage = AquireMessage(localizationKey);

                if (string.IsNullOrWhiteSpace(expirationMessage))
                {
                    return "";
                }

                expirationMessage = string.Format(System.Globalization.CultureInfo.CurrentCulture, expirationMessage, ExpirationTime);
                return expirationMessage;
            }
        }

        public long ExpirationTime
        {
            get
            {
                var expirationTime = Tools.GetSecondsUntilSubscriptionIsExpired(Settings);   // in seconds
                var messageId = GetMessageId(Settings);
                // The divisor follows the message id: 86,400 for the day messages, 3,600 for
                // hours, and 1 otherwise. Integer division truncates, so 172,799 s gives
                // ExpiresInDay and 1, 7,200 s gives ExpiresInHours and 2, and 1,800 s stays 1,800.
                var messageSign = (messageId == MessageId.ExpiresInDay || messageId == MessageId.ExpiresInDays) ? 60L * 60L * 24L : (messageId == MessageId.ExpiresInHours) ? 60L * 60L : 1;

                return expirationTime / messageSign;
            }
        }

        public LicenseNotifierStatusInfo(ISettings settings)
            : base(settings)
        {
            AutomationId = _automationId;

            SubscribeForChanges(_disableNagging);
            SubscribeForChanges(_remindPeriod);
            SubscribeForChanges(_expirationMessage);
            SubscribeForChanges(_expirationDate);
        }

        /// <summary>
        /// Severity is set only on the visible path, so a hidden tile keeps whatever severity it
        /// last had.
        /// </summary>
        protected override void UpdateStatus()
        {
            bool isExpiring = Tools.IsProductExpiring(Settings);

            if (!isExpiring)
            {
                Visibility = Visibility.Collapsed;
                return;
            }

            Visibility = Visibility.Visible;

            Severity = StatusSeverity.Attention;
            Image = AquireImage(StatusImage.Attention);
            Message = GetMessage(GetMessageId(Settings));
        }

        private string GetLocalizationKey(MessageId messageId)
        {
            return $"String.MainUi.Status.LicenseNotifier.{messageId}";
        }

        /// <summary>
        /// Buckets the remaining time into two days or more, one to two days, one hour to one day,
        /// under an hour, and zero or negative. The last bucket (already expired, or no date
        /// stored) gives ExpiresGenerally.
        /// </summary>
        private static MessageId GetMessageId(ISettings settings)
        {
            var expirationTime = Tools.GetSecondsUntilSubscriptionIsExpired(settings);   // in seconds
            var expirationSpan = System.TimeSpan.FromSeconds(expirationTime);

            if (expirationSpan.TotalDays >= 2)
            {
                return MessageId.ExpiresInDays;
            }
            else if (expirationSpan.TotalDays >= 1)
            {
                return MessageId.ExpiresInDay;
            }
            else if (expirationSpan.TotalHours >= 1)
            {
                return MessageId.ExpiresInHours;
            }
            else if (expirationTime > 0)
            {
                return MessageId.ExpiresInLessThanHour;
            }
            else
            {
                return ExpiresGenerally;
            }
        }

        public enum MessageId
        {
            ExpiresGenerally,
            ExpiresInDay,
            ExpiresInDays,
            ExpiresInLessThanHour,
            ExpiresInHours,
        }
    }

    #endregion

    #region LicenseStatus

    public sealed class LicenseStatusInfo : ProtectionStatusInfoBase
    {
        private const string _automationId = "MainUI.StatusDetails.LicenseStatus";

        public LicenseStatusInfo(ISettings settings) : base(settings)
        {
            AutomationId = _automationId;
        }

        /// <summary>
        /// Shown only for the two expired product states, with a danger image; every other status
        /// hides the tile.
        /// </summary>
        protected override void UpdateStatus()
        {
            if (Status == ProductStatus.Expired || Status == ProductStatus.ExpiredAndDisabled)
            {
                Visibility = Visibility.Visible;
                Image = AquireImage(StatusImage.Danger);
                Message = GetMessage(Expired);
            }
            else
            {
                Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// This field is never assigned, so it holds the enum default, Expired.
        /// </summary>
        public static readonly MessageId Expired;

        public enum MessageId
        {
            Expired
        }
    }
    #endregion

    #region MalwareProtectionStatus

    /// <summary>
    /// Malware-protection tile that maps each product status to an image and a message. OK,
    /// FirewallDisabled and BrowsingProtectionDisabled all count as active here.
    /// </summary>
    public sealed class MalwareProtectionStatusInfo : ProtectionStatusInfoBase
    {
        private const string _automationId = "MainUI.StatusDetails.MalwareProtectionStatus";

        public static readonly MessageId StatusNotAvailable = MessageId.StatusNotAvailable;
        public static readonly MessageId Updating = MessageId.Updating;
        public static readonly MessageId Active = MessageId.Active;
        public static readonly MessageId NotUpToDate = MessageId.NotUpToDate;
        public static readonly MessageId TurnOnRealTimeScanning = MessageId.TurnOnRealTimeScanning;
        public static readonly MessageId Malfunction = MessageId.Malfunction;
        public static readonly MessageId CannotConnectToSRS = MessageId.CannotConnectToSRS;
        public static readonly MessageId TurnOnComputerProtection = MessageId.TurnOnComputerProtection;

        public MalwareProtectionStatusInfo(ISettings settings) : base(settings)
        {
            AutomationId = _automationId;
        }

        protected override void UpdateStatus()
        {
            if (Status != null)
            {
                switch (Status)
                {
                    case ProductStatus.OK:
                    case ProductStatus.FirewallDisabled:
                    case ProductStatus.BrowsingProtectionDisabled:
                        Visibility = Visibility.Visible;
                        Image = AquireImage(StatusImage.Success);
                        Message = GetMessage(Active);
                        return;
                    case ProductStatus.Updating:
                        Visibility = Visibility.Visible;
                        Image = AquireImage(StatusImage.Progress);
                        Message = GetMessage(Updating);
                        return;
                    // Old updates give an attention image and very old ones a warning image, both
                    // with the same NotUpToDate message.
                    case ProductStatus.UpdatesOld:
                        Visibility = Visibility.Visible;
                        Image = AquireImage(StatusImage.Attention);
                        Message = GetMessage(NotUpToDate);
                        return;
                    case ProductStatus.UpdatesVeryOld:
                        Visibility = Visibility.Visible;
                        Image = AquireImage(StatusImage.Warning);
                        Message = GetMessage(NotUpToDate);
                        return;
                    case ProductStatus.RealTimeScanningDisabled:
                        Visibility = Visibility.Visible;
                        Image = AquireImage(StatusImage.Danger);
                        Message = GetMessage(TurnOnRealTimeScanning);
                        return;
                    case ProductStatus.ProductMalfunction:
                        Visibility = Visibility.Visible;
                        Image = AquireImage(StatusImage.Danger);
                        Message = GetMessage(Malfunction);
                        return;
                    case ProductStatus.OsaMalfuction:
                        Visibility = Visibility.Visible;
                        Image = AquireImage(StatusImage.Danger);
                        Message = GetMessage(CannotConnectToSRS);
                        return;
                    case ProductStatus.ProtectionDisabled:
                        Visibility = Visibility.Visible;
                        Image = AquireImage(StatusImage.Danger);
                        Message = GetMessage(TurnOnComputerProtection);
                        return;
                    // Any status not listed above, including the expired states, hides the tile.
                    default:
                        Visibility = Visibility.Collapsed;
                        return;
                }
            }
            else
            {
                // A null status shows progress with StatusNotAvailable instead of hiding the tile.
                Visibility = Visibility.Visible;
                Image = AquireImage(StatusImage.Progress);
                Message = GetMessage(StatusNotAvailable);
            }
        }

        public enum MessageId
        {
            StatusNotAvailable,
            Updating,
            Active,
            NotUpToDate,
            TurnOnRealTimeScanning,
            Malfunction,
            CannotConnectToSRS,
            TurnOnComputerProtection
        }
    }
    #endregion

    #region LocalTaskInfo

    /// <summary>
    /// Json.NET target for the inner object, whose "name" property fills Name.
    /// </summary>
    public class LocalTaskInfo
    {
        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }
    }

    #endregion

    #region LocalTask

    /// <summary>
    /// Wraps LocalTaskInfo under a "task" property, matching JSON shaped {"task": {"name": ...}}.
    /// </summary>
    public class LocalTask
    {
        [Newtonsoft.Json.JsonProperty("task")]
        public LocalTaskInfo TaskInfo { get; set; }
    }

    #endregion
}
