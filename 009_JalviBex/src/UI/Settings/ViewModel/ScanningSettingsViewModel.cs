/*
 * The view model backs a scanning settings page. Its constructor wraps the system settings store
 * in five section models and the user settings store in one model for removable drives. It keeps
 * the system store so it can answer read-only and enabled queries for the schedule controls.
 * Feature switches are bool resources looked up in the application resources on every read, so a
 * missing resource gives null or false. Disposing the view model disposes the six section models
 * once.
 */
using System;
using System.Windows;
using JalviBex.Api;
using JalviBex.Tools;
using JalviBex.Wpf.Commands;
using NLog;
using System.Windows.Input;

namespace JalviBex.UI.Settings.ViewModel
{
    internal class ScanningSettingsViewModel : NotifyPropertyChangedBase, IDisposable
    {
        /// <summary>
        /// One logger is shared by all instances and records failures to read setting flags, which
        /// the getters below swallow.
        /// </summary>
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        private ISettings _systemSettings;

        public ScanningSettingsViewModel(ISettings systemSettings, ISettings userSettings)
        {
            GamingModeSettings = new GamingModeSettingsModel(systemSettings);
            PerformanceModeSettings = new PerformanceModeSettingsModel(systemSettings);
            ManualScanningSettings = new ManualScanningSettingsModel(systemSettings);
            ScheduledScanningSettings = new ScheduledScanningSettingsModel(systemSettings);
            // Removable drive settings are the only section built from the user store; every other
            // section reads the system store.
            RemovableDrivesSettings = new RemovableDrivesSettingsModel(userSettings);
            StatusSettings = new StatusSettingsModel(systemSettings);
            
            _systemSettings = systemSettings;

            // The command ignores its parameter and always opens the quarantine tab of the file
            // control UI.
            OpenQuarantineUiCommand = new RelayCommand(_ =>
                OpenUICommand.OpenUI("AppFileControl", "/SelectedTab=Quarantine"));
        }

        public GamingModeSettingsModel GamingModeSettings { get; private set; }


        public PerformanceModeSettingsModel PerformanceModeSettings { get; private set; }

        public ManualScanningSettingsModel ManualScanningSettings { get; private set; }

        public ScheduledScanningSettingsModel ScheduledScanningSettings { get; private set; }

        public RemovableDrivesSettingsModel RemovableDrivesSettings { get; private set; }

        public StatusSettingsModel StatusSettings { get; private set; }

        public bool ScheduledScanningSettingsReadonly
        {
            get
            {
                try{

                    // Returns true if any of the eleven schedule settings carries the ReadOnly
                    // flag: frequency, the seven weekdays, the start mode, the hour and the
                    // minute. The chain stops at the first match.
                    return ( _systemSettings.GetFlags( "windows.scheduled_scanning.scan_frequency.frequency" ) & SettingFlag.ReadOnly ) == SettingFlag.ReadOnly
                         || ( _systemSettings.GetFlags( "windows.scheduled_scanning.scan_frequency.weekly_frequency.monday" ) & SettingFlag.ReadOnly ) == SettingFlag.ReadOnly
                         || ( _systemSettings.GetFlags( "windows.scheduled_scanning.scan_frequency.weekly_frequency.tuesday" ) & SettingFlag.ReadOnly ) == SettingFlag.ReadOnly
                         || ( _systemSettings.GetFlags( "windows.scheduled_scanning.scan_frequency.weekly_frequency.wednesday" ) & SettingFlag.ReadOnly ) == SettingFlag.ReadOnly
                         || ( _systemSettings.GetFlags( "windows.scheduled_scanning.scan_frequency.weekly_frequency.thursday" ) & SettingFlag.ReadOnly ) == SettingFlag.ReadOnly
                         || ( _systemSettings.GetFlags( "windows.scheduled_scanning.scan_frequency.weekly_frequency.friday" ) & SettingFlag.ReadOnly ) == SettingFlag.ReadOnly
                         || ( _systemSettings.GetFlags( "windows.scheduled_scanning.scan_frequency.weekly_frequency.saturday" ) & SettingFlag.ReadOnly ) == SettingFlag.ReadOnly
                         || ( _systemSettings.GetFlags( "windows.scheduled_scanning.scan_frequency.weekly_frequency.sunday" ) & SettingFlag.ReadOnly ) == SettingFlag.ReadOnly
                         || ( _systemSettings.GetFlags( "windows.scheduled_scanning.start_scanning.start" ) & SettingFlag.ReadOnly ) == SettingFlag.ReadOnly
                         || ( _systemSettings.GetFlags( "windows.scheduled_scanning.start_scanning.start_time.hours" ) & SettingFlag.ReadOnly ) == SettingFlag.ReadOnly
                         || ( _systemSettings.GetFlags( "windows.scheduled_scanning.start_scanning.start_time.minutes" ) & SettingFlag.ReadOnly ) == SettingFlag.ReadOnly;
                }catch(Exception ex){
                    // After an exception the method logs it and falls through to return false, so
                    // the schedule is reported as editable.
                    _logger.Error( ex, "Failed to read settings state." );
                }

                return false;
            }
        }

        public bool IsSelectedDayComboBoxVisible
        {
            get
            {
                // Visible for any frequency other than the exact string "daily", so a value such
                // as "weekly" shows the day picker.
                return ScheduledScanningSettings.ScanFrequency != "daily";
            }

            set
            {
                // The assigned value is ignored. Assigning anything only raises the change
                // notification, so bindings read the getter again.
                RaisePropertyChanged( "IsSelectedDayComboBoxVisible" );
            }
        }

        public bool IsSelectedDayComboBoxEnabled
        {
            get
            {
                bool tmp = false;

                try{
                    var settingsFlags = _systemSettings.GetFlags( "windows.scheduled_scanning.scan_frequency.frequency" );

                    // Both conditions must hold, and the frequency must not be "daily". For
                    // example, flags holding only CanModify with frequency "weekly" give true,
                    // while the same flags plus ReadOnly give false.
                    if ( ( settingsFlags & SettingFlag.ReadOnly ) != SettingFlag.ReadOnly &&
                        ( settingsFlags & SettingFlag.CanModify ) == SettingFlag.CanModify )
                    {
                        tmp = ScheduledScanningSettings.ScanFrequency != "daily";
                    }
                }catch(Exception ex){
                    _logger.Error( ex, "Failed to get the settings flag state or value" );
                }

                return tmp;
            }

            set
            {
                // Both notifications are raised because visibility and enabled state depend on the
                // same frequency value.
                RaisePropertyChanged( "IsSelectedDayComboBoxEnabled" );
                RaisePropertyChanged( "IsSelectedDayComboBoxVisible" );
            }
        }

        public bool IsGamingModeActivated
        {
            get
            {
                // The `as bool?` cast gives null when the resource is missing or is not a bool,
                // and comparing with true turns that null into false.
                var gamingModeEntitlement = Application.Current.TryFindResource("Settings.GamingMode.Activated") as bool?;
                bool b = gamingModeEntitlement == true;
                if (b)
                {
                    // Windows 10 release 1809 is build 17763: Version.CompareTo checks major, minor,
                    // then build, so 10.0.17763 passes and 10.0.17134 and 6.3.9600 fail.
                    var miniVersion = new Version(10, 0, 17763);
                    var curversion = Environment.OSVersion.Version;
                    return curversion.CompareTo(miniVersion) >= 0;
                }
                return false;
            }
        }

        /// <summary>
        /// Unlike the gaming mode check, these pass null through when the resource is absent,
        /// leaving the binding to decide how to treat it.
        /// </summary>
        public bool? IsMultipleWeekdaysActivated => Application.Current.TryFindResource("Settings.ScanningFrequency.MultipleWeekdays.Activated") as bool?;

        public bool? StartAfterIdleOptionActivated => Application.Current.TryFindResource("Settings.ScanningFrequency.StartAfterIdle.Activated") as bool?;

        public bool? UsbDriveScanActivated => Application.Current.TryFindResource("Av.UsbDriveScan.Activated") as bool?;

        public ICommand OpenQuarantineUiCommand { get; }

        #region IDisposable Support
        /// <summary>
        /// This guard makes any second Dispose call a no-op, so the section models are disposed at
        /// most once.
        /// </summary>
        private bool _disposedValue = false;

        protected virtual void Dispose( bool disposing)
        {
            if (!_disposedValue)
            {
                // When called with false, the section models are left untouched and only the
                // disposed flag is set.
                if (disposing)
                {
                    GamingModeSettings.Dispose();
                    PerformanceModeSettings.Dispose();
                    ManualScanningSettings.Dispose();
                    ScheduledScanningSettings.Dispose();
                    RemovableDrivesSettings.Dispose();
                    StatusSettings.Dispose();
                }

                _disposedValue = true;
            }
        }

        
        public void Dispose()
        {
            Dispose(true);
            // Called after the section models are disposed, so a finalizer, if a subclass adds
            // one, does not run cleanup again.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
