using System;
using System.Windows;
using JalviBex.Api;

namespace JalviBex.TurnOff.Views
{
    /// <summary>
    /// Shown after protection was asked to turn off; closes itself once the unload status setting
    /// reads Off.
    /// </summary>
    public partial class AVTurnOffProgress : Window
    {
        private const string _unloadStatusSettingName = "windows.computer_security.internal.unload_status";

        private readonly ISettings _settings;
        private readonly SubscriptionId _subscription;
        private bool _closed;

        public AVTurnOffProgress(ISettings settings)
        {
            _settings = settings;
            InitializeComponent();
            // Change notifications arrive on the store's thread; the first check is queued too, so
            // it runs once the caller has shown the window.
            _subscription = _settings.Subscribe(_unloadStatusSettingName, _ => Dispatcher.BeginInvoke(new System.Action(CloseWhenOff)));
            Dispatcher.BeginInvoke(new System.Action(CloseWhenOff));
        }

        private void CloseWhenOff()
        {
            if (!_closed && _settings.GetValue(_unloadStatusSettingName, TurnOffApi_Status.Unknown) == TurnOffApi_Status.Off)
                Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            _closed = true;
            _settings.Unsubscribe(_subscription);
            base.OnClosed(e);
        }
    }
}
