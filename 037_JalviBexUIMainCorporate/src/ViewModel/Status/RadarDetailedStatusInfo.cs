/*
 * Displays the detailed state of the Radar component as a status entry and offers a command that
 * opens its log in Notepad. A static table maps each RadarProductDetailedStatus to a severity, a
 * message id and an image. UpdateStatus reads the detailed status setting, looks the value up in
 * that table and pushes the three results into the base properties. When the lookup fails it logs
 * the error instead of throwing. The log command prefers the current log path and falls back to
 * the older one.
 */
using JalviBex.Api;
using JalviBex.Tools;
using JalviBex.Wpf.Commands;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace JalviBex.UI.Main.Corporate.ViewModel.Status
{
    public class RadarDetailedStatusInfo : SettingBasedStatusInfo
    {
        public static readonly MessageId Unknown = MessageId.Unknown;
        public static readonly MessageId Ok = MessageId.Ok;
        public static readonly MessageId Collecting = MessageId.Collecting;
        public static readonly MessageId Sending = MessageId.Sending;
        public static readonly MessageId ErrorUpdates = MessageId.ErrorUpdates;
        public static readonly MessageId ErrorSoftware = MessageId.ErrorSoftware;
        public static readonly MessageId ErrorTimeout = MessageId.ErrorTimeout;
        public static readonly MessageId ErrorOther = MessageId.ErrorOther;
        public static readonly MessageId ErrorSending = MessageId.ErrorSending;
        public static readonly MessageId ErrorSerializing = MessageId.ErrorSerializing;
        public static readonly MessageId ErrorNoData = MessageId.ErrorNoData;
        public static readonly MessageId ErrorEnabling = MessageId.ErrorEnabling;
        public static readonly MessageId ErrorDotNet = MessageId.ErrorDotNet;
        public static readonly MessageId ErrorExitCode = MessageId.ErrorExitCode;
        public static readonly MessageId SubscriptionExpired = MessageId.SubscriptionExpired;
        public static readonly MessageId Disabled = MessageId.Disabled;
        public static readonly MessageId Checking = MessageId.Checking;  

        private const string _automationId = "MainUI.StatusDetails.RadarStatus";
        /// <summary>
        /// Static, so one logger is shared by all instances; only the failure path of UpdateStatus
        /// writes to it.
        /// </summary>
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        private RelayCommand _openLogFileCommand;
        /// <summary>
        /// Older log location under the common application data folder, used only when the file at
        /// _logfilePath does not exist.
        /// </summary>
        private readonly string _oldLogfilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "JalviBex", "Log", "Radar", "fsradartools.log");

        /// <summary>
        /// Current log location, checked first each time the command runs.
        /// </summary>
        private readonly string _logfilePath = Path.Combine(JalviBex.OneClient.Resolvers.RootSystemDataPath, "Log", "Radar", "selvizo.log");

        /// <summary>
        /// One row of _statusMap: the three display values for a detailed status.
        /// </summary>
        private struct Status
        { 
            public StatusSeverity Severity;
            public MessageId Message; 
            public StatusImage Image;
        }
        /// <summary>
        /// Every MessageId value has exactly one row here. Ok maps to Success. The error states map
        /// to Danger with the error image, and the in-progress states (Collecting, Checking,
        /// Sending) map to Information with the progress image. SubscriptionExpired maps to
        /// Attention, and Unknown and Disabled map to Information with the information image. A
        /// detailed status missing from this table makes the indexer in UpdateStatus throw.
        /// </summary>
        private static readonly Dictionary<RadarProductDetailedStatus, Status> _statusMap = new Dictionary<RadarProductDetailedStatus, Status>
        {
            {RadarProductDetailedStatus.Unknown, new Status { 
                Severity = StatusSeverity.Information,
                Message =MessageId.Unknown, 
                Image = StatusImage.Information} 
            },
            {RadarProductDetailedStatus.Ok, new Status { 
                Severity = StatusSeverity.Success,
                Message = MessageId.Ok, 
                Image = StatusImage.Success} 
            },
            {RadarProductDetailedStatus.Collecting, new Status { 
                Severity =StatusSeverity.Information,
                Message = MessageId.Collecting, 
                Image = StatusImage.Progress} 
            },
            {RadarProductDetailedStatus.Checking, new Status { 
                Severity =StatusSeverity.Information,
                Message = MessageId.Checking, 
                Image = StatusImage.Progress} 
            },
            {RadarProductDetailedStatus.Sending, new Status { 
                Severity =StatusSeverity.Information,
                Message = MessageId.Sending, 
                Image = StatusImage.Progress} 
            },
            {RadarProductDetailedStatus.ErrorUpdates, new Status { 
                Severity =StatusSeverity.Danger,
                Message = MessageId.ErrorUpdates, 
                Image = StatusImage.Error} 
            },
            {RadarProductDetailedStatus.ErrorSoftware, new Status { 
                Severity =StatusSeverity.Danger,
                Message = MessageId.ErrorSoftware, 
                Image = StatusImage.Error} 
            },
            {RadarProductDetailedStatus.ErrorTimeout, new Status { 
                Severity =StatusSeverity.Danger,
                Message = MessageId.ErrorTimeout, 
                Image = StatusImage.Error} 
            },
            {RadarProductDetailedStatus.ErrorOther, new Status { 
                Severity =StatusSeverity.Danger,
                Message = MessageId.ErrorOther, 
                Image = StatusImage.Error} 
            },
            {RadarProductDetailedStatus.ErrorSending, new Status { 
                Severity =StatusSeverity.Danger,
                Message = MessageId.ErrorSending, 
                Image = StatusImage.Error} 
            },
            {RadarProductDetailedStatus.ErrorSerializing, new Status { 
                Severity =StatusSeverity.Danger,
                Message = MessageId.ErrorSerializing, 
                Image = StatusImage.Error} 
            },
            {RadarProductDetailedStatus.ErrorNoData, new Status { 
                Severity = StatusSeverity.Danger,
                Message = MessageId.ErrorNoData, 
                Image = StatusImage.Error} 
            },
            {RadarProductDetailedStatus.ErrorEnabling, new Status { 
                Severity =StatusSeverity.Danger,
                Message = MessageId.ErrorEnabling, 
                Image = StatusImage.Error} 
            },
            {RadarProductDetailedStatus.ErrorDotNet, new Status { 
                Severity =StatusSeverity.Danger,
                Message = MessageId.ErrorDotNet, 
                Image = StatusImage.Error} 
            },
            {RadarProductDetailedStatus.ErrorExitCode, new Status { 
                Severity =StatusSeverity.Danger,
                Message = MessageId.ErrorExitCode,
                Image = StatusImage.Error}
            },
            {RadarProductDetailedStatus.SubscriptionExpired, new Status { 
                Severity =StatusSeverity.Attention,
                Message = MessageId.SubscriptionExpired,
                Image = StatusImage.Attention}
            },
            {RadarProductDetailedStatus.Disabled, new Status { 
                Severity =StatusSeverity.Information,
                Message = MessageId.Disabled,
                Image = StatusImage.Information}
            }
        };

        public RadarDetailedStatusInfo(ISettings settings) : base(settings)
        {
            AutomationId = _automationId;
            // Only the detailed status setting name is registered, so the Radar enabled and
            // activated flags play no part in this entry.
            SubscribeForChanges(RadarCosmosNames.DetailedStatus);
        }

        public RadarProductDetailedStatus RadarDetailedStatus
        {
            // Falls back to Unknown when the setting holds no value; the table maps Unknown to an
            // information-level entry.
            get { return Settings.GetValue<RadarProductDetailedStatus>(RadarCosmosNames.DetailedStatus, RadarProductDetailedStatus.Unknown); }
        }

        public ICommand OpenLogFileCommand
        {
            get 
            {
                // Created once on first access and then reused, so every binding sees the same
                // command instance.
                if (_openLogFileCommand == null)
                {                    
                    _openLogFileCommand = new RelayCommand(_ =>
                    {
                        // Chooses the current log when that file exists and otherwise the older
                        // path, whether or not the older file exists. No can-execute predicate is
                        // passed here, unlike the command in RadarStatusInfo.
                        ExplorerShell.LaunchExecutable("notepad", File.Exists(_logfilePath) ? _logfilePath : _oldLogfilePath, 
                            "", "open", 1 /* SW_NORMAL */);
                    });
                }
                return _openLogFileCommand; 
            }
        }

        protected override void UpdateStatus()
        {
            try
            {
                // Set before the lookup, so the entry stays visible even if the lookup below
                // fails.
                Visibility = Visibility.Visible;
                // Uses the indexer rather than TryGetValue, so an unmapped status throws
                // KeyNotFoundException, which is caught below. For example, ErrorTimeout yields
                // Danger, the ErrorTimeout message and the error image.
                var status = _statusMap[RadarDetailedStatus];
                Severity = status.Severity;
                Message = GetMessage(status.Message);
                Image = AquireImage(status.Image);
            }
            catch (Exception ex)
            {
                // On failure, Severity, Message and Image keep whatever values they had before
                // this update.
                _logger.Error(ex);
            }
        }        

        /// <summary>
        /// Each value also serves as a resource key: GetMessage looks the enum value itself up in
        /// the application resources to get the message element.
        /// </summary>
        public enum MessageId
        {
            Unknown,
            Ok,
            Collecting,
            Checking,
            Sending,
            ErrorUpdates,
            ErrorSoftware,
            ErrorTimeout,
            ErrorOther,
            ErrorSending,
            ErrorSerializing,
            ErrorNoData,
            ErrorEnabling,
            ErrorDotNet,
            ErrorExitCode,
            SubscriptionExpired,
            Disabled
        }
    }
}
