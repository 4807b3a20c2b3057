/*
 * Backs the virus-protection settings page. The view model wraps an antivirus settings model and a
 * status model over the system settings store, and offers commands that each open another UI
 * component with a fixed argument, either a tab or a turn-off action. The antivirus model maps
 * protection switches to setting keys and derives two flags that say whether real-time scanning or
 * DeepGuard may be switched off temporarily. Those flags are re-raised both when this UI writes
 * the underlying switch and when the store reports a change to it.
 */
using System;
using JalviBex.Api;
using JalviBex.Settings.Model;
using JalviBex.Wpf.Commands;
using NLog;

namespace JalviBex.UI.Settings.ViewModel
{
    /// <summary>
    /// Not derived from NotifyPropertyChangedBase, so its own properties raise no change
    /// notifications; its models and commands are created once in the constructor.
    /// </summary>
    internal class VirusProtectionViewModel
    {
        public VirusProtectionViewModel(ISettings systemSettings)
        {
            AntiVirusSettings = new AntiVirusSettingsModel(systemSettings);
            StatusSettings = new StatusSettingsModel(systemSettings);


            OpenQuarantineUiCommand = new RelayCommand(_ =>
            {
                OpenUICommand.OpenUI("AppFileControl", "/SelectedTab=Quarantine");
            });

            OpenBlockedAppsUiCommand = new RelayCommand(_ =>
            {
                OpenUICommand.OpenUI("AppFileControl", "/SelectedTab=BlockedApps");
            });

            OpenProtectedFoldersUiCommand = new RelayCommand(_ =>
            {
                OpenUICommand.OpenUI("AppFileControl", "/SelectedTab=Protected");
            });

            // Turning protection off is not done here: these commands only launch the TurnOff
            // component with an action argument and ignore their parameter.
            TurnOffRealTimeScanningCommand = new RelayCommand(_ =>
            {
                OpenUICommand.OpenUI("TurnOff", "/Action=TurnRealTimeScanningOff");
            });

            TurnOffDeepGuardCommand = new RelayCommand(_ =>
            {
                OpenUICommand.OpenUI("TurnOff", "/Action=TurnDeepGuardOff");
            });

        }

        public AntiVirusSettingsModel AntiVirusSettings { get; private set; }
        public StatusSettingsModel StatusSettings { get; private set; }

        public System.Windows.Input.ICommand OpenQuarantineUiCommand { get; }

        public System.Windows.Input.ICommand OpenBlockedAppsUiCommand { get; }

        public System.Windows.Input.ICommand OpenProtectedFoldersUiCommand { get; }

        public System.Windows.Input.ICommand TurnOffRealTimeScanningCommand { get; }

        public System.Windows.Input.ICommand TurnOffDeepGuardCommand { get; }

        public bool IsAmsiAvailable
        {
            get
            {
                // Decided only by the reported OS major version: true when it equals 10, so a
                // version such as 6.3 gives false. The value is logged at debug level on every
                // read.
                var amsiAvailable = Environment.OSVersion.Version.Major == 10;
                _logger.Debug($"IsAmsiAvailable = {amsiAvailable}");
                return amsiAvailable;
            }
        }

        private static Logger _logger = LogManager.GetCurrentClassLogger();

        public class AntiVirusSettingsModel : SettingsModel
        {
            public AntiVirusSettingsModel(ISettings settings) : base(settings)
            {
            }

            [SettingName("windows.realtime_scanning.scanning_enabled", Listen = true)]
            public bool ScanningEnabled
            {
                get { return GetPropertySettingValue<bool>(); }
                set {
                    SetPropertySettingValue(value);
                    // Writing the switch through this setter re-raises the derived flag at once,
                    // because that flag's value depends on this setting.
                    RaisePropertyChanged(nameof(CanDisableRealTimeScanningTemporarily));
                }
            }

            [SettingName("windows.realtime_scanning.deepguard.deepguard_enabled", Listen = true)]
            public bool DeepguardEnabled
            {
                get { return GetPropertySettingValue<bool>(); }
                set
                {
                    SetPropertySettingValue(value);
                    RaisePropertyChanged(nameof(CanDisableDeepGuardTemporarily));
                }
            }

            [SettingName("windows.realtime_scanning.amsi.enabled", Listen = true)]
            public bool AMSIEnabled
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }

            [SettingName("windows.advanced_behavior_blocking.enabled", Listen = true)]
            public bool DataguardEnabled
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }

            [SettingName("windows.web_traffic_scanning.enabled", Listen = true)]
            public bool WebTrafficScanningEnabled
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }

            /// <summary>
            /// DataguardActivated and AccessControlActivated have no setters, so this page can read
            /// them but not change them.
            /// </summary>
            [SettingName("windows.advanced_behavior_blocking.activated", Listen = true)]
            public bool DataguardActivated
            {
                get { return GetPropertySettingValue<bool>(); }
            }

            [SettingName("windows.access_control.activated", Listen = true)]
            public bool AccessControlActivated
            {
                get { return GetPropertySettingValue<bool>(); }
            }

            [SettingName("windows.access_control.enabled", Listen = true)]
            public bool AccessControlEnabled
            {
                get { return GetPropertySettingValue<bool>(); }
                set { SetPropertySettingValue(value); }
            }

            /// <summary>
            /// True only when the switch is on and its flags lack ReadOnly. For example, enabled
            /// with ReadOnly among the flags gives false, and enabled with other flags only gives
            /// true.
            /// </summary>
            public bool CanDisableRealTimeScanningTemporarily => ScanningEnabled && !((GetPropertyFlags(nameof(ScanningEnabled)) & SettingFlag.ReadOnly) == SettingFlag.ReadOnly);
            public bool CanDisableDeepGuardTemporarily => DeepguardEnabled && !((GetPropertyFlags(nameof(DeepguardEnabled)) & SettingFlag.ReadOnly) == SettingFlag.ReadOnly);

            /// <summary>
            /// Handles changes reported by the store rather than by the setters: the matching
            /// derived flag is raised first, and the base handling then runs for every setting
            /// name.
            /// </summary>
            protected override void OnSettingChanged(string settingName)
            {
                if (settingName == GetSettingName("ScanningEnabled"))
                {
                    RaisePropertyChanged(nameof(CanDisableRealTimeScanningTemporarily));
                }
                else if(settingName == GetSettingName("DeepguardEnabled"))
                {
                    RaisePropertyChanged(nameof(CanDisableDeepGuardTemporarily));
                }

                base.OnSettingChanged(settingName);
            }
        }
    }
}
