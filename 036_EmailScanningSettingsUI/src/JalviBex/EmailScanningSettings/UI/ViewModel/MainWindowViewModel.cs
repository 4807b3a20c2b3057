/*
 * Backs the main window by holding the antispam switch and the two sender list view models. The
 * antispam value, and whether it may be changed, are read once at construction. Setting
 * IsAntispamEnabled needs administrator rights; without them the setter restarts the application
 * elevated and leaves the value alone. Failures in restarting or saving are logged and shown to
 * the user with a localized message.
 */
using System;
using JetBrains.Annotations;
using NLog;

namespace JalviBex.EmailScanningSettings.UI.ViewModel
{
    internal class MainWindowViewModel
    {
        private readonly IAntispamEnabledStateUpdater _antispamEnabledStateUpdater;
        private readonly IApplicationServices _applicationServices;
        private readonly IErrorReporter _errorReporter;
        private readonly IResourceLoader _resourceLoader;
        private bool _isAntispamEnabled;
        private Logger _logger = LogManager.GetCurrentClassLogger();

        public MainWindowViewModel(IAntispamEnabledStateProvider antispamEnabledStateProvider,
            IAntispamEnabledStateUpdater antispamEnabledStateUpdater,
            ISenderListSettingsViewModel whitelistedSendersViewModel,
            ISenderListSettingsViewModel blacklistedSendersViewModel, IApplicationServices applicationServices,
            IErrorReporter errorReporter, IResourceLoader resourceLoader)
        {
            _antispamEnabledStateUpdater = antispamEnabledStateUpdater;
            _applicationServices = applicationServices;
            WhitelistedSendersViewModel = whitelistedSendersViewModel;
            BlacklistedSendersViewModel = blacklistedSendersViewModel;
            _errorReporter = errorReporter;
            _resourceLoader = resourceLoader;
            _isAntispamEnabled = antispamEnabledStateProvider.GetAntispamEnabledState();
            // Computed once, so a later change of the setting's constraints is not reflected.
            IsAntispamEnabledModifiable = !antispamEnabledStateProvider.IsAntispamEnabledStateReadOnly();
        }

        public bool IsAntispamEnabled
        {
            get { return _isAntispamEnabled; }
            set
            {
                if (!_applicationServices.IsElevated)
                {
                    DoWithErrorHandling(() =>
                    {
                        _applicationServices.RestartSelfWithElevation();
                    }, "EmailScanningSettings.RestartError");
                    // Nothing is saved here, and the value stays as it was.
                    return;
                }

                bool oldValue = _isAntispamEnabled;
                // Setting the current value again writes nothing and logs nothing.
                if (oldValue == value)
                    return;
                _logger.Info($"Changing antispam state: {oldValue}->{value}");

                DoWithErrorHandling(() =>
                {
                    _antispamEnabledStateUpdater.SetAntispamEnabledState(value);
                    // The field changes only after the write succeeds, so after a failed save it
                    // keeps the old value.
                    _isAntispamEnabled = value;
                }, "EmailScanningSettings.SaveError");
            }
        }

        public bool IsAntispamEnabledModifiable { get; set; }

        public ISenderListSettingsViewModel WhitelistedSendersViewModel { get; set; }
        public ISenderListSettingsViewModel BlacklistedSendersViewModel { get; set; }

        /// <summary>
        /// Catches every exception from action, so callers carry on normally after a failure.
        /// </summary>
        private void DoWithErrorHandling(Action action, string errorMessageId)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                // Example: a missing SaveError resource and an exception message "denied" give
                // "►EmailScanningSettings.SaveError denied".
                var message = $"{_resourceLoader.LoadString(errorMessageId)} {ex.Message}";
                _errorReporter.ReportError(message);
            }
        }
    }
}
