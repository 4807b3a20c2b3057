/*
 * Backs the turn-off dialog: it holds the chosen feature, the selected delay before the feature
 * turns back on and an optional password, and builds the command that passes them to the native
 * turn-off call. The command converts the delay to minutes, maps the feature to the native action
 * and logs the result. Only on success or already-off does it run the optional follow-up step,
 * which for antivirus opens a progress window. The main window is closed once that call returns,
 * and Dispose releases the native library a single time.
 */
using JalviBex.Api;
using JalviBex.Tools;
using JalviBex.Wpf.Commands;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Input;
using System.Security;
using System.Windows;
using NLog;
using System;
using JalviBex.TurnOff.Views;

namespace JalviBex.TurnOff.Models
{
    internal sealed class TurnOffModel : NotifyPropertyChangedBase, IDisposable, ITurnOffModel
    {
        private readonly TurnOffApi _turnOffApi;
        private readonly ISettings _settings;
        /// <summary>
        /// Stays 0 until Dispose first runs, then becomes 1; the atomic swap means concurrent calls
        /// free the library only once.
        /// </summary>
        private int _disposed;

        /// <summary>
        /// Write-only from outside; if it is never set, the native call receives no password.
        /// </summary>
        internal SecureString Password { private get; set; }
        private TurnOnOption _selectedTurnOnOption = TurnOnOption.After5Minutes;

        private RelayCommand _turnOffCommand;

        public ICommand CancelCommand { get; } = new RelayCommand(_ => Application.Current?.Shutdown());

        public TurnOffModel(ISettings systemSettings, Action action)
        {
            _turnOffApi = new TurnOffApi();
            Action = action;
            _settings = systemSettings;
        }

        public void Dispose()
        {
            if (Interlocked.CompareExchange(ref _disposed, 1, 0) == 1)
                return;

            if (_turnOffApi != null)
            {
                _turnOffApi.Dispose();
            }
        }

        public Action Action { get; }

        public TurnOnOption SelectedTurnOnOption
        {
            get { return _selectedTurnOnOption; }
            set { _selectedTurnOnOption = value; }
        }

        public IEnumerable<TurnOnOption> TurnOnOptions => _turnOnOptions;

        public ICommand TurnOffCommand
        {
            get
            {
                // Built once and cached, so later reads return the same command instance.
                if (_turnOffCommand != null)
                    return _turnOffCommand;

                if (Action == Action.TurnOffAntiVirus)
                {
                    _turnOffCommand = new RelayCommand(_ =>
                    {
                        TurnOffFeature(() =>
                        {
                            var antiVirusConfigurationWindow = new AVTurnOffProgress(_settings);
                            antiVirusConfigurationWindow.Show();
                        });
                        // Runs after TurnOffFeature returns, so the window closes even when the
                        // native call failed, because that path only logs.
                        Application.Current?.MainWindow?.Close();
                    });
                }
                else
                {
                    _turnOffCommand = new RelayCommand(_ =>
                    {
                        TurnOffFeature();
                        Application.Current?.MainWindow?.Close();
                    });
                }

                return _turnOffCommand;
            }
        }

        private static TimeSpan GetTurnOnInterval(TurnOnOption turnOnOption)
        {
            // AfterReboot is -1, so it becomes zero minutes rather than a negative span;
            // After2Hours, for example, gives 120 minutes.
            if (turnOnOption == TurnOnOption.AfterReboot)
                return TimeSpan.Zero;

            return TimeSpan.FromMinutes((int)turnOnOption);
        }

        private void TurnOffFeature(System.Action settingAction = null)
        {
            var turnOnInterval = GetTurnOnInterval(SelectedTurnOnOption);
            // Undefined and Invalid have no map entry, so the lookup throws for them. Intervals
            // here are never negative, so the uint cast keeps the value, and AfterReboot passes 0.
            var result = _turnOffApi.TurnOff(_featureToActionMap[Action], (uint)turnOnInterval.TotalMinutes, Password);
           
            switch (result)
            {
                case TurnOffApi_Error.Success:
                    _logger.Info($"Feature {Action} turned off");
                    break;
                case TurnOffApi_Error.AlreadyOff:
                    _logger.Info($"Feature {Action} is already turned off");
                    break;
                // Any other error returns early, which skips the follow-up step.
                default:
                    _logger.Error($"Failed to turn off featur {Action}, error {result}");
                    return;
            }

            if(settingAction != null)
            {
                // Errors from the follow-up are logged and swallowed, so the window can still
                // close.
                try
                {
                    settingAction.Invoke();
                }
                catch(Exception ex)
                {
                    _logger.Error(ex, "Failed to turn off feature");
                }
            }
        }

        private static Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The choices shown to the user; None and AfterReboot are left out.
        /// </summary>
        private static readonly TurnOnOption[] _turnOnOptions =
        {
            TurnOnOption.After5Minutes, TurnOnOption.After15Minutes, TurnOnOption.After30Minutes,
            TurnOnOption.After1Hour, TurnOnOption.After2Hours, TurnOnOption.After4Hours, TurnOnOption.After8Hours, TurnOnOption.After1Day
        };

        private static readonly Dictionary<Action, TurnOffApi_Action> _featureToActionMap = new Dictionary<Action, TurnOffApi_Action>
        {
                {Action.TurnOffAntiVirus, TurnOffApi_Action.Protection},
                {Action.TurnOffFirewall, TurnOffApi_Action.Firewall},
                {Action.TurnOffDeepGuard, TurnOffApi_Action.DeepGuard},
                {Action.TurnOffRealTimeScanning, TurnOffApi_Action.RealtimeScanning},
        };
    }
}
