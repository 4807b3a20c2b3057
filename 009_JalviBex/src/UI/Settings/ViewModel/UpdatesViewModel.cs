/*
 * Backs the automatic-updates page: it wraps an UpdateSettingsModel over the system settings and
 * drives the Check now button from AUA progress events and a OneClient Synchronize call. It also
 * opens the AUA log and validates the proxy host through IDataErrorInfo. The stored proxy address
 * is split into Host, Port, UserName and Password for editing; each edit recombines them into
 * ProxyAddress, and every ProxyAddress change is parsed back into the fields. Parsing writes the
 * backing fields rather than the properties, so the round trip stops after one pass. Dispose
 * unhooks the progress event and releases both APIs and the password SecureStrings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Security;
using System.Windows;
using System.Windows.Input;
using JalviBex.Api;
using JalviBex.Settings.Model;
using JalviBex.Tools;
using JalviBex.Wpf.Commands;
using JalviBex.Latebound;
using NLog;

namespace JalviBex.UI.Settings.ViewModel
{
    internal sealed class UpdatesViewModel : NotifyPropertyChangedBase, IDisposable, IDataErrorInfo
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Null when construction of the AUA API failed; IsAuaInitialized and the CheckNow command
        /// depend on that.
        /// </summary>
        private AuaApi _auaApi;
        private OneClientApi _oneClientAPI = new OneClientApi();

        /// <summary>
        /// UpdateSettings must exist before UpdateProxyAddressParts reads its ProxyAddress, and the
        /// change handler is attached after that first parse. A failure to hook OnProgress is only
        /// logged, and the API is kept.
        /// </summary>
        public UpdatesViewModel(ISettings systemSettings)
        {
            UpdateSettings = new UpdateSettingsModel(systemSettings);
            UpdateProxyAddressParts();
            UpdateSettings.PropertyChanged += ProxyAddressEventHandler;
            _auaApi = CreateAuaApi();
            if (_auaApi != null)
            {
                try
                {
                    _auaApi.OnProgress += AUAProgressEvent;
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Failed to register progress events");
                }
            }
        }

        /// <summary>
        /// A false return from the parser leaves every field as it was, and any exception is
        /// swallowed. The parsed password lands in _tempPassword and is then handed to Set for
        /// _password. _passwordBoxText is not touched, so the password box comparison still uses
        /// the last typed text.
        /// </summary>
        private void UpdateProxyAddressParts()
        {
            try
            {
                string host;
                string port;
                string userName;
                if (ProxyAddressHelper.ParseProxyAddress(UpdateSettings.ProxyAddress, out host, out port, out userName, out _tempPassword))
                {
                    Set(ref _host, host);
                    RaisePropertyChanged("Host");

                    Set(ref _port, port);
                    RaisePropertyChanged("Port");

                    Set(ref _userName, userName);
                    RaisePropertyChanged("UserName");

                    Set(ref _password, _tempPassword);
                    RaisePropertyChanged("Password");

                    // A parsed address with a null or empty user name turns authentication off.
                    RequiresAuthentication = !string.IsNullOrEmpty(userName);
                    RaisePropertyChanged("RequiresAuthentication");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Any exception from the constructor is logged as a warning and turned into null, so the
        /// view model still works without AUA.
        /// </summary>
        private static AuaApi CreateAuaApi()
        {
            try
            {
                return new AuaApi();
            }
            catch (Exception e)
            {
                _logger.Warn(e, "Failed to create AUA API instance");
            }
            return null;
        }

        public bool IsAuaInitialized => _auaApi != null;
        public UpdateSettingsModel UpdateSettings { get; private set; }

        /// <summary>
        /// Starts enabled; only the progress handler and the CheckNow command change it, through
        /// the private setter.
        /// </summary>
        private bool _checkNowEnabled = true;
        public bool CheckNowEnabled
        {
            get { return _checkNowEnabled; }
            private set
            {
                Set(ref _checkNowEnabled, value);
            }
        }

        /// <summary>
        /// Each reference is nulled after release, so a second Dispose does nothing; the progress
        /// handler is removed before the API is disposed.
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
            {
                _password.Dispose();
                _password = null;
            }
            if (_tempPassword != null)
            {
                _tempPassword.Dispose();
                _tempPassword = null;
            }
        }

        private ICommand _openLogFile;
        public ICommand OpenLogFile
        {
            get
            {
                if (_openLogFile == null)
                {
                    _openLogFile = new RelayCommand(prm =>
                    {
                        // Resolves to CommonApplicationData\JalviBex\Log\AUA\AUA.log. The log
                        // folder is also used as the working directory.
                        string logDir = System.IO.Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                            "JalviBex", "Log", "AUA");

                        string targetFile = System.IO.Path.Combine(logDir, "AUA.log");
                        ExplorerShell.LaunchExecutable(targetFile, null, logDir, null);
                    });
                }
                return _openLogFile;
            }
        }
        /// <summary>
        /// Holds the latest AUA progress arguments for binding and is replaced on every event.
        /// </summary>
        private AuaProgressEventArgs _progressEventArgs;
        public AuaProgressEventArgs ProgressEventArgs
        {
            get {
                return _progressEventArgs;
            }
            private set
            {
                Set(ref _progressEventArgs, value);
            }
        }
        /// <summary>
        /// Any status other than the three in-progress ones, such as completion or an error,
        /// re-enables the button.
        /// </summary>
        private void AUAProgressEvent(object sender, AuaProgressEventArgs args)
        {
            ProgressEventArgs = args;
            switch (args.Status)
            {
                case AuaCommunicationStatus.IN_PROGRESS:
                case AuaCommunicationStatus.STILL_IN_PROGRESS_BACKGROUND:
                case AuaCommunicationStatus.STILL_IN_PROGRESS:
                    // Prevent the user from pushing the button multiple times
                    CheckNowEnabled = false;
                    break;
                default:
                    CheckNowEnabled = true;
                    break;
            }
        }

        private ICommand _checkNow;
        public ICommand CheckNow
        {
            get
            {
                if (_checkNow == null)
                {
                    _checkNow = new RelayCommand(parameter =>
                    {
                        // Synchronize runs synchronously on the command's thread. The button is
                        // re-enabled by a later non-progress AUA event, or here when no such event
                        // can follow. A failure is also logged.
                        CheckNowEnabled = false;
                        // For example, SUCCESS with AUA present leaves the button off, while
                        // SUCCESS without AUA, or any failure code, turns it back on at once.
                        OneClientErrorCode status = _oneClientAPI.Synchronize();
                        if (status != OneClientErrorCode.SUCCESS)
                        {
                            _logger.Warn($"Backend Synchonize failed: {status}");
                        }
                        if (status != OneClientErrorCode.SUCCESS || !IsAuaInitialized)
                        {
                            CheckNowEnabled = true;
                        }
                        _logger.Info($"Update check done");
                    });
                }
                return _checkNow;
            }
        }

        /// <summary>
        /// Intercepts network location API's lifetime and provides a null wrapper if the API cannot be instantiated.
        /// </summary>
        private class NetworkLocationApiWrapper : IDisposable
        {
            private NetworkLocationSettingsApi _api;

            /// <summary>
            /// Constructing the underlying API may throw; the wrapper does not catch it, and
            /// UpdateSettingsModel catches it and keeps a null wrapper.
            /// </summary>
            public NetworkLocationApiWrapper(System.Action<IReadOnlyList<string>> onManagedSettingsListChangedHandler)
            {
                _api = new NetworkLocationSettingsApi(onManagedSettingsListChangedHandler);
            }

            public bool IsSettingManagedByNetworkLocationSettings(string settingName)
            {
                return _api.IsSettingManagedByNetworkLocationSettings(settingName);
            }

            /// <summary>
            /// With disposing false nothing is released.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (!disposing)
                {
                    return;
                }
                _api.Dispose();
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        #region Internal classes
        /// <summary>
        /// Covers the guts2 update state, the ORSP cloud flag and the proxy configuration, each
        /// bound by its full setting name. The network-location wrapper is optional: if it cannot
        /// be built it stays null, and proxy editing is treated as allowed.
        /// </summary>
        public class UpdateSettingsModel : SettingsModel
        {
            private NetworkLocationApiWrapper _networkLocationSettingsApi = null;
            public UpdateSettingsModel(ISettings settings)
                : base(settings)
            {
                try
                {
                    // The callback ignores which setting names changed and re-raises
                    // AllowedToModifyProxyConfiguration for any list change.
                    _networkLocationSettingsApi = new NetworkLocationApiWrapper(delegate (IReadOnlyList<string> settingNames)
                    {
                        RaisePropertyChanged(nameof(AllowedToModifyProxyConfiguration));
                    });
                }
                catch (Exception e)
                {
                    _logger.Debug("Cannot initialize network location settings API: " + e.Message);
                }
            }

            /// <summary>
            /// Base disposal runs first, then the wrapper, which may be null when its construction
            /// failed.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);

                if (!disposing)
                {
                    return;
                }

                _networkLocationSettingsApi?.Dispose();
            }

            /// <summary>
            /// Write-only and not listened to; in this code it is written only from ProxyType
            /// below.
            /// </summary>
            [SettingName("windows.guts2.current_user_sid", Listen = false)]
            public string CurrentUserSid
            {
                set { SetPropertySettingValue(value); }
            }

            [SettingName("windows.guts2.current_server", Listen = true)]
            public string Guts2Server
            {
                get { return GetPropertySettingValue<string>(); }
                set { SetPropertySettingValue(value); }
            }

            [SettingName("windows.guts2.last_check_time", Listen = true)]
            public long LastCheckTime
            {
                get { return GetPropertySettingValue<long>(); }
                set { SetPropertySettingValue(value); }
            }

            [SettingName("windows.guts2.last_check_result", Listen = true)]
            public uint LastCheckStatus
            {
                get { return GetPropertySettingValue<uint>(); }
                set { SetPropertySettingValue(value); }
            }

            [SettingName("windows.guts2.next_check_time", Listen = true)]
            public long NextCheckTime
            {
                get { return GetPropertySettingValue<long>(); }
                set { SetPropertySettingValue(value); }
            }

            [SettingName("windows.guts2.packages", Listen = true)]
            public ObservableCollection<Guts2Package> Packages
            {
                get { return GetPropertySettingValue<ObservableCollection<Guts2Package>>(); }
                set { SetPropertySettingValue(value); }
            }

            [SettingName("windows.orsp.status.cloud", Listen = true)]
            public bool OrspConnected
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }

            [SettingName("windows.guts2.proxy_type", Listen = true)]
            public string ProxyType
            {
                get { return GetPropertySettingValue<string>(); }
                set
                {
                    string sid;
                    // The SID is written before the proxy type, so it is already stored when the
                    // type changes. If the SID lookup fails, the type is still written and the SID
                    // keeps its old value.
                    if (value == "get_from_browser" && User.TryGetLoggedInUserSid(out sid))
                    {
                        // Update the user SID, so the backend knows whose proxy settings it shouldn't mess with
                        CurrentUserSid = sid;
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

            [SettingName("windows.guts2.user_proxy", Listen = true)]
            public string ProxyAddress
            {
                get { return GetPropertySettingValue<string>(); }
                set { SetPropertySettingValue(value); }
            }

            /// <summary>
            /// True when the wrapper is null or reports the proxy_type setting unmanaged; false
            /// only when network location settings manage it.
            /// </summary>
            public bool AllowedToModifyProxyConfiguration => _networkLocationSettingsApi?.IsSettingManagedByNetworkLocationSettings("windows.guts2.proxy_type") != true;
        }
        #endregion

        #region ProxyAddressHelper
        private string _host = "";
        public string Host
        {
            get { return _host; }
            // The host is stored as typed even when invalid; UpdateProxyAddress then skips the
            // write and the indexer reports the error.
            set
            {
                Set(ref _host, value);
                UpdateProxyAddress();
            }
        }

        private string _port = "";
        public string Port
        {
            get { return _port; }
            set
            {
                string correctPort;

                ushort temp;
                // Accepts empty text or a number that fits a ushort, 0 to 65535. '8080' is stored,
                // while '70000' or 'abc' restores the previous port, which is still pushed through
                // UpdateProxyAddress.
                if (string.IsNullOrEmpty(value) || ushort.TryParse(value, out temp))
                {
                    correctPort = value;
                }
                else
                {
                    correctPort = Port;
                }

                Set(ref _port, correctPort);
                UpdateProxyAddress();
            }
        }

        private string _userName = "";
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
        /// Starts as an empty SecureString and is replaced by each parse or password edit; the
        /// field, not the getter, feeds the combined address.
        /// </summary>
        private SecureString _password = new SecureString();
        private string _passwordBoxText = string.Empty;
        public string Password
        {
            private get { return SecureStringHelper.Decrypt(_password); }
            set
            {
                // The password box pushes its empty text when its binding attaches; only a changed
                // text is an edit, so opening the page leaves the stored password as it is.
                if (value == _passwordBoxText)
                {
                    return;
                }
                _passwordBoxText = value;
                Set(ref _password, SecureStringHelper.Encrypt(value));
                UpdateProxyAddress();
            }
        }

        public bool RequiresAuthentication { get; set; }

        /// <summary>
        /// Only a ProxyAddress change triggers a re-parse. Since UpdateProxyAddress writes that
        /// property, edited parts are parsed back into the fields, and because the parse writes the
        /// fields directly it does not call UpdateProxyAddress again.
        /// </summary>
        private void ProxyAddressEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ProxyAddress")
            {
                UpdateProxyAddressParts();
            }
        }
        /// <summary>
        /// An invalid host blocks the whole write, so port, user or password edits made meanwhile
        /// stay only in the fields until the host becomes valid.
        /// </summary>
        private void UpdateProxyAddress()
        {
            if (ProxyAddressHelper.IsHostNameCorrect(Host))
            {
                UpdateSettings.ProxyAddress = ProxyAddressHelper.FormProxyAddress(_host, _port, _userName, _password);
            }
        }

        /// <summary>
        /// Only the Host column is validated; the empty string means no error, and an invalid host
        /// yields the localized message from the resources.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                var error = "";
                if (columnName == "Host" && !ProxyAddressHelper.IsHostNameCorrect(Host))
                    error = Resources.FindResource(null, "Settings.AutomaticUpdates.Connection.CustomProxy.Invalid") as string;

                return error;
            }
        }

        /// <summary>
        /// Always empty, so the object never reports an error of its own.
        /// </summary>
        public string Error
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Receives the password from each parse and is released in Dispose alongside _password.
        /// </summary>
        private SecureString _tempPassword;
        #endregion

    }
}
