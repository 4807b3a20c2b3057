/*
 * Base view model for settings-driven windows. It keeps the settings source and the dispatcher of
 * the constructing thread, and it routes setting-change callbacks onto that dispatcher. Each
 * subscription is recorded so that Dispose can remove it. ProductId is read from the product-id
 * setting, and any change to that setting raises ProductName.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;

using JalviBex.Api;

namespace JalviBex.UI.Main.Corporate.ViewModel
{
    class BaseMainWindowViewModel : DefaultMainWindowViewModel, IMainWindowData, IDisposable
    {
        private const string _productIdSettingName = "windows.secl.subscriptions.product_id";

        private bool _isDisposed;
        private readonly List<SubscriptionId> _subscribtions = new List<SubscriptionId>();

        protected BaseMainWindowViewModel(ISettings settings)
        {
            Settings = settings;
            // Dispatcher.FromThread returns null for a thread without a dispatcher; handlers then
            // run on the callback thread.
            Dispatcher = Dispatcher.FromThread(System.Threading.Thread.CurrentThread);

            SubscribeForSettingChanges(_productIdSettingName, setting => RaisePropertyChanged("ProductName"));
        }

        protected ISettings Settings
        {
            get;
        }

        protected Dispatcher Dispatcher
        {
            get;
        }

        /// <summary>
        /// A missing setting reads as 0.
        /// </summary>
        protected override int ProductId => Settings.GetValue<int?>(_productIdSettingName) ?? 0;

        public void Dispose()
        {
            // A second Dispose call returns here without unsubscribing again.
            if (_isDisposed) { return; }
            _isDisposed = true;

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing) { return; }

            foreach (var subscription in _subscribtions)
            {
                Settings.UnsubscribeIgnoreConnectionErrors(subscription);
            }
            _subscribtions.Clear();
        }

        protected void SubscribeForSettingChanges(string settingName, SettingChangedHandler handler)
        {
            _subscribtions.Add(Settings.Subscribe(settingName, setting =>
            {
                if (Dispatcher != null && !Dispatcher.CheckAccess())
                {
                    // The handler is queued asynchronously on the UI thread and receives the
                    // setting name as its argument.
                    Dispatcher.BeginInvoke((Delegate)handler, settingName);
                }
                else
                {
                    handler(settingName);
                }
            }));
        }
    }
}
