/*
 * Backs the automatic-updates page. It wraps the update settings model and splits the stored proxy
 * address into host, port, user name and password fields for editing, then recombines them into
 * the setting when they change. Two paths keep these in step: edits to the four fields call
 * UpdateProxyAddress, and a PropertyChanged for ProxyAddress on the model calls
 * UpdateProxyAddressParts. A manual update check goes through OneClientApi.Synchronize, while
 * progress events from an optional AuaApi instance drive ProgressEventArgs and whether the check
 * button is enabled. Dispose releases both API objects and the password buffer.
 */
using JalviBex.Tools;
using JalviBex.Settings.Model;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using JalviBex.Api;
using NLog;
using System.Security;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using JalviBex.Wpf.Commands;
using JalviBex.Latebound;
using System.IO;

namespace JalviBex.Settings.UI.ViewModel
{
    /// <summary>
    /// Element type of the Packages setting; the JsonProperty attributes tie each property to its
    /// snake_case field name for Newtonsoft.Json.
    /// </summary>
    public class Guts2Package
    {
        [JsonProperty("status")]
        public uint Status { get; set; }

        [JsonProperty("time_installed")]
        public long TimeInstalled { get; set; }

        [JsonProperty("time_downloaded")]
        public long TimeDownloaded { get; set; }

        [JsonProperty("time_subscribed")]
        public long TimeSubscribed { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }
    }

    internal sealed class UpdatesViewModel : NotifyPropertyChangedBase, IDisposable, IDataErrorInfo
    {

        #region Private members

        /// <summary>
        /// Null when CreateAuaApi failed or after Dispose; each use is guarded by a null check or
        /// by IsAuaInitialized.
        /// </summary>
        private JalviBex.Api.AuaApi _auaApi;
        private OneClientApi _oneClientAPI = new OneClientApi();
        /// <summary>
        /// Starts true so the check button is usable before any progress event arrives.
        /// </summary>
        private bool _checkNowEnabled = true;
        private string _host = "";
        private string _port = "";
        private string _userName = "";
        /// <summary>
        /// Holds the proxy password; the Password setter and UpdateProxyAddressParts replace the
        /// instance rather than editing it.
        /// </summary>
        private SecureString _password = new SecureString();
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        private const int _maxPrecentage = 100;

        #endregion

        public UpdatesViewModel(ISettings systemSettings)
        {
            // Ordered so the model exists before UpdateProxyAddressParts reads ProxyAddress, and
            // the fields already hold the stored address when the handler starts listening for
            // later changes.
            UpdateSettings = new UpdateSettingsModel(systemSettings);

            UpdateProxyAddressParts();
            UpdateSettings.PropertyChanged += ProxyAddressEventHandler;

            _auaApi = CreateAuaApi();

            if (_auaApi != null)
            {
                try
                {
                    // A failure here is only logged; the instance is kept, so IsAuaInitialized
                    // still reports true even though progress events may not reach this view
                    // model.
                    _auaApi.OnProgress += AUAProgressEvent;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Failed to register progress events");
                }
            }
        }

        public UpdateSettingsModel UpdateSettings { get; private set; }

        public bool IsAuaInitialized
        {
            get { return _auaApi != null; }
        }

        public AuaProgressEventArgs ProgressEventArgs
        {
            get
            {
                return _progressEventArgs;
            }

            private set
            {
                Set(ref _progressEventArgs, value);
            }
        }

        public bool CheckNowEnabled
        {
            get
            {
                return _checkNowEnabled;
            }

            private set
            {
                Set(ref _checkNowEnabled, value);
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the constructor fails, logging a warning, so the
        /// page still works without update progress.
        /// </summary>
        private static AuaApi CreateAuaApi()
        {
            AuaApi api = null;

            try
            {
                api = new AuaApi();
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Failed to create AUA API instance");
            }

            return api;
        }

        /// <summary>
        /// Each API is unsubscribed, disposed and nulled, so a repeated call skips it.
        /// </summary>
        public void Dispose()
        {
            if (_auaApi != null)
            {
                _auaApi.OnProgress -= AUAProgressEvent;
                _auaApi.Dispose();
                _auaApi = null;
            }

            if (_oneClientAPI != null)
            {
                _oneClientAPI.Dispose();
                _oneClientAPI = null;
            }

            if (_password != null)
                _password.Dispose();
        }

        public ICommand OpenLogFile
        {
            get
            {
                // Created on first read and cached, so bindings get the same command instance each
                // time.
                if (_openLogFile == null)
                {
                    _openLogFile = new RelayCommand(e =>
                    {
                        // The path is JalviBex\Log\AUA\AUA.log under the machine-wide application
                        // data folder; the command parameter is ignored.
                        var auaLogDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "JalviBex", "Log", "AUA");
                        var logFile = Path.Combine(auaLogDir, "AUA.log");
                        ExplorerShell.LaunchExecutable(logFile, null, auaLogDir, null, 1);
                    });
                }

                return _openLogFile;
            }
        }

        /// <summary>
        /// Stores the latest event for the progress binding, then derives the button state from its
        /// status: Connecting, Downloading and Installing disable the check button, and every other
        /// status enables it again.
        /// </summary>
        private void AUAProgressEvent(object sender, AuaProgressEventArgs args)
        {
            ProgressEventArgs = args;
            switch (args.Status)
            {
                case AuaCommunicationStatus.Connecting:
                case AuaCommunicationStatus.Downloading:
                case AuaCommunicationStatus.Installing:
                    CheckNowEnabled = false;
                    break;
                default:
                    CheckNowEnabled = true;
                    break;
            }
        }

        public ICommand CheckNow
        {
            get
            {
                if (_checkNow == null)
                {
                    // Disables the button first; the synchronous Synchronize call blocks this
                    // thread, and a later AUA progress event with an idle status turns the
                    // button back on. When no such event can follow, the button is enabled here.
                    _checkNow = new RelayCommand(e =>
                    {
                        CheckNowEnabled = false;
                        OneClientErrorCode result = _oneClientAPI.Synchronize();
                        if (result != OneClientErrorCode.ONECLIENT_OK)
                        {
                            _logger.Warn(string.Format("Backend Synchonize failed: {0}", result));
                        }
                        // Without an AUA instance no progress handler is attached, so after a
                        // successful synchronize nothing else would turn the button back on.
                        if (result != OneClientErrorCode.ONECLIENT_OK || !IsAuaInitialized)
                        {
                            CheckNowEnabled = true;
                        }
                        _logger.Info("Update check done");
                    });
                }

                return _checkNow;
            }
        }
        private ICommand _openLogFile;
        private ICommand _checkNow;
        private AuaProgressEventArgs _progressEventArgs;

        /// <summary>
        /// Only the Host column is validated, with the same check UpdateProxyAddress applies before
        /// writing the setting; every other column returns an empty string, meaning no error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string error = string.Empty;
                if (columnName == "Host" && !ProxyAddressHelper.IsHostNameCorrect(Host))
                {
                    // The message comes from a UI resource cast with as, so a missing or
                    // non-string resource yields null.
                    error = (Resources.FindResource(null, "Settings.AutomaticUpdates.Connection.CustomProxy.Invalid")) as string;
                }
                return error;
            }
        }

        /// <summary>
        /// The object-level error is always empty, so only the per-property check above reaches the
        /// UI.
        /// </summary>
        public string Error
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Each of the four field setters stores its value and then tries to rebuild the setting;
        /// while Host fails IsHostNameCorrect, edits to any field stay only in this view model.
        /// </summary>
        public string Host
        {
            get { return _host; }
            set
            {
                Set(ref _host, value);
                UpdateProxyAddress();
            }
        }

        public string Port
        {
            get { return _port; }
            set
            {
                Set(ref _port, value);
                UpdateProxyAddress();
            }
        }

        public string UserName
        {
            get { return _userName; }
            set
            {
                Set(ref _userName, value);
                UpdateProxyAddress();
            }
        }

        /// <summary>
        /// The getter is private, so bindings can write the password but not read it back; the
        /// setter stores the SecureString returned by SecureStringHelper.Encrypt.
        /// </summary>
        public string Password
        {
            private get { return SecureStringHelper.Decrypt(_password); }
            set
            {
                Set(ref _password, SecureStringHelper.Encrypt(value));
                UpdateProxyAddress();
            }
        }

        /// <summary>
        /// A plain auto-property whose setter raises no notification; only UpdateProxyAddressParts
        /// raises one after assigning it.
        /// </summary>
        public Boolean RequiresAuthentication
        {
            get; set;
        }

        /// <summary>
        /// When ParseProxyAddress returns false, the four fields and RequiresAuthentication keep
        /// their previous values.
        /// </summary>
        private void UpdateProxyAddressParts()
        {
            string newHost;
            string newPort;
            string newUserName;
            SecureString newPassword;

            if (ProxyAddressHelper.ParseProxyAddress(UpdateSettings.ProxyAddress, out newHost, out newPort, out newUserName, out newPassword))
            {
                // Backing fields are written directly rather than through the Host, Port, UserName
                // and Password setters, which call UpdateProxyAddress and would write the parsed
                // parts straight back to the setting; each change is then raised by its property
                // name.
                Set(ref _host, newHost, null, nameof(UpdateProxyAddressParts));
                RaisePropertyChanged(nameof(Host));
                Set(ref _port, newPort, null, nameof(UpdateProxyAddressParts));
                RaisePropertyChanged(nameof(Port));
                Set(ref _userName, newUserName, null, nameof(UpdateProxyAddressParts));
                RaisePropertyChanged(nameof(UserName));
                Set(ref _password, newPassword, null, nameof(UpdateProxyAddressParts));
                RaisePropertyChanged(nameof(Password));
                // Authentication counts as required exactly when the parsed user name is
                // non-empty; an address without a user name gives false.
                RequiresAuthentication = !string.IsNullOrEmpty(newUserName);
                RaisePropertyChanged(nameof(RequiresAuthentication));
            }
        }

        private void UpdateProxyAddress()
        {
            // The address is written only when the host passes validation, and it is built from
            // the backing fields, including the password buffer, rather than from the property
            // getters.
            if (ProxyAddressHelper.IsHostNameCorrect(Host))
            {
                UpdateSettings.ProxyAddress = ProxyAddressHelper.FormProxyAddress(_host,
                                                                _port,
                                                                _userName,
                                                                _password);
            }
        }

        private void ProxyAddressEventHandler(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to ProxyAddress; changes to other model properties leave the edit fields
            // untouched.
            if (e.PropertyName == "ProxyAddress")
            {
                UpdateProxyAddressParts();
            }
        }

        public class UpdateSettingsModel : SettingsModel
        {
            public UpdateSettingsModel(ISettings settings) : base(settings)
            {
            }

            /// <summary>
            /// Write-only and declared with Listen = false; ProxyType's setter is its only writer
            /// here.
            /// </summary>
            [SettingName("windows.guts2.current_user_sid", Listen = false)]
            public string CurrentUserSid
            {
                set
                {
                    SetPropertySettingValue(value);
                }
            }

            [SettingName("windows.guts2.current_server", Listen = true)]
            public string Guts2Server
            {
                get
                {
                    return GetPropertySettingValue<string>();
                }
                set
                {
                    SetPropertySettingValue(value);
                }
            }

            [SettingName("windows.guts2.last_check_time", Listen = true)]
            public long LastCheckTime
            {
                get
                {
                    return GetPropertySettingValue<long>();
                }
                set
                {
                    SetPropertySettingValue(value);
                }
            }

            [SettingName("windows.guts2.last_check_result", Listen = true)]
            public uint LastCheckStatus
            {
                get
                {
                    return GetPropertySettingValue<uint>();
                }
                set
                {
                    SetPropertySettingValue(value);
                }
            }

            [SettingName("windows.guts2.next_check_time", Listen = true)]
            public long NextCheckTime
            {
                get
                {
                    return GetPropertySettingValue<long>();
                }
                set
                {
                    SetPropertySettingValue(value);
                }
            }

            [SettingName("windows.guts2.packages", Listen = true)]
            public ObservableCollection<Guts2Package> Packages
            {
                get
                {
                    return GetPropertySettingValue<ObservableCollection<Guts2Package>>();
                }
                set
                {
                    SetPropertySettingValue(value);
                }
            }

            [SettingName("windows.orsp.status.cloud", Listen = true)]
            public bool OrspConnected
            {
                get
                {
                    return GetPropertySettingValue<bool>();
                }
                set
                {
                    SetPropertySettingValue(value);
                }
            }

            [SettingName("windows.guts2.proxy_type", Listen = true)]
            public string ProxyType
            {
                get
                {
                    return GetPropertySettingValue<string>();
                }

                set
                {
                    string userSID;
                    // When switching to get_from_browser, the logged-in user's SID is stored
                    // before the proxy type; if the SID cannot be obtained, the previous
                    // CurrentUserSid stays and the proxy type is still saved.
                    if (value == "get_from_browser" && User.GetLoggedInUserSid(out userSID))
                    {
                        CurrentUserSid = userSID;
                    }

                    SetPropertySettingValue(value);
                }
            }

            [SettingName("windows.guts2.hide_proxy_configuration", Listen = true)]
            public bool HideProxyConfiguration
            {
                get
                {
                    return GetPropertySettingValue<bool>();
                }

                set
                {
                    SetPropertySettingValue(value);
                }
            }

            /// <summary>
            /// The view model listens for PropertyChanged with this property's name and re-splits
            /// the address into its edit fields.
            /// </summary>
            [SettingName("windows.guts2.user_proxy", Listen = true)]
            public string ProxyAddress
            {
                get
                {
                    return GetPropertySettingValue<string>();
                }

                set
                {
                    SetPropertySettingValue(value);
                }
            }
        }
    }
}
