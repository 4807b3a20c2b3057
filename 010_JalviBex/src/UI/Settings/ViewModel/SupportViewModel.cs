/*
 * Supplies the data behind the support settings page. It wraps two settings models,
 * SupportSettingsModel for subscription, logging and WebView2 values and StatusSettingsModel for
 * protection state, and turns their change events into notifications for the derived properties
 * the page binds to. Product name and version are read from the registry. The reinstall key is
 * fetched asynchronously while SubscriptionDescription and UIElementState track progress, and the
 * URL reputation cache reset reports its outcome through the ReputationCacheResetted event. Debug
 * logging is switched by writing registry values directly and each change is reported to the data
 * pipeline.
 */
using JalviBex.Tools;
using JalviBex.Wpf.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;

using System.Runtime.Serialization;
using JalviBex.Api;
using JalviBex.Wpf.Converters;
using JalviBex.Settings.Model;
using JalviBex.OneClient;
using NLog;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace JalviBex.UI.Settings.ViewModel
{
    /// <summary>
    /// View model for the support settings page.
    /// </summary>
    internal sealed class SupportViewModel : NotifyPropertyChangedBase, IDisposable
    {
        #region Members

        /// <summary>
        /// The command fields below are created on first read of their property and reused
        /// afterwards.
        /// </summary>
        private ICommand _runDiagnostics;

        private ICommand _runConnectivityTool;

        private ICommand _showLicenseKey;

        /// <summary>
        /// Created once in the constructor and exposed as ResetUrlCache.
        /// </summary>
        private readonly ICommand _resetUrlCache;

        /// <summary>
        /// Used for reinstall key retrieval; Dispose disposes it and sets it to null.
        /// </summary>
        private OneClientApi _oneClientAPI = new OneClientApi();
        /// <summary>
        /// Holds the four subscription description texts under the keys Admin, License, Waiting and
        /// Error; an entry is null when its resource is missing.
        /// </summary>
        private readonly Dictionary<string, string> _stringMap = new Dictionary<string, string>();

        private string _subscriptionDescription;
        private string _licenseKey;
        /// <summary>
        /// Backs UIElementState: 1 after construction, 3 while a key is being fetched, -1 once the
        /// result arrives, and 2 after a key was obtained.
        /// </summary>
        private int _shownUIElement;

        #endregion

        #region Constructor

        internal SupportViewModel(JalviBex.Api.ISettings systemSettings)
        {
            this.SupportSettings = new SupportSettingsModel(systemSettings);
            // These subscriptions let changes in the underlying settings refresh the properties
            // computed from them.
            this.SupportSettings.PropertyChanged += this.SupportSettings_PropertyChanged;
            this.StatusSettings = new StatusSettingsModel(systemSettings);
            this.StatusSettings.PropertyChanged += this.StatusSettings_PropertyChanged;
            ShowUrl = new OpenUrlCommand();
            // The lambda discards the command parameter and runs the same reset that the view's
            // retry uses.
            _resetUrlCache = new RelayCommand(_ => this.ResetKarmaCache());
            this.RenewCommand = new RelayCommand(_ => OpenCommand.Execute("--renew"));
            _licenseKey = string.Empty;
            // Add throws on a duplicate key, so each description key is added only here and only
            // once.
            _stringMap.Add("Admin", Application.Current.TryFindResource("Settings.Support.Subscription.AdminDescription") as string);
            _stringMap.Add("License", Application.Current.TryFindResource("Settings.Support.Subscription.LicenseDescription") as string);
            _stringMap.Add("Waiting", Application.Current.TryFindResource("Settings.Support.Subscription.WaitingDescription") as string);
            _stringMap.Add("Error", Application.Current.TryFindResource("Settings.Support.Subscription.ErrorDescription") as string);
            // The page starts with the Admin description until a key retrieval replaces it.
            _subscriptionDescription = _stringMap["Admin"];
            _shownUIElement = 1;
        }

        #endregion

        private void StatusSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any status change re-evaluates the reset button, whose enabled state depends on
            // ProtectionState.
            this.RaisePropertyChanged("IsResetCacheButtonEnabled");
        }

        private void SupportSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Maps each underlying setting to the derived property computed from it; changes to
            // other settings raise nothing.
            if (e.PropertyName == nameof(this.SupportSettings.LoggingLevel))
            {
                this.RaisePropertyChanged("ShowDebugLoggingInfo");
            }

            if (e.PropertyName == nameof(this.SupportSettings.IsWebview2LoggingEnabled))
            {
                this.RaisePropertyChanged(nameof(this.WebViewConsoleToggleContext));
            }
        }

        #region Public

        public ICommand ShowUrl { get; private set; }

        public ICommand RenewCommand { get; private set; }

        /// <summary>
        /// Builds the resource key from the product id, e.g. id 42 looks up "Elements.42"; a null
        /// id gives "Elements.", and a missing resource gives an empty string.
        /// </summary>
        public string SubscriptionName => Application.Current.TryFindResource($"Elements.{SupportSettings.ProductId}") as string ?? string.Empty;

        public string SubscriptionDescription
        {
            get => _subscriptionDescription;
            set => this.Set(ref _subscriptionDescription, value);
        }

        public string LicenseKey
        {
            get => _licenseKey;
            set => this.Set(ref _licenseKey, value);
        }

        public int UIElementState
        {
            get => _shownUIElement;
            set => this.Set(ref _shownUIElement, value);
        }

        public SupportSettingsModel SupportSettings { get; private set; }

        public StatusSettingsModel StatusSettings { get; private set; }

        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real, public, instance property
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                // TypeDescriptor lists the public properties of this instance, so a name like
                // "LicenseKey" passes and a misspelled name throws here.
                throw new ArgumentException("Invalid property name: " + propertyName);
            }
        }

        #endregion

        private static string GetRegistryValue(string path, string name)
        {
            try
            {
                // The 64-bit view is tried first, and the 32-bit view only when the subkey is
                // absent there.
                var keyArches = new RegistryView[] { RegistryView.Registry64, RegistryView.Registry32 };

                foreach (RegistryView keyArch in keyArches)
                {
                    using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, keyArch))
                    {
                        using (RegistryKey key = hklm.OpenSubKey(path))
                        {
                            if (key != null)
                            {
                                // Returns from the first view that holds the subkey even if the
                                // value is missing or not a string, giving null in that case
                                // without trying the other view.
                                return key.GetValue(name) as string;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Registry failures are logged and turned into the empty-string result.
                _logger.Error(ex);
            }

            // Reached when neither view has the subkey or an exception occurred.
            return String.Empty;
        }

        public void Dispose()
        {
            this.SupportSettings?.Dispose();
            this.StatusSettings.Dispose();

            if (_oneClientAPI != null)
            {
                _oneClientAPI.Dispose();
                // Nulled so that a second Dispose does not dispose the API again.
                _oneClientAPI = null;
            }
        }

        public bool IsAdministrator => GroupMembership.IsAdministrator();

        /// <summary>
        /// Static and uncached: each read opens the registry again.
        /// </summary>
        public static string ProductName => GetRegistryValue($@"{Resolvers.RootRegistry}\OneClient", "ProductName");

        public static string FriendlyVersion => GetRegistryValue($@"{Resolvers.RootRegistry}\OneClient", "FriendlyVersion");

        public ICommand RunDiagnostics
        {
            get
            {
                // Lazy creation: the same command instance is returned on every later read.
                _runDiagnostics = _runDiagnostics ?? new StartDiagnosticsToolCommand();
                return _runDiagnostics;
            }
        }

        /// <summary>
        /// Unlike the page visibility check, a missing resource here counts as off; only boxed true
        /// enables the tool.
        /// </summary>
        public static bool ConnectivityToolActivated => object.Equals(Application.Current.TryFindResource("Settings.ConnectivityToolButton.Activated"), true);

        public ICommand RunConnectivityTool
        {
            get
            {
                _runConnectivityTool = _runConnectivityTool ?? new StartConnectivityToolCommand();
                return _runConnectivityTool;
            }
        }

        private async Task RetrieveReinstallKeyAsync()
        {
            // The waiting text and state are set before the await, so the page reflects the
            // pending call.
            SubscriptionDescription = _stringMap["Waiting"];
            UIElementState = 3;
            // ConfigureAwait(true) resumes on the captured context, so the property setters after
            // the await run on the thread that bound them.
            var reinstallKeyResult = await _oneClientAPI.RetrieveReinstallKeyAsync().ConfigureAwait(true);
            UIElementState = -1;
            // A non-zero error code means failure; LicenseKey is left unchanged and UIElementState
            // stays -1.
            if (reinstallKeyResult.Error != 0)
            {
                _logger.Error($"Reinstall key retrieving error: {reinstallKeyResult.Error}");
                SubscriptionDescription = _stringMap["Error"];
            }
            else
            {
                _logger.Info("Reinstall key was successfully retrieved");
                SubscriptionDescription = _stringMap["License"];
                LicenseKey = reinstallKeyResult.ReinstallKey;
                // Set last, after LicenseKey already holds the retrieved key.
                UIElementState = 2;
            }
        }

        public ICommand ShowLicenseKey
        {
            get
            {
                if (_showLicenseKey == null)
                {
                    // The command runs the async retrieval and ignores its parameter.
                    _showLicenseKey = new AsyncCommand((_) => RetrieveReinstallKeyAsync());
                }

                return _showLicenseKey;
            }
        }

        /// <summary>
        /// Null when the resource is missing or not a bool, so the binding sees three states.
        /// </summary>
        public bool? ShowLicenseKeyInfo => Application.Current.TryFindResource("Settings.Support.ShowKey.Activated") as bool?;

        public bool? ShowSubscriptionInfo => Application.Current.TryFindResource("Settings.Support.SubscriptionInfo.Activated") as bool?;

        public bool? ShowDebugLoggingInfo
        {
            get
            {
                bool? debugLoggingEnabled = Application.Current.TryFindResource("Settings.Support.DebugLog.Activated") as bool?;

                // Only an enabled resource can show the info, and then only while LoggingLevel is
                // NotDefined and writable; e.g. level Debug gives false, NotDefined with the
                // ReadOnly flag gives false, and NotDefined without it keeps true.
                if (debugLoggingEnabled == true)
                {
                    if (this.SupportSettings.LoggingLevel != LogLevel.NotDefined)
                    {
                        debugLoggingEnabled = false;
                    }
                    else
                    {
                        var flags = this.SupportSettings.GetPropertyFlags(nameof(this.SupportSettings.LoggingLevel));
                        var readOnly = (flags & SettingFlag.ReadOnly) == SettingFlag.ReadOnly;

                        if (readOnly)
                        {
                            debugLoggingEnabled = false;
                        }
                    }
                }

                return debugLoggingEnabled;
            }
        }

        public bool IsResetCacheButtonEnabled
        {
            get
            {
                // New converter instances are made on each read; both are asked how they would
                // render the current ProtectionState.
                var expiredConverter = new ProtectionStateToVisibilityConverterExpired();
                var disabledConverter = new ProtectionStateToVisibilityConverterDisabled();

                var expiredVisibility = (Visibility)expiredConverter.Convert(this.StatusSettings.ProtectionState, typeof(Visibility), null, null);
                var disabledVisibility = (Visibility)disabledConverter.Convert(this.StatusSettings.ProtectionState, typeof(Visibility), null, null);

                // Enabled only for an administrator, and only when neither the expired nor the
                // disabled indicator would be shown.
                return this.IsAdministrator && expiredVisibility == Visibility.Collapsed && disabledVisibility == Visibility.Collapsed;
            }
        }

        public ICommand ResetUrlCache => _resetUrlCache;

        public event EventHandler<ResetReputationCacheEventArgs> ReputationCacheResetted;

        /// <summary>
        /// Public so the view can retry; it runs synchronously and raises the event after every
        /// attempt, successful or not.
        /// </summary>
        public void ResetKarmaCache()
        {
            var result = ResetReputationCache();

            this.ReputationCacheResetted?.Invoke(this, new ResetReputationCacheEventArgs { Result = result });
        }

        private static bool ResetReputationCache()
        {
            try
            {
                // Only ScanApiException is caught, logged as a warning and turned into false;
                // other exceptions propagate to the caller.
                ScanApi.ResetKarmaCache();
                return true;
            }
            catch (ScanApiException)
            {
                _logger.Warn("Failed to clear URL cache");
            }

            return false;
        }

        public bool? ShowIdentityCode => Application.Current.TryFindResource("Settings.Support.ShowIdentityCode.Activated") as bool?;

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Logging configuration lives under this subkey in the 32-bit view of HKLM, and
        /// IsDebugLoggingEnabled both reads and writes it.
        /// </summary>
        private const string ROOT_LOGGING_REG = @"SOFTWARE\JalviBex\CCF\Logging";
        private const string LOG_LEVEL_KEY = "LogLevel";
        private const string LOG_SIZE_KEY = "LogMaxSizeKB";
        /// <summary>
        /// Registry levels 5 and 6 both count as debug logging enabled; enabling writes 5.
        /// </summary>
        private const uint DEBUG_LOG_LEVEL = 5;
        private const uint VERBOSE_LOG_LEVEL = 6;
        /// <summary>
        /// Written together with the level under LogMaxSizeKB, and removed when debug logging is
        /// turned off.
        /// </summary>
        private const uint DEBUG_LOG_SIZE = 5000;

        /// <summary>
        /// Reads the registry through IsDebugLoggingEnabled on every evaluation.
        /// </summary>
        public bool IsWebViewConsoleVisible => this.SupportSettings.IsSafeMode && this.IsDebugLoggingEnabled;

        /// <summary>
        /// A new JSON object with a single "value" member is built on each read; the property is
        /// re-raised whenever IsWebview2LoggingEnabled changes.
        /// </summary>
        public object WebViewConsoleToggleContext
            => new JObject(){
                { "value", this.SupportSettings.IsWebview2LoggingEnabled }
            };

        public bool IsDebugLoggingEnabled
        {
            get
            {
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    using (RegistryKey key = hklm.OpenSubKey(ROOT_LOGGING_REG, writable: false))
                    {
                        // A missing subkey means debug logging is off.
                        if (key == null)
                        {
                            return false;
                        }

                        // A missing value gives null, which matches neither level.
                        var level = (int?)key.GetValue(LOG_LEVEL_KEY);

                        // E.g. a stored 5 or 6 gives true, while 4 or a missing value gives false.
                        return level == DEBUG_LOG_LEVEL || level == VERBOSE_LOG_LEVEL;
                    }
                }
            }
            set
            {
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    // CreateSubKey opens the subkey or creates it, so enabling works on a machine
                    // without earlier logging settings.
                    using (RegistryKey key = hklm.CreateSubKey(ROOT_LOGGING_REG, writable: true))
                    {
                        if (key == null)
                        {
                            return;
                        }

                        if (value)
                        {
                            key.SetValue(LOG_LEVEL_KEY, DEBUG_LOG_LEVEL, RegistryValueKind.DWord);
                            key.SetValue(LOG_SIZE_KEY, DEBUG_LOG_SIZE, RegistryValueKind.DWord);
                        }
                        else
                        {
                            // Turning logging off removes both values instead of writing a lower
                            // level; a value that is already missing is not an error.
                            key.DeleteValue(LOG_LEVEL_KEY, throwOnMissingValue: false);
                            key.DeleteValue(LOG_SIZE_KEY, throwOnMissingValue: false);
                            // WebView2 logging is switched off as well whenever debug logging is
                            // disabled.
                            this.SupportSettings.IsWebview2LoggingEnabled = false;
                        }

                        using (JalviBex.Api.DatapipelineApi datapipelineApi = new JalviBex.Api.DatapipelineApi())
                        {
                            // Each change is reported as a click whose JSON body carries the new
                            // setting in its "value" member.
                            var datapipelineValue = new JObject()
                                {
                                    { "value", value }
                                }.ToString();
                            datapipelineApi.UserInteractionClick(
                                "settings_SupportView_view",
                                "debug_logging",
                                datapipelineValue);
                        }
                    }
                }
                // Raised after the registry is written, so the console visibility re-reads the new
                // level.
                this.RaisePropertyChanged("IsWebViewConsoleVisible");
            }
        }

        public class ResetReputationCacheEventArgs : EventArgs
        {
            /// <summary>
            /// True when the cache was cleared, false when the scan API reported a failure.
            /// </summary>
            public bool Result { get; set; }
        }

        #region Inner classes

        /// <summary>
        /// Each property is bound to a setting name by its SettingName attribute and reads and
        /// writes through the base class helpers using the property's own name.
        /// </summary>
        public class SupportSettingsModel : SettingsModel
        {
            [DefaultValue("")]
            [SettingName("status.windows.secl.customer_identifier", Listen = true)]
            public string CustomerIdentifier
            {
                get => GetPropertySettingValue<string>(nameof(CustomerIdentifier));
                set => SetPropertySettingValue(nameof(CustomerIdentifier), value);
            }

            [SettingName("status.windows.secl.subscription.setup_done", Listen = true)]
            public bool IsSetupDone
            {
                get => GetPropertySettingValue<bool>(nameof(IsSetupDone));
                set => SetPropertySettingValue(nameof(IsSetupDone), value);
            }

            [SettingName("windows.secl.login.enabled", Listen = true)]
            public bool IsSafeMode
            {
                get => GetPropertySettingValue<bool>(nameof(IsSafeMode));
                set => SetPropertySettingValue(nameof(IsSafeMode), value);
            }

            [SettingName("status.windows.secl.subscription.expiration", Listen = true)]
            public long ExpirationDate
            {
                get => GetPropertySettingValue<long>(nameof(ExpirationDate));
                set => SetPropertySettingValue(nameof(ExpirationDate), value);
            }

            [SettingName("status.windows.secl.subscription.valid", Listen = true)]
            public bool IsValid
            {
                get => GetPropertySettingValue<bool>(nameof(IsValid));
                set => SetPropertySettingValue(nameof(IsValid), value);
            }

            [SettingName("windows.logging.level", Listen = true)]
            public LogLevel LoggingLevel
            {
                get => GetPropertySettingValue<LogLevel>(nameof(LoggingLevel));
                set => SetPropertySettingValue(nameof(LoggingLevel), value);
            }

            /// <summary>
            /// Read-only and nullable; SubscriptionName turns it into a resource key.
            /// </summary>
            [SettingName("windows.secl.subscriptions.product_id", Listen = true)]
            public int? ProductId => GetPropertySettingValue<int?>(nameof(ProductId));

            [SettingName("windows.webview2.debug.enabled", Listen = true)]
            public bool IsWebview2LoggingEnabled
            {
                get => GetPropertySettingValue<bool>(nameof(IsWebview2LoggingEnabled));
                set
                {
                    SetPropertySettingValue(nameof(IsWebview2LoggingEnabled), value);
                    // Raised explicitly after storing, so SupportViewModel can refresh
                    // WebViewConsoleToggleContext.
                    RaisePropertyChanged(nameof(IsWebview2LoggingEnabled));
                }
            }

            public SupportSettingsModel(JalviBex.Api.ISettings settings)
                : base(settings)
            {
            }
        }

        /// <summary>
        /// Serialized as the EnumMember strings, e.g. Debug as "debug".
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum LogLevel
        {
            /// <summary>
            /// NotDefined is the default value (0) and the only level for which
            /// ShowDebugLoggingInfo can stay true.
            /// </summary>
            [EnumMember(Value = "not_defined")]
            NotDefined,
            [EnumMember(Value = "info")]
            Info,
            [EnumMember(Value = "debug")]
            Debug,
            [EnumMember(Value = "verbose")]
            Verbose
        }

        #endregion
    }

    /// <summary>
    /// Exposes the protection status setting whose changes make SupportViewModel re-evaluate
    /// IsResetCacheButtonEnabled.
    /// </summary>
    public class StatusSettingsModel : SettingsModel
    {
        [SettingName("status.windows.av.computer_security_protection_status", Listen = true)]
        public string ProtectionState => GetPropertySettingValue<string>(nameof(ProtectionState));


        public StatusSettingsModel(JalviBex.Api.ISettings settings)
            : base(settings)
        {
        }
    }
}
