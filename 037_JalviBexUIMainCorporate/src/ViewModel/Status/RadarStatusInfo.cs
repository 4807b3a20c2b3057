/*
 * Builds the summary status entry for the Radar component, plus a guarded command for opening its
 * log. It registers the main status, the enabled and activated flags, the scheduler's local task
 * list, and the detailed status. A change to the detailed status only raises a RadarDetailedStatus
 * property notification. UpdateStatus shows the entry only when Radar is activated and a
 * vulnerability_scan task exists, and reports Disabled whenever Radar is not enabled. Otherwise it
 * maps the main status through a static table, with an Unknown fallback.
 */
using JalviBex.Api;
using JalviBex.Tools;
using JalviBex.Wpf;
using JalviBex.Wpf.Commands;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace JalviBex.UI.Main.Corporate.ViewModel.Status
{
    public sealed class RadarStatusInfo : SettingBasedStatusInfo
    {
        public static readonly MessageId Unknown = MessageId.Unknown;
        public static readonly MessageId Ok = MessageId.Ok;
        public static readonly MessageId NotScanned = MessageId.NotScanned;
        public static readonly MessageId Scanning = MessageId.Scanning;
        public static readonly MessageId Error = MessageId.Error;
        public static readonly MessageId Disabled = MessageId.Disabled;

        private const string _automationId = "MainUI.StatusDetails.RadarStatus";
        private RelayCommand _openLogFileCommand;
        /// <summary>
        /// Older and current log locations; the current path in _logfilePath is preferred when that
        /// file exists.
        /// </summary>
        private readonly string _oldLogfilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "JalviBex", "Log", "Radar", "fsradartools.log");

        private readonly string _logfilePath = Path.Combine(JalviBex.OneClient.Resolvers.RootSystemDataPath, "Log", "Radar", "selvizo.log");

        private struct Status
        {
            public StatusSeverity Severity;
            public MessageId Message;
            public StatusImage Image;
        }
        /// <summary>
        /// Maps each RadarProductStatus handled here to its display values. Unlike the detailed
        /// table, Unknown uses the progress image and Disabled is Attention rather than
        /// Information. UpdateStatus reaches this table only when Radar is enabled.
        /// </summary>
        private static readonly Dictionary<RadarProductStatus, Status> _statusMap = new Dictionary<RadarProductStatus, Status>
        {
            {RadarProductStatus.Disabled, new Status {
                Severity = StatusSeverity.Attention,
                Message = MessageId.Disabled,
                Image = StatusImage.Attention}
            },
            {RadarProductStatus.Error, new Status {
                Severity = StatusSeverity.Danger,
                Message = MessageId.Error,
                Image = StatusImage.Error}
            },
            {RadarProductStatus.NotScanned, new Status {
                Severity =StatusSeverity.Information,
                Message = MessageId.NotScanned,
                Image = StatusImage.Information}
            },
            {RadarProductStatus.Ok, new Status {
                Severity = StatusSeverity.Success,
                Message = MessageId.Ok,
                Image = StatusImage.Success}
            },
            {RadarProductStatus.Scanning, new Status {
                Severity = StatusSeverity.Information,
                Message = MessageId.Scanning,
                Image = StatusImage.Progress}
            },
            {RadarProductStatus.Unknown, new Status {
                Severity = StatusSeverity.Information,
                Message =MessageId.Unknown,
                Image = StatusImage.Progress}
            }
        };

        public RadarStatusInfo(ISettings settings) : base(settings)
        {
            AutomationId = _automationId;
            SubscribeForChanges(RadarCosmosNames.MainStatus);
            SubscribeForChanges(RadarCosmosNames.EnabledSetting);
            SubscribeForChanges(RadarCosmosNames.ActivatedSetting);
            SubscribeForChanges("windows.advanced_scheduler.local_tasks");
            // This handler only re-raises a change notification for RadarDetailedStatus; it does
            // not call UpdateStatus itself, and UpdateStatus never reads the detailed status.
            SubscribeForChanges(RadarCosmosNames.DetailedStatus, s => RaisePropertyChanged("RadarDetailedStatus"));
        }

        public bool IsRadarActivated
        {
            get { return Settings.GetValue<bool>(RadarCosmosNames.ActivatedSetting); }
        }

        public bool IsRadarEnabled
        {
            get { return Settings.GetValue<bool>(RadarCosmosNames.EnabledSetting); }
        }

        public bool IsRadarTaskPresent
        {
            get 
            {
                var tasks = Settings.GetValue<LocalTask[]>("windows.advanced_scheduler.local_tasks", new LocalTask[] { });
                // Null-conditional access treats an entry with a null task or a null TaskInfo as
                // not matching instead of throwing. The empty array passed as the default yields
                // false.
                return tasks.Any(task => { return task?.TaskInfo?.Name == "vulnerability_scan" ;} );
            }
        }

        public RadarProductStatus RadarStatus
        {
            // Defaults to NotScanned, not Unknown, when the setting holds no value.
            get { return Settings.GetValue<RadarProductStatus>(RadarCosmosNames.MainStatus, RadarProductStatus.NotScanned); }
        }

        public RadarProductDetailedStatus RadarDetailedStatus
        {
            // Defaults to Ok here, whereas RadarDetailedStatusInfo defaults the same setting to
            // Unknown.
            get { return Settings.GetValue<RadarProductDetailedStatus>(RadarCosmosNames.DetailedStatus, RadarProductDetailedStatus.Ok); }
        }

        public ICommand OpenLogFileCommand
        {
            get
            {
                if (_openLogFileCommand == null)
                {
                    _openLogFileCommand = new RelayCommand(_ =>
                    {
                        ExplorerShell.LaunchExecutable("notepad", File.Exists(_logfilePath) ? _logfilePath : _oldLogfilePath,
                            "", "open", 1 /* SW_NORMAL */);
                    },
                    p =>
                    {
                        // Can-execute check: true only when at least one log file exists and the
                        // command parameter is a boxed Visibility equal to Visible. A null or
                        // non-Visibility parameter gives false. For example, passing
                        // Visibility.Collapsed disables the command even when a log exists.
                        if (File.Exists(_logfilePath) || File.Exists(_oldLogfilePath))
                        {
                            if (p is Visibility)
                            {
                                return (Visibility)p == Visibility.Visible;
                            }
                        }
                        return false;
                    });
                }
                return _openLogFileCommand;
            }
        }

        protected override void UpdateStatus()
        {
            // Visibility depends only on activation and on the presence of the task. The enabled
            // flag does not hide the entry, so a disabled Radar still shows as Disabled.
            if (IsRadarActivated&& IsRadarTaskPresent)
            {
                Visibility = Visibility.Visible;
            }
            else
            {
                Visibility = Visibility.Collapsed;
            }
            // This entry contributes no overall product status, so MainStatus is cleared on every
            // update.
            MainStatus = null;
            // Checked before the table lookup, so the Disabled message wins regardless of
            // RadarStatus.
            if (!IsRadarEnabled)
            {
                Severity = StatusSeverity.Attention;
                Message = GetMessage(MessageId.Disabled);
                Image = AquireImage(StatusImage.Attention);
                return;
            }

            Status status;
            // TryGetValue keeps an unmapped status from throwing; the else branch shows the same
            // values as the Unknown row.
            if (_statusMap.TryGetValue(RadarStatus, out status))
            {
                Severity = status.Severity;
                Message = GetMessage(status.Message);
                Image = AquireImage(status.Image);
            }
            else
            {
                Severity = StatusSeverity.Information;
                Message = GetMessage(MessageId.Unknown);
                Image = AquireImage(StatusImage.Progress);
            }
        }

        public enum MessageId
        {
            Unknown,
            Ok,
            NotScanned,
            Scanning,
            Error,
            Disabled
        }
    }
}
