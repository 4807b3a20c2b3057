/*
 * Backs the About window's bindings with live values. Product subscription and version come from
 * window resources, and the component version comes from the 32-bit HKLM registry view. The
 * license text list is rebuilt from registry-listed files by AboutItems. The constructor creates
 * the settings API and subscribes to the product-id setting, and the callback raises a change
 * notification for ProductSubscription on the UI thread. Dispose must run when the window closes,
 * so that it unsubscribes and releases the settings instance.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

using JalviBex.Api;
using JalviBex.Tools;
using JalviBex.Wpf.Commands;
using JalviBex.OneClient;

using Microsoft.Win32;

using NLog;

using LogManager = NLog.LogManager;

namespace JalviBex.About
{
    internal sealed class AboutDataContext : NotifyPropertyChangedBase, IAboutDataContext, IDisposable
    {
        /// <summary>
        /// Setting key used both for reading the product id and for the change subscription;
        /// Dispose unsubscribes from it.
        /// </summary>
        private const string _productIdSettingName = "windows.secl.subscriptions.product_id";

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly Window _window = null;
        /// <summary>
        /// Captures the dispatcher of the constructing thread, normally the UI thread, so settings
        /// callbacks can be marshalled back to it.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.FromThread(Thread.CurrentThread);

        /// <summary>
        /// Stays null if the constructor failed to create the settings API, and is set to null
        /// again by Dispose.
        /// </summary>
        private ISettings _settings = null;
        /// <summary>
        /// Keeps its default value when Subscribe throws, and is passed unchanged to Unsubscribe in
        /// Dispose.
        /// </summary>
        private readonly SubscriptionId _subscriptionId;

        /// <summary>
        /// Read product subscription information from COSMOS
        /// </summary>
        public string ProductSubscription
        {
            get
            {
                // 1000-1005 are handled as not found
                try
                {
                    // If _settings is null here, the access throws into the catch below, so the
                    // property degrades to an empty string instead of failing the binding.
                    int? productId = _settings.GetValue<int>(_productIdSettingName);
                    // For example, id 1003 gives an empty string, while id 1010 looks up the
                    // resource "Elements.1010". A missing window, a missing resource or a
                    // non-string resource also gives an empty string.
                    return productId is >= 1000 and <= 1005
                        ? string.Empty
                        : _window?.TryFindResource($"Elements.{productId}") as string ?? string.Empty;
                }
                catch (Exception ex)
                {
                    _logger.Debug(ex, "Failed to read product Id from the COSMOS. Fallback to empty product subscription name.");
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Read Product version
        /// </summary>
        public string ProductVersion
        {
            get
            {
                // Returns null, not an empty string, when there is no window or no string resource
                // with that key.
                return _window?.TryFindResource("Product.Version") as string;
            }
        }

        /// <summary>
        /// Return a combination of component Version and Config from registry
        /// </summary>
        public string ComponentVersion
        {
            get
            {
                // Each part is empty when its registry value is absent, so with nothing installed
                // the result is just "/".
                return ReadStringSetting("Version") + "/" + ReadStringSetting("Config");
            }
        }

        /// <summary>
        /// Read Copyright years
        /// </summary>
        public string CopyrightYears
        {
            get
            {
                return "2013-2022";
            }
        }

        /// <summary>
        /// Third party licenses collection
        /// </summary>
        public ObservableCollection<Inline> Portions
        {
            get
            {
                // A fresh collection is built on every read, which re-reads the registry and every
                // license file each time the binding evaluates.
                var result = new ObservableCollection<Inline>();
                var items = new AboutItems();
                items.CollectData(result);
                return result;
            }
        }

        /// <summary>
        /// Uri commands execution entry point
        /// </summary>
        public ICommand ShowUrl { get; private set; }

        /// <summary>
        /// The AboutDataContext constructor
        /// </summary>
        public AboutDataContext(Window window)
        {
            _window = window;
            ShowUrl = new OpenUrlCommand();
            try
            {
                // Settings are scoped to the system and identified by the entry assembly's name;
                // any failure leaves the context working without settings.
                _settings = new CosmosApi(CosmosScope.System, Assembly.GetEntryAssembly().GetName().Name);
                _subscriptionId = _settings.Subscribe(_productIdSettingName, OnProductSubscriptionChanged);
            }
            catch (Exception exception)
            {
                _logger.Debug(exception, "Failed to create COSMOS API instance. Do not use COSMOS.");
            }
        }

        /// <summary>
        /// Notify that the product subscription setting has changed
        /// </summary>
        private void OnProductSubscriptionChanged(string setting)
        {
            // The subscription callback may arrive on a non-UI thread. Invoke blocks until the
            // notification has run on the dispatcher thread. With no dispatcher, the notification
            // is raised directly.
            if (_dispatcher != null && !_dispatcher.CheckAccess())
            {
                _dispatcher.Invoke(() => RaisePropertyChanged(nameof(ProductSubscription)));
                return;
            }

            RaisePropertyChanged(nameof(ProductSubscription));
        }

        /// <summary>
        /// Dispose the AboutDataContext
        /// </summary>
        public void Dispose()
        {
            try
            {
                // The unsubscribe runs inside try, so a failure is only logged and the settings
                // instance is still disposed below.
                _settings?.Unsubscribe(_subscriptionId);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to unsubscribe from setting 'windows.secl.subscriptions.product_id'");
            }

            if (_settings is IDisposable disposableSettings)
            {
                disposableSettings.Dispose();
            }

            // After this, ProductSubscription falls into its catch path and returns an empty
            // string.
            _settings = null;
        }

        /// <summary>
        /// Read component config/version as string from registry
        /// </summary>
        private static string ReadStringSetting(string setting)
        {
            // The 32-bit view is opened explicitly, so a 64-bit process reads the same keys as a
            // 32-bit one.
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                using (var jalvibexRegKey = hklm.OpenSubKey(Resolvers.RootRegistry + "\\OneClient"))
                {
                    string value = string.Empty;
                    value = jalvibexRegKey?.GetValue(setting) as string;
                    // A missing subkey or a non-string value both end up as an empty string.
                    return value ?? "";
                }
            }
        }
    }
}
