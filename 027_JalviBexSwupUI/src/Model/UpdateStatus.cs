/*
 * Status of an update as read from JSON, held in two layers: Value and Code keep what the agent
 * reported, while DisplayValue and DisplayCode drive what the UI shows and can be overridden
 * separately. Setting Value or Code copies it into the display layer. Each display setter
 * recomputes the derived flags and raises notifications for Text and Hint, which
 * UpdateStatusFormatter builds from the whole object.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using JalviBex.SwupUI.Helpers;
using JalviBex.Tools;

namespace JalviBex.SwupUI.Model
{
    /// <summary>
    /// Values are read and written as their EnumMember names through StringEnumConverter; Unknown
    /// has no such attribute and is also the default, 0.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    internal enum UpdateStatusValue
    {
        Unknown = 0,
        [EnumMember(Value = "installation_requested")]
        InstallationRequested = 1,
        [EnumMember(Value = "installation_failed")]
        InstallationFailed = 2,
        [EnumMember(Value = "installation_executing")]
        InstallationExecuting = 3,
        [EnumMember(Value = "installation_completed_pending_reboot")]
        InstallationCompletedPendingReboot = 4,
        [EnumMember(Value = "installation_canceled")]
        InstallationCanceled = 5,
        [EnumMember(Value = "file_downloading")]
        FileDownloading = 6,
        [EnumMember(Value = "file_download_failed")]
        FileDownloadFailed = 7,
        [EnumMember(Value = "file_download_completed")]
        FileDownloadCompleted = 8,
        [EnumMember(Value = "file_manual_download_required")]
        FileManualDownloadRequired = 9,
        [EnumMember(Value = "installation_completed")]
        InstallationCompleted = 10,
        [EnumMember(Value = "installation_will_continue_after_reboot")]
        InstallationWillContinueAfterReboot = 11,
        [EnumMember(Value = "file_validation_failed")]
        FileValidationFailed = 12,
        [EnumMember(Value = "file_is_missing")]
        FileIsMissing = 13,
        [EnumMember(Value = "installation_hung_up")]
        InstallationHungUp = 14,
        [EnumMember(Value = "installation_excluded")]
        InstallationExcluded = 15,
        [EnumMember(Value = "pending_user_action")]
        PendingUserAction = 16
    }

    internal class UpdateStatus : NotifyPropertyChangedBase
    {
        private string _code = string.Empty;
        private string _displayCode = string.Empty;
        private UpdateStatusValue _value;
        private UpdateStatusValue _displayValue;

        private bool _success;
        private bool _error;
        private bool _inProgress;
        private bool _inQueue;
        private bool _isDownloadable;
        private bool _isRetryable;
        private bool _isRebootRequired;

        [JsonProperty("code")]
        public string Code
        {
            get => _code;
            set
            {
                _code = value;
                // Routing through DisplayCode keeps the shown code in step with each new code from
                // JSON.
                DisplayCode = value;
            }
        }

        public string DisplayCode
        {
            get => _displayCode;
            set
            {
                // The stored display code is the formatter's processed form of the input, not the
                // raw value; the callback refreshes Text and Hint.
                var code = UpdateStatusFormatter.GetCode(value);
                Set(ref _displayCode, code, () => {
                    RaisePropertyChanged(nameof(Text));
                    RaisePropertyChanged(nameof(Hint));
                });
                // A code that is an absolute URL marks the update as downloadable, and a
                // downloadable update is never retryable.
                IsDownloadable = Uri.IsWellFormedUriString(code, UriKind.Absolute);
                // Both display setters recompute IsRetryable, so the result is correct whichever
                // of code or value is set last during deserialization.
                IsRetryable = Error && !IsDownloadable;
            }
        }

        [JsonProperty("value")]
        public UpdateStatusValue Value
        {
            get => _value;
            set
            {
                _value = value;
                // The display value follows every change of the real value, which replaces any
                // earlier override, such as the one set for fake items.
                DisplayValue = value;
            }
        }

        public UpdateStatusValue DisplayValue
        {
            get => _displayValue;
            set
            {
                Set(ref _displayValue, value, () => {
                    RaisePropertyChanged(nameof(Text));
                    RaisePropertyChanged(nameof(Hint));
                });

                // For example, FileDownloadFailed maps to Error, so Error becomes true and
                // Success, InProgress and InQueue become false; at most one of the four flags is
                // true, and none when the stage is None.
                var stage = value.ToUpdateStage();

                Success = stage == UpdateStage.Succeeded;
                Error = stage == UpdateStage.Error;
                InProgress = stage == UpdateStage.InProgress;
                InQueue = stage == UpdateStage.InQueue;

                Stage = stage;

                IsRetryable = Error && !IsDownloadable;
            }
        }

        public bool Success { get => _success; set => Set(ref _success, value); }

        public bool Error { get => _error; set => Set(ref _error, value); }

        public bool InProgress { get => _inProgress; set => Set(ref _inProgress, value); }

        public bool InQueue { get => _inQueue; set => Set(ref _inQueue, value); }

        /// <summary>
        /// Hint depends on downloadability, so it is raised again along with this property.
        /// </summary>
        public bool IsDownloadable { get => _isDownloadable; set => Set(ref _isDownloadable, value, () => RaisePropertyChanged(nameof(Hint))); }

        public bool IsRetryable { get => _isRetryable; set => Set(ref _isRetryable, value); }

        /// <summary>
        /// A change refreshes Text and Hint, both of which the formatter computes from this object.
        /// </summary>
        public bool IsRebootRequired {  get => _isRebootRequired; set => Set(ref _isRebootRequired, value, () => {
            RaisePropertyChanged(nameof(Text));
            RaisePropertyChanged(nameof(Hint));
        }); }

        /// <summary>
        /// Raises no notification; the DisplayValue setter keeps it in step with the stage flags.
        /// </summary>
        public UpdateStage Stage { get; set; }

        public string Text => UpdateStatusFormatter.GetText(this);

        public string Hint => UpdateStatusFormatter.GetHint(this);
    }
}
