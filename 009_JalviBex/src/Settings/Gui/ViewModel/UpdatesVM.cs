/*
 * Drives the automatic updates page. It shows the next update check time as friendly text, reports
 * the update agent's progress, and lets the user start a check or open the agent log. The
 * constructor reads the next check time from a setting-bound model, initialises the update agent,
 * subscribes to its progress events and loads four status texts from application resources.
 * Progress callbacks and the Check now command both write NextCheckInfo and CheckNowEnabled, which
 * raise change notifications for binding. Dispose shuts down the agent only if initialisation
 * succeeded, then releases both API objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Input;
using JalviBex.Api;
using JalviBex.Settings.Model;
using JalviBex.UI.Settings.ViewModel;
using JalviBex.Wpf.Converters;
using JalviBex.Tools;
using JalviBex.UI.Settings.Commands;
using NLog;
using Newtonsoft.Json;

namespace JalviBex.Settings.Gui.ViewModel
{
    /// <summary>
    /// Describes one package entry. The JsonProperty names map the snake_case fields onto these
    /// properties when Newtonsoft.Json reads them.
    /// </summary>
    public class Guts2Package
    {
        [JsonProperty(PropertyName = "status")]
        public uint Status { get; set; }
        [JsonProperty(PropertyName = "time_installed")]
        public long TimeInstalled { get; set; }
        [JsonProperty(PropertyName = "time_downloaded")]
        public long TimeDownloaded { get; set; }
        [JsonProperty(PropertyName = "time_subscribed")]
        public long TimeSubscribed { get; set; }
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }
    }

    /// <summary>
    /// Creates two API objects as field initialisers, so Dispose must be called to release them.
    /// </summary>
    class UpdatesViewModel : PropertyNotifyBase, IDisposable
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set directly in the constructor without a change notification; later writes go through
        /// NextCheckInfo.
        /// </summary>
        private string _nextCheckInfoContent = null;
        private UnixTimestampToFriendlyDateTimeConverter _timeToFriendly = new UnixTimestampToFriendlyDateTimeConverter();
        private AutomaticUpdateAgentApi _auaApi = new AutomaticUpdateAgentApi();
        private OneClientApi _oneClientAPI = new OneClientApi();
        /// <summary>
        /// True only after Initialize returned success; Dispose uses it to decide whether to call
        /// Uninitialize.
        /// </summary>
        private bool _auaInitialized = false;
        /// <summary>
        /// Holds status texts keyed by short names. It is filled once in the constructor and read
        /// with the indexer, which throws for a key that was never added.
        /// </summary>
        private Dictionary<string, string> _stringMap = new Dictionary<string, string>();
        private bool _checkNowEnabled = true;
        /// <summary>
        /// Upper bound, in percent, for shown download progress; Installing also uses it as its
        /// fixed value.
        /// </summary>
        private const int _maxPrecentage = 100;

        public UpdatesViewModel(ISettings systemSettings)
        {
            UpdateSettings = new UpdateSettingsModel(systemSettings);
            // The converter gets a null target type and parameter, and the result is cast with as,
            // so a non-string result leaves the text null.
            _nextCheckInfoContent = _timeToFriendly.Convert(UpdateSettings.NextCheckTime, null, null, CultureInfo.CurrentCulture) as string;

            AUAError result = _auaApi.Initialize("commonsettings", "1.0", "commonsettings", "1.0");
            // Progress registration happens only on success. After a failed initialise, the page
            // keeps the stored next check time and gets no live progress.
            if (result == AUAError.AUA_ERROR_SUCCESS)
            {
                _auaApi.RegisterForProgressNotification(AUAProgressEvent);
                _auaInitialized = true;
            }
            else
            {
                _logger.Error(string.Format("AUA initialize reported: {0}", result));
            }
            // Each text falls back to a built-in literal when the resource is missing or is not a
            // string.
            _stringMap.Add("Suspended", Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.AUAStatus.Suspended") as string ?? "►Suspended...");
            _stringMap.Add("Checking", Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.AUAStatus.Checking") as string ?? "►Checking...");
            _stringMap.Add("Downloading", Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.AUAStatus.Downloading") as string ?? "►Downloading...");
            _stringMap.Add("WhenOnline", Application.Current.TryFindResource("Settings.AutomaticUpdates.Downloads.AUAStatus.WhenOnline") as string ?? "►When online");
        }

        public UpdateSettingsModel UpdateSettings { get; private set; }

        public string NextCheckInfo
        {
            get { return _nextCheckInfoContent; }
            private set
            {
                _nextCheckInfoContent = value;
                OnPropertyChanged("NextCheckInfo");
            }
        }

        public bool CheckNowEnabled
        {
            get { return _checkNowEnabled; }
            private set
            {
                _checkNowEnabled = value;
                OnPropertyChanged("CheckNowEnabled");
            }
        }

        #region IDisposable

        /// <summary>
        /// Each API field is set to null after disposal, so a second call finds both null and does
        /// nothing.
        /// </summary>
        public new void Dispose()
        {
            if (_auaApi != null)
            {
                if (_auaInitialized)
                {
                    // A non-success result is only logged as a warning, and disposal continues
                    // either way.
                    AUAError result = _auaApi.Uninitialize();
                    if (result != AUAError.AUA_ERROR_SUCCESS)
                    {
                        _logger.Warn(string.Format("AUA uninitialize reported: {0}", result));
                    }
                }

                // The agent object is disposed whether or not initialisation succeeded.
                _auaApi.Dispose();
                _auaApi = null;
            }

            if (_oneClientAPI != null)
            {
                _oneClientAPI.Dispose();
                _oneClientAPI = null;
            }
        }

        #endregion

        /// <summary>
        /// Created on the first get and cached in _openLogFile, so every get returns the same
        /// command.
        /// </summary>
        public ICommand OpenLogFile
        {
            get
            {
                if (_openLogFile == null)
                {
                    _openLogFile = new RelayCommand(e =>
                    {
                        // Opens the agent log under the common application data folder, for
                        // example C:\ProgramData\JalviBex\Log\AUA\AUA.log, with that folder as
                        // working directory.
                        string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "JalviBex", "Log", "AUA");
                        ExplorerShell.LaunchExecutable(Path.Combine(path, "AUA.log"), null, path, null, 1);
                    });
                }

                return _openLogFile;
            }
        }

        /// <summary>
        /// Reads NextCheckTime from the settings model at call time, so the text reflects whatever
        /// value the store holds then.
        /// </summary>
        private void ShowNextCheckTimeAsInfo()
        {
            NextCheckInfo = _timeToFriendly.Convert(UpdateSettings.NextCheckTime, null, null, CultureInfo.CurrentCulture) as string;
        }

        /// <summary>
        /// Turns Check now back on first. Only the busy states below turn it off again, so every
        /// other status leaves it enabled.
        /// </summary>
        private void AUAProgressEvent(ProgressEventArgs ev)
        {
            CheckNowEnabled = true;

            switch (ev.Status)
            {
                case AuaCommunicationStatus.Suspended:
                case AuaCommunicationStatus.SuspendedByOHS:
                    {
                        NextCheckInfo = _stringMap["Suspended"];
                        break;
                    }
                // A repair is shown with the same checking text that CheckNow uses.
                case AuaCommunicationStatus.Repairing:
                    {
                        NextCheckInfo = _stringMap["Checking"];
                        CheckNowEnabled = false;
                        break;
                    }
                case AuaCommunicationStatus.Downloading:
                    {
                        string value = _stringMap["Downloading"];

                        // Out-of-range values are clamped to 100. For example, 42 shows the
                        // downloading text followed by (42%), while -1 or 150 shows (100%).
                        int progress = ev.Progress;
                        if (progress < 0 || progress > _maxPrecentage)
                        {
                            progress = _maxPrecentage;
                        }

                        value = value + " (" + progress + "%)";
                        NextCheckInfo = value;
                        CheckNowEnabled = false;
                    }
                    break;
                // Installing reuses the downloading text with a fixed 100%.
                case AuaCommunicationStatus.Installing:
                    {
                        string value = _stringMap["Downloading"];

                        value = value + " (" + _maxPrecentage + "%)";
                        NextCheckInfo = value;
                        CheckNowEnabled = false;
                    }
                    break;
                case AuaCommunicationStatus.Security_Suite_Updated:
                case AuaCommunicationStatus.Load_Required:
                case AuaCommunicationStatus.Reconnect_Required:
                case AuaCommunicationStatus.Restart_Required:
                    {
                        // For these four statuses, an offline failure reason shows the when-online
                        // text, and any other reason shows the next check time.
                        if (ev.FailureReason == AuaCommunicationFailureReason.OfflineConnection)
                        {
                            NextCheckInfo = _stringMap["WhenOnline"];
                        }
                        else
                        {
                            ShowNextCheckTimeAsInfo();
                        }
                        break;
                    }
                // Any status not listed above shows the next check time.
                default:
                    {
                        ShowNextCheckTimeAsInfo();
                        break;
                    }
            }
        }

        private ICommand _openLogFile;
        public ICommand CheckNow
        {
            get
            {
                // Created lazily like OpenLogFile and cached in _checkNow.
                if (_checkNow == null)
                {
                    _checkNow = new RelayCommand(e =>
                    {
                        // The checking text and the disabled button are set before Synchronize,
                        // which is called directly inside the command and returns its result code.
                        NextCheckInfo = _stringMap["Checking"];
                        CheckNowEnabled = false;
                        OneClientErrorCode result = _oneClientAPI.Synchronize();
                        // A failed synchronise is only logged; the next check time is shown either
                        // way.
                        if (result != OneClientErrorCode.OC_ERROR_SUCCESS)
                        {
                            _logger.Warn(string.Format("Backend Synchonize failed: {0}", result));
                        }

                        // The command never turns the button back on. CheckNowEnabled returns to
                        // true only when AUAProgressEvent next runs.
                        ShowNextCheckTimeAsInfo();
                        _logger.Info("Update check done");
                    });
                }
                return _checkNow;
            }
        }

        private ICommand _checkNow;

        /// <summary>
        /// Unlike the scanning models, this class has no class-level setting name, so each property
        /// names its full key.
        /// </summary>
        public class UpdateSettingsModel : SettingsModel
        {
            public UpdateSettingsModel(ISettings settings)
                : base(settings)
            {
            }

            [SettingName("windows.guts2.server", Listen = true)]
            public string Guts2Server
            {
                get { return GetPropertySettingValue<string>(); }

                set { SetPropertySettingValue(value); }
            }

            [SettingName("windows.guts2.last_successful_check_time", Listen = true)]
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

            /// <summary>
            /// The Unix timestamp converter turns this value into friendly text for NextCheckInfo.
            /// </summary>
            [SettingName("windows.guts2.next_check_time", Listen = true)]
            public long NextCheckTime
            {
                get { return GetPropertySettingValue<long>(); }

                set { SetPropertySettingValue(value); }
            }

            [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "Reviewed.")]
            [SettingName("windows.guts2.packages", Listen = true)]
            public ObservableCollection<Guts2Package> Packages
            {
                // Holds the package list as Guts2Package entries in an observable collection.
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

                set { SetPropertySettingValue(value); }
            }

            [SettingName("windows.guts2.user_proxy", Listen = true)]
            public string ProxyAddress
            {
                get { return GetPropertySettingValue<string>(); }

                set { SetPropertySettingValue(value); }
            }
        }
    }

    /// <summary>
    /// Named values run from 0 to 7, then NotSupported is 0x14, which is 20, so 8 to 19 have no
    /// name here.
    /// </summary>
    public enum DownloadStatus
    {
        NotInstalled = 0x0,
        Installed = 0x1,
        WillTryAgain = 0x2,
        Failed = 0x3,
        Processing = 0x4,
        Canceled = 0x5,
        Deleted = 0x6,
        WaitingRestart = 0x7,
        NotSupported = 0x14,
    }
}
