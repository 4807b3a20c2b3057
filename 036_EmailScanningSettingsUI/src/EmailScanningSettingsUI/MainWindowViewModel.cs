/*
 * Backs the main window: it exposes the antispam switch, whether that switch may be changed, and
 * the two sender-list view models. The initial switch state and its lock are read once in the
 * constructor. Setting IsAntispamEnabled saves the new value through the updater on a thread-pool
 * thread while the caller waits. The stored value changes only when that save succeeds; a failure
 * is logged and shown to the user as a message.
 */
using System;
using EmailScanningSettingsUI.Customization;
using NLog;

namespace EmailScanningSettingsUI
{
    internal class MainWindowViewModel
    {
        private readonly IAntispamEnabledStateUpdater _antispamEnabledStateUpdater;
        private readonly IErrorReporter _errorReporter;
        private readonly ICustomizationReader _customizationReader;
        private bool _isAntispamEnabled;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public MainWindowViewModel(
            IAntispamEnabledStateProvider antispamEnabledStateProvider,
            IAntispamEnabledStateUpdater antispamEnabledStateUpdater,
            ISenderListSettingsViewModel whitelistedSendersViewModel,
            ISenderListSettingsViewModel blacklistedSendersViewModel,
            IErrorReporter errorReporter,
            ICustomizationReader customizationReader)
        {
            _antispamEnabledStateUpdater = antispamEnabledStateUpdater;
            WhitelistedSendersViewModel = whitelistedSendersViewModel;
            BlacklistedSendersViewModel = blacklistedSendersViewModel;
            _errorReporter = errorReporter;
            _customizationReader = customizationReader;
            _isAntispamEnabled = antispamEnabledStateProvider.GetAntispamEnabledState();
            
            // This class reads the lock only here, so a lock applied while the window is open is
            // not picked up.
            IsAntispamEnabledModifiable = !antispamEnabledStateProvider.IsAntispamEnabledStateReadOnly();
        }

        public bool IsAntispamEnabled
        {
            get
            {
                return _isAntispamEnabled;
            }
            set
            {
                var originalState = _isAntispamEnabled;
                // Assigning the current value does nothing, so no save and no log entry happen. If
                // the save fails, the getter keeps returning the old value.
                if (originalState != value && TryChangeAntispamEnabledState(value))
                {
                    _isAntispamEnabled = value;
                    _logger.Info($"Antispam state changed: {originalState}->{value}");
                }
            }
        }

        public bool IsAntispamEnabledModifiable { get; set; }

        public ISenderListSettingsViewModel WhitelistedSendersViewModel { get; set; }
        public ISenderListSettingsViewModel BlacklistedSendersViewModel { get; set; }

        private bool TryChangeAntispamEnabledState(bool newValue)
        {
            return ThreadingHelper.ExecuteInNonUiThread(
                action: () => _antispamEnabledStateUpdater.SetAntispamEnabledState(newValue),
                onError: OnFailureToSaveSetting);
        }

        private void OnFailureToSaveSetting(Exception exception)
        {
            _logger.Error(exception);
            // The third argument is passed as the default text, and the exception message is
            // appended after a space.
            string message = _customizationReader.GetString(@"Localization\spam-control-ui", "saveSettingError", "Failed to save setting. Error message:");
            _errorReporter.ReportError($"{message} {exception.Message}");
        }
    }
}
