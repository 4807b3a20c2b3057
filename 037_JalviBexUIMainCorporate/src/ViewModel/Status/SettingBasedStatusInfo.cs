/*
 * Base for status items that refresh when named settings change. The constructor captures the
 * dispatcher of the creating thread, and each subscription callback is sent to that dispatcher
 * when it fires on another thread, or runs inline otherwise. Dispose releases each recorded
 * subscription once.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using JalviBex.Api;

namespace JalviBex.UI.Main.Corporate.ViewModel.Status
{
    public abstract class SettingBasedStatusInfo : StatusInfoBase, IDisposable
    {
        private readonly List<SubscriptionId> _subscribtions = new List<SubscriptionId>();
        /// <summary>
        /// Volatile so that a dispose on one thread is seen by callbacks that run on another.
        /// </summary>
        private volatile bool _isDisposed;

        protected SettingBasedStatusInfo(ISettings settings)
        {
            Settings = settings;
            // FromThread returns null for a thread with no dispatcher, and then callbacks run on
            // whatever thread raises them.
            Dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
        }

        protected Dispatcher Dispatcher { get; }

        protected ISettings Settings { get; }

        protected void SubscribeForChanges(string name)
        {
            _subscribtions.Add(Settings.Subscribe(name, (settingName) =>
                                                  {
                                                      if (Dispatcher != null && !Dispatcher.CheckAccess())
                                                      {
                                                          Dispatcher.BeginInvoke((Action)UpdateStatusInternal);
                                                          return;
                                                      }

                                                      UpdateStatusInternal();
                                                  }));
        }

        protected void SubscribeForChanges(string name, SettingChangedHandler handler)
        {
            _subscribtions.Add(Settings.Subscribe(name, (settingName) =>
            {
                if (Dispatcher != null && !Dispatcher.CheckAccess())
                {
                    // The handler gets the subscribed name, not the name the callback receives.
                    Dispatcher.BeginInvoke(handler, name);
                    return;
                }
                handler(name);
            }));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // A repeated Dispose returns here, so no subscription is unsubscribed twice.
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            foreach (var subsciption in _subscribtions)
            {
                Settings.UnsubscribeIgnoreConnectionErrors(subsciption);
            }
            _subscribtions.Clear();
        }

        private void UpdateStatusInternal()
        {
            // Skips updates that were queued through BeginInvoke before Dispose ran.
            if (_isDisposed)
            {
                return;
            }

            UpdateStatus();
        }
    }
}
