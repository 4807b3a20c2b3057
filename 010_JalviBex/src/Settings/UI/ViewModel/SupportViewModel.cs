/*
 * Backs the Support settings page with a view model and a string-to-value converter. The view
 * model exposes subscription text, the reinstall license key, product name and version, and a
 * debug logging switch. It wraps the system settings in a nested SupportSettingsModel and
 * re-raises LoggingLevel changes as ShowDebugLoggingInfo changes. The ShowLicenseKey command calls
 * the OneClient API and moves SubscriptionDescription and UIElementState through waiting, then
 * error or success. Debug logging is read from and written to the 32-bit HKLM registry view, and
 * each change is reported through DatapipelineApi.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using System.ComponentModel;
using JalviBex.Settings.Model;
using System.Windows.Input;
using System.Windows;
using System.Runtime.Serialization;
using System.Windows.Data;
using System.Threading.Tasks;
using JalviBex.Wpf.Commands;
using JalviBex.Api;
using System.Globalization;
using JalviBex.Tools;
using JalviBex.OneClient;
using NLog;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;

namespace JalviBex.Settings.UI.ViewModel
{
    /// <summary>
    /// Maps strings for bindings. Null gives NullValue when one is set, an empty string gives
    /// TrueValue, and any other string gives FalseValue, each only when the target type is that
    /// value's own type or object. Everything else yields DependencyProperty.UnsetValue, so the
    /// binding falls back.
    /// </summary>
    public class StringConverter : IValueConverter
    {
        public object TrueValue { get; set; }
        public object FalseValue { get; set; }
        public object NullValue { get; set; }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value with no NullValue set falls through to the string test and yields
            // UnsetValue.
            if (NullValue != null && value == null)
                return NullValue;

            if (!(value is string))
                return DependencyProperty.UnsetValue;

            // Example: with TrueValue set to Visibility.Visible and a Visibility target, ""
            // returns Visible, while "abc" returns FalseValue, or UnsetValue when FalseValue is
            // null or of another type.
            if (((string)value) == string.Empty)
                if (TrueValue != null && (targetType == TrueValue.GetType() || targetType == typeof(object)))
                    return TrueValue;
                else
                    return DependencyProperty.UnsetValue;
            else
                if (FalseValue != null && (targetType == FalseValue.GetType() || targetType == typeof(object)))
                return FalseValue;
            else
                return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    class SupportViewModel : INotifyPropertyChanged, IDisposable
    {
        #region Constants and Members
        private Dispatcher _dispatcher;
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        ICommand _runDiagnostics;
        ICommand _showLicenseKey;
        String _subscriptionDescription;
        String _licenseKey;
        /// <summary>
        /// Backs UIElementState: it starts at 1, is set to 3 while the key request runs and to -1
        /// when it returns, and becomes 2 after a successful retrieval.
        /// </summary>
        int _shownUIElement;
        /// <summary>
        /// Subscription texts are looked up once from application resources under the keys Admin,
        /// License, Waiting and Error; an entry holds null when its resource is missing.
        /// </summary>
        Dictionary<string, string> _stringMap = new Dictionary<string, string>();
        const string ROOT_LOGGING_REG = @"SOFTWARE\JalviBex\CCF\Logging";
        const string LOG_LEVEL_KEY = "LogLevel";
        const string LOG_SIZE_KEY = "LogMaxSizeKB";
        /// <summary>
        /// Registry LogLevel values counted as debug logging; the setter writes only
        /// DEBUG_LOG_LEVEL, while the getter also accepts VERBOSE_LOG_LEVEL.
        /// </summary>
        const uint DEBUG_LOG_LEVEL = 5u;
        const uint VERBOSE_LOG_LEVEL = 6u;
        /// <summary>
        /// Log size limit written alongside the debug level under LogMaxSizeKB.
        /// </summary>
        const uint DEBUG_LOG_SIZE = 5000u;

        #endregion  Constants and Members

        #region Constructors

        internal SupportViewModel(JalviBex.Api.ISettings systemSettings)
        {
            _dispatcher = Dispatcher.CurrentDispatcher;

            this.SupportSettings = new SupportSettingsModel(systemSettings);
            this.SupportSettings.PropertyChanged += SupportSettings_PropertyChanged;
            this.ShowUrl = new OpenUrlCommand();

            _licenseKey = String.Empty;

            _stringMap.Add("Admin", Application.Current.TryFindResource("Settings.Support.Subscription.AdminDescription") as string);
            _stringMap.Add("License", Application.Current.TryFindResource("Settings.Support.Subscription.LicenseDescription") as string);
            _stringMap.Add("Waiting", Application.Current.TryFindResource("Settings.Support.Subscription.WaitingDescription") as string);
            _stringMap.Add("Error", Application.Current.TryFindResource("Settings.Support.Subscription.ErrorDescription") as string);

            // The view starts with the Admin text and state 1 until ShowLicenseKey runs.
            _subscriptionDescription = _stringMap["Admin"];
            _shownUIElement = 1;
        }

        private void SupportSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // ShowDebugLoggingInfo depends on LoggingLevel and its flags, so a change there
            // re-raises it for the bindings.
            if (e.PropertyName == nameof(SupportSettings.LoggingLevel))
            {
                this.OnPropertyChanged(nameof(ShowDebugLoggingInfo));
            }
        }

        #endregion  Constructors

        #region Properties

        public SupportSettingsModel SupportSettings { get; private set; }
        public ICommand ShowUrl { get; private set; }

        public string SubscriptionDescription
        {
            get { return _subscriptionDescription; }
            set
            {
                _subscriptionDescription = value;
                this.OnPropertyChanged("SubscriptionDescription");
            }
        }

        public string LicenseKey
        {
            get { return _licenseKey; }
            set
            {
                _licenseKey = value;
                this.OnPropertyChanged("LicenseKey");
            }
        }

        public int UIElementState
        {
            get { return _shownUIElement; }
            set
            {
                _shownUIElement = value;
                this.OnPropertyChanged("UIElementState");
            }
        }

        #endregion  Properties

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion  Events

        #region Methods

        /// <summary>
        /// Warns the developer if the object does not have
        /// a public property with the specified name.
        /// https://msdn.microsoft.com/en-us/library/ms229614(v=vs.110).aspx
        /// </summary>
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
                throw new ArgumentException("Invalid property name: " + propertyName);
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Every raised name is checked, so a misspelled name throws ArgumentException instead
            // of leaving a binding stale.
            this.VerifyPropertyName(propertyName);

            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion  Methods

        private static string GetRegistryValue(string path, string name)
        {
            // Tries the 64-bit view first, then the 32-bit one. The first view where the subkey
            // exists decides the result, which is null when the value is missing or not a string.
            // An empty string comes back only when neither view has the subkey.
            var registryViews = new[] { RegistryView.Registry64, RegistryView.Registry32 };
            foreach (var view in registryViews)
            {
                RegistryKey windowView = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
                RegistryKey productKey = windowView.OpenSubKey(path);
                if (productKey != null)
                    return productKey.GetValue(name) as string;
            }
            return string.Empty;
        }

        public void Dispose()
        {
            ((IDisposable)this.SupportSettings)?.Dispose();

            // The client is cleared after disposal, so a second Dispose call skips it.
            if (this._oneClientAPI != null)
            {
                this._oneClientAPI.Dispose();
                this._oneClientAPI = null;
            }
        }

        /// <summary>
        /// One OneClient API client per view model, used by RetrieveReinstallKeyAsync and released
        /// in Dispose.
        /// </summary>
        private OneClientApi _oneClientAPI = new OneClientApi();

        public bool IsAdministrator => GroupMembership.IsAdministrator();
        /// <summary>
        /// Commands are created on first access and reused afterwards.
        /// </summary>
        public ICommand RunDiagnostics => _runDiagnostics ?? (_runDiagnostics = new StartDiagnosticsToolCommand());
        /// <summary>
        /// Both values come from the OneClient subkey under Resolvers.RootRegistry and are read
        /// from the registry again on every access.
        /// </summary>
        public static string ProductName => GetRegistryValue($@"{Resolvers.RootRegistry}\OneClient", "ProductName");
        public static string FriendlyVersion => GetRegistryValue($@"{Resolvers.RootRegistry}\OneClient", "FriendlyVersion");
        public ICommand ShowLicenseKey => _showLicenseKey ??
            (_showLicenseKey = new AsyncCommand(async _ => await RetrieveReinstallKeyAsync()));

        private async Task RetrieveReinstallKeyAsync()
        {
            // Set before the call so bindings show the waiting text and state 3 while the request
            // runs.
            SubscriptionDescription = _stringMap["Waiting"];
            UIElementState = 3;

            var result = await _oneClientAPI.RetrieveReinstallKeyAsync();

            // State -1 is set whatever the result. Only success then stores the key and moves the
            // state to 2; an error keeps -1 with the Error text.
            UIElementState = -1;
            if (result.Error != OneClientErrorCode.None)
            {
                _logger.Error($"Reinstall key retrieving error: {result.Error}");
                SubscriptionDescription = _stringMap["Error"];
            }
            else
            {
                _logger.Info($"Reinstall key was successfully retrieved");
                SubscriptionDescription = _stringMap["License"];
                LicenseKey = result.Key;
                UIElementState = 2;
            }
        }

        /// <summary>
        /// These flags come from application resources and are null when the resource is missing or
        /// not a bool.
        /// </summary>
        public bool? ShowLicenseKeyInfo => Application.Current.TryFindResource("Settings.Support.ShowKey.Activated") as bool?;
        public bool? ShowSubscriptionInfo => Application.Current.TryFindResource("Settings.Support.SubscriptionInfo.Activated") as bool?;
        public bool? ShowDebugLoggingInfo
        {
            get
            {
                var r = Application.Current.TryFindResource("Settings.Support.DebugLog.Activated") as bool?;
                // Shown only when the resource is true, the logging level is NotDefined (0) and
                // the setting lacks the Modified flag. For example, a Debug level gives false, and
                // a resource of false or null is returned unchanged.
                if(r == true)
                {
                    var logLevel = SupportSettings.LoggingLevel;
                    if ((int)logLevel != 0)
                        r = false;
                    else
                    {
                        var f = SupportSettings.GetPropertyFlags(nameof(SupportSettings.LoggingLevel));
                        // Any flag combination that includes Modified hides the info, whatever
                        // other flags are set.
                        bool editable = ((f & SettingFlag.Modified) == SettingFlag.Modified);
                        if (editable)
                            r = false;
                    }    
                }
                return r;
            }
        }
        public bool? ShowIdentityCode => Application.Current.TryFindResource("Settings.Support.ShowIdentityCode.Activated") as bool?;

        public bool IsDebugLoggingEnabled
        {
            get
            {
                // Debug logging lives in the 32-bit registry view under HKLM and is opened
                // read-only here.
                using (var rootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    using (var logKey = rootKey.OpenSubKey(ROOT_LOGGING_REG, false))
                    {
                        if (logKey == null)
                            return false;
                        // A missing value, or one not stored as an int, counts as level 0, so the
                        // getter returns true only for 5 or 6.
                        var level = logKey.GetValue(LOG_LEVEL_KEY) as int? ?? 0;
                        return level == DEBUG_LOG_LEVEL || level == VERBOSE_LOG_LEVEL;
                    }
                }
            }
            set
            {
                using (var rootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    // CreateSubKey opens the key for writing and creates it when it does not
                    // exist.
                    using (var logKey = rootKey.CreateSubKey(ROOT_LOGGING_REG, true))
                    {
                        if (logKey == null)
                            return;
                        // Enabling writes level 5 and a 5000 size limit as DWORDs. Disabling
                        // deletes both values, passing false so absent values do not throw.
                        if (value)
                        {
                            logKey.SetValue(LOG_LEVEL_KEY, DEBUG_LOG_LEVEL, RegistryValueKind.DWord);
                            logKey.SetValue(LOG_SIZE_KEY, DEBUG_LOG_SIZE, RegistryValueKind.DWord);
                        }
                        else
                        {
                            logKey.DeleteValue(LOG_LEVEL_KEY, false);
                            logKey.DeleteValue(LOG_SIZE_KEY, false);
                        }
                        // report value in event
                        using (DatapipelineApi api = new DatapipelineApi())
                        {
                            // The new state is sent as JSON such as {"value": true}, tagged with
                            // this view's and this switch's names, after every registry write,
                            // even when the state did not change.
                            var value_json = new JObject()
                            {
                                ["value"] = value,
                            };

                            api.UserInteractionClick(
                                "settings_SupportView_view",
                                "debug_logging",
                                value_json.ToString(), 
                                null,
                                0u);
                        }
                    }
                }
            }
        }

        #region Model Class
        /// <summary>
        /// Maps each property to the system setting named in its SettingName attribute; the getters
        /// and setters pass the property's own name as the key.
        /// </summary>
        public class SupportSettingsModel : SettingsModel
        {
            public SupportSettingsModel(JalviBex.Api.ISettings settings)
                : base(settings)
            {
            }

            [SettingName("status.windows.secl.customer_identifier", Listen = true)]
            [DefaultValue("")]
            public string CustomerIdentifier
            {
                get { return GetPropertySettingValue<string>("CustomerIdentifier"); }
                set { SetPropertySettingValue("CustomerIdentifier", value); }
            }

            [SettingName("status.windows.secl.subscription.setup_done", Listen = true)]
            public bool IsSetupDone
            {
                get { return GetPropertySettingValue<bool>("IsSetupDone"); }
                set { SetPropertySettingValue("IsSetupDone", value); }
            }

            [SettingName("windows.secl.login.enabled", Listen = true)]
            public bool IsSafeMode
            {
                get { return GetPropertySettingValue<bool>("IsSafeMode"); }
                set { SetPropertySettingValue("IsSafeMode", value); }
            }

            [SettingName("status.windows.secl.subscription.expiration", Listen = true)]
            public Int64 ExpirationDate
            {
                get { return GetPropertySettingValue<Int64>("ExpirationDate"); }
                set { SetPropertySettingValue("ExpirationDate", value); }
            }

            [SettingName("status.windows.secl.subscription.valid", Listen = true)]
            public bool IsValid
            {
                get { return GetPropertySettingValue<bool>("IsValid"); }
                set { SetPropertySettingValue("IsValid", value); }
            }

            /// <summary>
            /// Read as the LogLevel enum; ShowDebugLoggingInfo treats value 0, NotDefined, as
            /// unset.
            /// </summary>
            [SettingName("windows.logging.level", Listen = true)]
            public LogLevel LoggingLevel
            {
                get { return GetPropertySettingValue<LogLevel>("LoggingLevel"); }
                set { SetPropertySettingValue("LoggingLevel", value); }
            }
        }
        /// <summary>
        /// Serialized by name using the EnumMember values such as "not_defined" rather than the
        /// member names; member order fixes the numbers, so NotDefined stays 0.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum LogLevel
        {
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
}
