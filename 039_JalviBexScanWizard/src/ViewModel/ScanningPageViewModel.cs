/*
 * A WPF view model for the scanning page that decides when a scan may start, based on a
 * protection-state setting. Initialize reads that setting, subscribes to its changes and shows a
 * waiting title. StartScan starts the scan through the application's scan API and changes the page
 * title. When the setting changes and no scan has started, SettingChangedHandler starts one once
 * the state is no longer "Updating". StopButtonEnabled and StopButtonText drive the stop button,
 * which switches to a stopping caption after OnScanStopRequested.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.ComponentModel;
using JalviBex.ScanWizard.View;
using NLog;
using Newtonsoft.Json;

namespace JalviBex.ScanWizard.ViewModel
{
    public class ScanningPageViewModel : CosmosApiConsumer, INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Title { get; set; }

        /// <summary>
        /// Notifications are raised only when the value actually changes, and StopButtonText is
        /// notified too because its caption is derived from this flag.
        /// </summary>
        public bool StopButtonEnabled
        {
            get
            {
                return _stopButtonEnabled;
            }
            set
            {
                if (_stopButtonEnabled != value)
                {
                    _stopButtonEnabled = value;
                    RaisePropertyChanged();
                    RaisePropertyChanged(nameof(StopButtonText));
                }
            }
        }
        private bool _stopButtonEnabled = true;

        public string StopButtonText
        {
            get
            {
                // TryFindResource yields null when the key is missing, and the cast yields null
                // when the resource is not a string, so the caption can be null.
                return GetString(StopButtonEnabled ? "ScanWizard.StopCaption" : "ScanWizard.StoppingCaption");
            }
        }

        public ScanningPageViewModel(ScanningPage parent, IScanEvent scanEvent)
        {
            _parent = parent;
            _scanEvent = scanEvent;
        }

        /// <summary>
        /// IsAllowedExcludeAction and SettingChangedHandler both use _settingsProvider, so this
        /// must run before either of them is called.
        /// </summary>
        public void Initialize()
        {
            _settingsProvider = GetSettingsProvider();

            _protectionState = _settingsProvider.GetString(_protectionStateSetting);
            _logger.Debug("Initial protecton status: '" + _protectionState + "'");
            _settingsProvider.Subscribe(_protectionStateSetting, SettingChangedHandler);

            SetScanningPageTitle(GetString("ScanWizard.WaitingTitle"));
        }

        /// <summary>
        /// Before Initialize, _protectionState is null, which differs from "Updating", so this
        /// returns true.
        /// </summary>
        public bool CanScanStart()
        {
            return _protectionState != _UpdatingState;
        }
        public void StartScan()
        {
            _scanEvent.Create(ScanEvent.START);

            ExecuteScan();
            SetScanningPageTitle(GetString("ScanWizard.ScanningTitle"));
            SetScanningPageObjectName("...");

            // The flag is set only after ExecuteScan returns, so if it throws, a later setting
            // change can try to start the scan again.
            _scanStarted = true;
        }
        
        public bool IsScanStarted()
        {
            return _scanStarted;
        }

        public bool IsAllowedExcludeAction()
        {
            // Bit 1 of the admin exclusion setting's flags marks it as locked. For example, flags
            // 3 give 3 & 1 = 1, so this returns false, while flags 2 give 0, so it returns true.
            return !(((int)_settingsProvider.GetFlags(_excludedByAdminTableSetting)
                & _lockedSettingFlag)
                                 == _lockedSettingFlag);
        }

        public void OnScanStopRequested()
        {
            StopButtonEnabled = false;
        }

        protected virtual void ExecuteScan()
        {
            ((App)Application.Current).ScanAPI.StartScanning(((App)Application.Current).ScanAPIConfig);
        }

        protected virtual void SetScanningPageTitle(string title)
        {
            _parent.ScanningTitle = title;
        }

        protected virtual void SetScanningPageObjectName(string scannedObjectName)
        {
            _parent.CurrentFileNameAndPID = scannedObjectName;
        }

        /// <summary>
        /// settingName is ignored, and the protection state is read again whatever the setting is.
        /// _scanStarted keeps this handler from starting a second scan.
        /// </summary>
        protected void SettingChangedHandler(string settingName)
        {
            string newProtectionState = _settingsProvider.GetString(_protectionStateSetting);
            _logger.Debug("Protecton status changed: '" + _protectionState + "' -> " + newProtectionState);

            _protectionState = newProtectionState;
            if (!_scanStarted && CanScanStart())
            {
                StartScan();
            }
        }

        protected virtual string GetString(string id)
        {
            return Application.Current.TryFindResource(id) as string;
        }

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private string _protectionState = null;
        private JalviBex.Api.ISettingsProvider _settingsProvider = null;
        private readonly IScanEvent _scanEvent = null;

        private const string _protectionStateSetting =  "status.windows.av.computer_security_protection_status";
        private const string _excludedByAdminTableSetting = "windows.scanning_exclusions.excluded_paths_by_admin";

        /// <summary>
        /// Matched with case-sensitive string equality against the setting value.
        /// </summary>
        private const string _UpdatingState = "Updating";

        private const int _lockedSettingFlag = 1;

        private bool _scanStarted = false;
        private readonly ScanningPage _parent = null;
    }
}
