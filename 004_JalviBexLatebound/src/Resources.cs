using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;

namespace JalviBex.Latebound
{
    /// <summary>
    /// Loads resources from lateboud file.
    /// </summary>
    public sealed class Resources : ResourceDictionary, IDisposable
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Prefix added to strings found outside latebound dictionaries, making text that does not
        /// come from the latebound source visible on screen.
        /// </summary>
        public const char MissingMarker = '►';

        public LateboundManager Manager { get; private set; }

        /// <summary>
        ///  This flag is needed to maintain the compatibility with the clients and other applications that are using Latebound files.
        ///  The standalone mode forces other clients to use Latebound mode without product specific styling modifications.
        /// </summary>
        public static bool IsStandaloneMode { get; set; }


        public Resources()
        {
        }

        private string _config;

        public string Config
        {
            get { return _config; }
            set
            {
                if (_config == value)
                {
                    return;
                }
                _config = value;
                // Setting either Config or Update rebuilds the manager, so assigning both in XAML
                // can load twice; the first load may use the default Update value.
                UpdateResources();
            }
        }

        private bool _update;

        public bool Update
        {
            get { return _update; }
            set
            {
                if (_update == value)
                {
                    return;
                }
                _update = value;
                UpdateResources();
            }
        }

        private void UpdateResources()
        {
            if (Manager != null)
            {
                // Unsubscribe before disposing so a late event from the old manager never reaches
                // OnChanged subscribers.
                Manager.OnLateboudChanged -= Manager_OnLateboudChanged;
                Manager.Dispose();
                Manager = null;
            }
            // A null Config leaves this dictionary with no manager, and the previous one is
            // already disposed.
            if (_config == null)
            {
                return;
            }
            Manager = new LateboundManager(this, _config, _update, GetProductId());
            Manager.OnLateboudChanged += Manager_OnLateboudChanged;
            // Load is called only after the handler is attached, so changes raised during the
            // first load are forwarded.
            Manager.Load(true);
        }

        /// <summary>
        /// Forwards changes of LateBound manager to subscribers.
        /// </summary>
        private void Manager_OnLateboudChanged(object sender, EventArgs e)
        {
            OnChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            if (Manager != null)
            {
                Manager.Dispose();
                Manager = null;
            }
        }

        public event EventHandler OnChanged;

        /// <summary>
        /// Finds resource from this or application default dictionaries and returns it. Also sets Resources where the resource was found from. Resources will be null if they are not used.
        /// Parameter target must be non-null and to have a non-null Resources, otherwise Application.Current.Resources is used.
        /// This uses same logic that is described in https://social.msdn.microsoft.com/Forums/vstudio/en-US/1f1cc7ac-453c-478f-a771-ca5df4c81c23/changing-styles-at-runtime?forum=wpf
        /// </summary>
        public static object FindResource(FrameworkElement target, object resourceKey)
        {
            Resources resources = null;
            return FindResource(target, resourceKey, ref resources);
        }


        internal static object FindResource(FrameworkElement target, object resourceKey, ref Resources resources)
        {
            // Search order: the element's own dictionary, then its logical parents up to the root,
            // then the application.
            object resource = GetResource(target?.Resources, resourceKey, ref resources);
            if (resource != null)
            {
                return resource;
            }

            if (target?.Parent != null)
            {
                resource = FindResource(target.Parent as FrameworkElement, resourceKey, ref resources);
            }

            if (resource != null)
            {
                return resource;
            }

            // Application resource is "Themes/Generic.xaml", but Application.Resources will not merge Themes/*.xaml files.
            return GetResource(Application.Current.Resources, resourceKey, ref resources);
        }


        /// <summary>
        /// Get resource from this or from merged dictionaries recursively and return it. Also sets Resources where the resource was found from. Resources will be null if they are not used.
        /// Resource dictionaries are searched recursively in the order they are merged in case of merged dictionaries.
        /// Starting search from last dictionary matches the behaviour on how WPF searches implicit application resources.
        /// </summary>
        private static object GetResource(ResourceDictionary rd, object resourceKey, ref Resources resources, bool isLateboundResources = false)
        {
            // Reset first so a failed search never leaves a dictionary from an earlier branch in
            // the ref result.
            resources = null;
            if (rd == null || resourceKey == null)
            {
                return null;
            }
            Resources currentLateboundResources = rd as Resources;
            // Once a Resources dictionary is passed on the way down, every merged dictionary below
            // it counts as latebound, so its strings stay unmarked.
            isLateboundResources = isLateboundResources || currentLateboundResources != null || IsStandaloneMode;
            object resource = GetResourceFromDictionary(rd, resourceKey, isLateboundResources);
            if (resource != null)
            {
                resources = currentLateboundResources;
                return resource;
            }
            // Last merged dictionary first, so a later merge overrides an earlier one with the
            // same key.
            foreach (ResourceDictionary dictionary in rd.MergedDictionaries.Reverse())
            {
                resource = GetResource(dictionary, resourceKey, ref resources, isLateboundResources);
                if (resource != null)
                {
                    // A hit inside a nested dictionary is reported as the outermost Resources on
                    // the path, which owns the manager.
                    if (currentLateboundResources != null)
                    {
                        resources = currentLateboundResources;
                    }
                    return resource;
                }
            }
            return null;
        }

        
        /// <summary>
        /// Get resource from dictionary directly, not recursively. Return null if resource is not found.
        /// </summary>
        private static object GetResourceFromDictionary(ResourceDictionary rd, object resourceKey, bool isLateboundResources = false)
        {
            // An empty string key is never looked up.
            if (rd == null || resourceKey == null || ((resourceKey as string)?.Length == 0))
            {
                return null;
            }

            isLateboundResources = isLateboundResources || rd is Resources || IsStandaloneMode;
            // Linear scan with Equals rather than the indexer, so only keys stored in this
            // dictionary match; merged dictionaries are skipped here.
            foreach (var key in rd.Keys)
            {
                if (key == null)
                {
                    continue;
                }
                if (key.Equals(resourceKey))
                {
                    object resource = rd[key];
                    string stringValue = resource as string;
                    if (stringValue != null && !isLateboundResources)
                    {
                        // Adds the marker only once, e.g. "Save" becomes "►Save" while "►Save"
                        // stays unchanged.
                        return stringValue.Length != 0 && stringValue[0] == MissingMarker ? resource : $"{MissingMarker}{resource}";
                    }
                    return resource;
                }
            }
            return null;
        }

        private static uint? GetProductId()
        {
            try
            {
                _logger.Debug("RootRegistry: " + OneClient.Resolvers.RootRegistry);
                using (var key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32))
                {
                    using (var subKey = key.OpenSubKey(System.IO.Path.Combine(OneClient.Resolvers.RootRegistry, "OneClient")))
                    {
                        // A missing key or a non-DWORD value yields null; a missing subkey throws
                        // and is caught below.
                        var productId = subKey.GetValue("ProductId") as int?;
                        // The int is reinterpreted as uint, e.g. -1 becomes 4294967295.
                        var value = productId.HasValue ? (uint?)productId.GetValueOrDefault() : null;
                        _logger.Debug($"ProductId: {value}");
                        return value;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Debug(ex, "Failed to read product id from registry. Use empty product id.");
            }
            return null;
        }
    }
}
