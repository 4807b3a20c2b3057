/*
 * Loads localization and customization resources for one application from JSON configs in a
 * latebound directory and its immediate subfolders, and merges them into a ResourceDictionary the
 * caller supplies. Load reads every config and builds a dictionary through type-specific loaders,
 * or takes it from a static per-app cache. It resolves {key} placeholders in string values, swaps
 * the result into the destination's merged dictionaries and collects the help base and topics that
 * ShowHelp uses. When watching is enabled, file-system events restart a one-shot timer. When the
 * timer fires, the reload is marshalled to the constructing thread's dispatcher and
 * OnLateboudChanged is raised. The latebound path comes from an environment variable or the 32-bit
 * HKLM registry view, and resource or help files that resolve outside it are skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using JalviBex.OneClient;
using JalviBex.Tools;
using Microsoft.Win32;
using Newtonsoft.Json;
using NLog;

namespace JalviBex.Latebound
{
    public class LateboundManager : IDisposable
    {
        /// <summary>
        /// Dispatcher of the thread that constructed the manager; timer-driven reloads are invoked
        /// on it rather than on a thread-pool thread.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        private readonly ResourceDictionary _destinationResources;
        private readonly bool _updateOnChanges;
        private readonly string _appName;
        /// <summary>
        /// When set, each resource list is loaded a second time from a subfolder named after this
        /// number, so product-specific files can override shared keys.
        /// </summary>
        private readonly uint? _productId;
        /// <summary>
        /// 0 while live, 1 once Dispose has run; swapped atomically so disposal work happens once.
        /// </summary>
        private volatile int _disposed;
        /// <summary>
        /// The dictionary this instance last merged into the destination, kept so the next Load can
        /// remove it.
        /// </summary>
        private ResourceDictionary _lateboundResources;
        private FileSystemWatcher _fileWatcher;
        /// <summary>
        /// One-shot timer, recreated on every file-system event and cleared when it fires or on
        /// disposal.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Help file location from the last config whose help base resolved; null means CanShowHelp
        /// is false.
        /// </summary>
        private Uri _helpBase;

        /// <summary>
        /// Static, so every instance in the process shares it, keyed by application name: a second
        /// manager for the same app reuses the built dictionary, and a non-cached reload replaces
        /// it.
        /// </summary>
        private static readonly Dictionary<string, ResourceDictionary> _cache = new Dictionary<string, ResourceDictionary>();
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Loaders keyed by the config item's type string; the default comparer is case-sensitive,
        /// so only exactly "xaml" or "xml" match.
        /// </summary>
        private static readonly Dictionary<string, IResourceLoader> _loaders = new Dictionary<string, IResourceLoader>
        {
            { "xaml", new XamlLoader() },
            { "xml", new XmlLoader() },
        };
        /// <summary>
        /// Static, so changing it affects every instance; the value is read each time a timer is
        /// started.
        /// </summary>
        private static TimeSpan _notificationDelay = TimeSpan.FromSeconds(3);

        private static bool IsAvailableInCache(string appName)
        {
            return _cache.ContainsKey(appName);
        }

        private static ResourceDictionary GetFromCache(string appName)
        {
            return _cache.ContainsKey(appName) ? _cache[appName] : null;
        }

        private static void UpdateCache(string appName, ResourceDictionary rd)
        {
            _cache[appName] = rd;
        }

        /// <summary>
        /// Guards the watcher and timer fields, which are replaced from watcher event threads,
        /// timer callbacks, Load and Dispose.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Topic name to query string, rebuilt on every Load; later configs overwrite earlier
        /// entries with the same name.
        /// </summary>
        private readonly Dictionary<string, string> _helpTopics = new Dictionary<string, string>();
        /// <summary>
        /// Matches a brace-delimited token with no closing brace inside; group 2 is the key, e.g.
        /// "{AppName}" yields "AppName".
        /// </summary>
        private static readonly Regex _regMatcher = new Regex("({)([^}]+)(})",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public static TimeSpan NotificationDelay
        {
            get { return _notificationDelay; }
            set { _notificationDelay = value; }
        }

        /// <summary>
        /// Shape of one JSON config file; a file may carry any of the three sections, and absent
        /// list sections stay null.
        /// </summary>
        private struct Config
        {
            /// <summary>
            /// Not read from JSON; set after deserialization so relative resource and help paths
            /// can be resolved against the config's own folder.
            /// </summary>
            [JsonIgnore]
            public string FileName { get; set; }

            [JsonProperty("localization")]
            public IReadOnlyList<LateboundItem> Localization { get; set; }

            [JsonProperty("customization")]
            public IReadOnlyList<LateboundItem> Customization { get; set; }

            [JsonProperty("help")]
            public HelpConfig Help { get; set; }
        };

        /// <summary>
        /// Nothing is read from disk and no watcher is created until Load is called.
        /// </summary>
        public LateboundManager(ResourceDictionary resources, string appName, bool updateOnChanges = false, uint? productId = null)
        {
            // The application name is required because it names the config file and is the cache
            // key.
            if (string.IsNullOrEmpty(appName))
                throw new ArgumentOutOfRangeException("appName", "Application name cannot be null or empty.");

            _destinationResources = resources 
                ?? throw new ArgumentNullException("resources", "Destination resource dictionary cannot be null.");
            // CurrentDispatcher returns the calling thread's dispatcher, creating it if needed, so
            // reloads are marshalled to the thread that constructs the manager.
            _dispatcher = Dispatcher.CurrentDispatcher;
            _appName = appName;
            _updateOnChanges = updateOnChanges;
            _productId = productId;
            _lateboundResources = null;
            _fileWatcher = null;
            _timer = null;
            _disposed = 0;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Exchange returns the previous flag, so only the first call, from whichever thread,
            // gets past here.
            if (Interlocked.Exchange(ref _disposed, 1) != 0)
                return; //already disposed

            if (!disposing)
                return; //called from finalizer, nothing to do - all disposable members should have finalizers

            // Taken so disposal does not interleave with a handler that is swapping the timer or
            // watcher.
            lock (_lock)
            {
                if (_fileWatcher != null)
                {
                    _fileWatcher.Dispose();
                    _fileWatcher = null;
                }

                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        public void Load(bool useCache = true)
        {
            CheckDisposed();

            // With useCache false the cached entry is ignored, and the freshly built dictionary
            // replaces it below.
            var rd = useCache ? GetFromCache(_appName) : null;
            var configs = new List<Config>();

            //always load latebound
            foreach (var configFile in GetConfigFileNames())
            {
                // Configs are read even on a cache hit because help base and topics come from
                // them, not from the cache; a missing or unreadable file still yields a config
                // with empty sections.
                configs.Add(ReadConfig(configFile));
            }

            if (rd == null)
            {
                rd = new ResourceDictionary();

                // Localizations are loaded before customizations, so a customization entry with
                // the same key overwrites the localized one.
                LoadLocalizations(configs, rd);
                LoadCustomizations(configs, rd);
                // Placeholders are resolved once, after every file has been merged, so a {key} may
                // refer to a value from any config.
                ResolveVariables(rd);
                UpdateCache(_appName, rd);
            }

            _helpTopics.Clear();
            LoadHelps(configs, _helpTopics);

            // Clear pervious theme
            if (_lateboundResources != null && _destinationResources.MergedDictionaries.Contains(_lateboundResources))
            {
                _destinationResources.MergedDictionaries.Remove(_lateboundResources);
                _lateboundResources = null;
            }

            // Apply new theme
            if (rd.Count != 0 || rd.MergedDictionaries.Count !=0 )
            {
                // An empty result is not merged, which leaves _lateboundResources null so the next
                // Load has nothing to remove.
                _destinationResources.MergedDictionaries.Add(rd);
                _lateboundResources = rd;
            }
            // Runs on every Load, including reloads triggered by the watcher itself, so the
            // watcher is replaced each time.
            ConfigureChangesWatcher();
        }

        private void CheckDisposed()
        {
            var val = Interlocked.Exchange(ref _disposed, _disposed);
            if (val != 0)
                throw new ObjectDisposedException("LateboundManager : " + _appName);
        }

        private Config ReadConfig(string fileName)
        {
            // Returned as is when the file is missing or reading fails: null lists and a help
            // section with a null Base, so that config adds no resources and no help.
            var config = new Config { FileName = fileName, Localization = null, Customization = null, Help = new HelpConfig { Base = null, Topics = null } };

            if (!File.Exists(fileName))
            {
                _logger.Warn("There's no configuration for " + _appName + ". File '" + fileName + "' is missing.");
                return config;
            }

            try
            {
                using (StreamReader sr = File.OpenText(fileName))
                using (JsonTextReader jsonReader = new JsonTextReader(sr))
                {
                    JsonSerializer ser = new JsonSerializer();
                    // Deserialization creates a new struct whose FileName is null because of
                    // JsonIgnore, which is why it is set again afterwards.
                    config = ser.Deserialize<Config>(jsonReader);
                    config.FileName = fileName; //remember this for later in the case if resources were loaded using relative paths
                }                           
            }
            catch (JsonSerializationException ex)
            {
                _logger.Warn($"Failed to deserialize config {fileName}- {ex}");
            }
            catch (Exception ex)
            {
                // Other failures, such as I/O errors, are logged and the default config is
                // returned, so one bad file does not stop the others.
                _logger.Warn($"Something went wrong: {ex}");
            }

            return config;
        }

        private void ConfigureChangesWatcher()
        {
            lock (_lock)
            {
                // The previous watcher is disposed first, so each instance holds at most one
                // watcher.
                if (_fileWatcher != null)
                {
                    _fileWatcher.Dispose();
                    _fileWatcher = null;
                }

                if (_updateOnChanges)
                {
                    // Watches the whole latebound tree, not only config files, because referenced
                    // resource and help files may sit in subfolders; any change restarts the
                    // timer.
                    _fileWatcher = new FileSystemWatcher(GetLateboundPath())
                    {
                        IncludeSubdirectories = true,
                        EnableRaisingEvents = true,
                        NotifyFilter = NotifyFilters.DirectoryName
                                     | NotifyFilters.FileName
                                     | NotifyFilters.LastWrite
                                     | NotifyFilters.CreationTime
                                     | NotifyFilters.Size,
                    };
                    _fileWatcher.Changed += LateboundChangedEventHandler;
                    _fileWatcher.Created += LateboundChangedEventHandler;
                    _fileWatcher.Deleted += LateboundChangedEventHandler;
                    _fileWatcher.Renamed += LateboundChangedEventHandler;
                }
            }
        }

        private void LoadLocalizations(IEnumerable<Config> configs, ResourceDictionary rd)
        {
            foreach (var cfg in configs)
            {
                if (cfg.Localization != null)
                    LoadResourcesToDictionary(Path.GetDirectoryName(cfg.FileName), cfg.Localization, rd);
            }
        }

        private void LoadCustomizations(IEnumerable<Config> configs, ResourceDictionary rd)
        {
            foreach (var cfg in configs)
            {
                if (cfg.Customization != null)
                    LoadResourcesToDictionary(Path.GetDirectoryName(cfg.FileName), cfg.Customization, rd);
            }
        }

        private void LoadHelps(IEnumerable<Config> configs, Dictionary<string, string> topics)
        {
            foreach (var cfg in configs)
            {
                // Help base paths are relative to the folder that holds the config file.
                var path = Path.GetDirectoryName(cfg.FileName);
                if (cfg.Help.Base != null)
                {
                    // GetFullPath collapses ".." segments so the prefix check sees the real
                    // target, e.g. "..\other\help.html" from C:\lb\app becomes
                    // C:\lb\other\help.html.
                    var fileName = Path.GetFullPath(Path.Combine(path, cfg.Help.Base));

                    // Case-insensitive string prefix match against the latebound path.
                    if (!fileName.StartsWith(GetLateboundPath(), StringComparison.OrdinalIgnoreCase))
                    {
                        _logger.Warn("Loading help files from outside the latebound directory is not supported. "
                            + $"Skip help file '{fileName}', latebound directory: '{GetLateboundPath()}'.");
                        continue;
                    }

                    fileName = ResolveFileName(fileName);
                    if (string.IsNullOrEmpty(fileName))
                    {
                        _logger.Warn("Could not resolve '" + fileName + "'.");
                        continue;
                    }

                    // Each config with a valid base replaces the previous one, so the last such
                    // config in GetConfigFileNames order wins.
                    _helpBase = new Uri(fileName);

                    // Topics are merged only for configs whose base resolved; topics in a config
                    // without a usable base are ignored.
                    if (cfg.Help.Topics != null)
                    {
                        foreach (var kvp in cfg.Help.Topics)
                        {
                            topics[kvp.Key] = kvp.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when the event is triggered by changes in the config files. 
        /// Cannot be triggered more frequently than NotificationDelay allows if there are files changed.
        /// The field is necessary to control the postpone time in the case files are changed.
        /// </summary>
        private void LateboundChangedEventHandler(object sender, FileSystemEventArgs e)
        {
            // Runs on a watcher thread. With the default 3 s delay, events at 0 s, 1 s and 2 s
            // each restart the timer, so a single reload happens at 5 s.
            lock (_lock)
            {
                //Rest the timer. If reload happens, the process will be delayed anyways. If not, this is not a false alert.
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
                // A period of TimeSpan.Zero makes the timer fire once instead of repeatedly.
                _timer = new Timer(DelayElapsedHandler, null, _notificationDelay, TimeSpan.Zero);
            }
        }

        private void DelayElapsedHandler(object state)
        {
            // Runs on a thread-pool thread; the timer is cleared under the lock before the reload,
            // so an event arriving during the reload starts a fresh timer.
            lock (_lock)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
            RaiseOnChangedEvent(this);
        }
        private void RaiseOnChangedEvent(object state)
        {
            // On any other thread the method calls itself through the captured dispatcher; Invoke
            // blocks the timer thread until the reload and the event have finished.
            if (_dispatcher != null && _dispatcher != Dispatcher.CurrentDispatcher)
            {
                _dispatcher.Invoke(new TimerCallback(RaiseOnChangedEvent), state);
                return;
            }

            // false forces a rebuild from disk, which also refreshes the shared cache entry for
            // this app name and recreates the watcher.
            Load(false);

            //triggerring outside the lock because we don't know what other event handlers do
            OnLateboudChanged?.Invoke(state, EventArgs.Empty);
        }

        /// <summary>
        /// Check if the help info is avaibale to show
        /// </summary>
        public bool CanShowHelp()
        {
            return (_helpBase != null);
        }
        /// <summary>
        /// Show help for the application
        /// </summary>
        /// <param name="topic">Help topic to navigate to</param>
        public void ShowHelp(string topic = null)
        {
            if (_helpBase == null)
            {
                _logger.Error("Help not configured");
                return;
            }

            _logger.Info("Show help for '" + topic + "'");

            if (!string.IsNullOrEmpty(topic))
            {
                if (_helpTopics.ContainsKey(topic))
                {
                    var fullUri = new UriBuilder(_helpBase) { Query = _helpTopics[topic] };
                    ShowHelpUI(fullUri.Uri);
                    return;
                }
                else
                {
                    _logger.Warn("Help topic '" + topic + "' not found, using default help");
                }
            }

            ShowHelpUI(_helpBase);
        }       

        public event EventHandler OnLateboudChanged;

        /// <summary>
        /// Overridable; the default passes the absolute URI to OneclientUI.LaunchUnelevated.
        /// </summary>
        protected virtual void ShowHelpUI(Uri uri)
        {
            OneclientUI.LaunchUnelevated("Help", $"/Url={uri.AbsoluteUri}");
        }

        /// <summary>
        /// Returns an empty string instead of throwing when combining or normalizing fails, for
        /// example on illegal path characters, after logging the cause.
        /// </summary>
        private static string GetFullPath(string rootPath, string resPath)
        {
            try
            {
                var path = Path.Combine(rootPath, resPath);
                return Path.GetFullPath(path);
            }
            catch (ArgumentException)
            {
                _logger.Warn($"Invalid path: rootPath = '{rootPath}', resPath = '{resPath}'");
            }
            catch (Exception ex)
            {
                _logger.Warn($"Unexpected error in path : " + ex.Message);
            }
            return string.Empty;
        }

        /// <summary>
        /// With productId 7 and rootPath C:\lb\app, the same items load first from C:\lb\app and
        /// then from C:\lb\app\7 if that folder exists; the second pass overwrites keys set by the
        /// first.
        /// </summary>
        private void LoadResourcesToDictionary(string rootPath, IEnumerable<LateboundItem> resources, ResourceDictionary dic)
        {
            LoadResourcesToDictionaryHelper(rootPath, resources, dic);
            if (!_productId.HasValue)
            {
                return;
            }
            var productPathPostfix = Path.Combine(rootPath, $@"{_productId.Value}");
            if (!Directory.Exists(productPathPostfix))
            {
                return;
            }
            LoadResourcesToDictionaryHelper(productPathPostfix, resources, dic);
        }

        private void LoadResourcesToDictionaryHelper(string rootPath, IEnumerable<LateboundItem> resources, ResourceDictionary dic)
        {
            foreach (var item in resources)
            {
                // Unknown types are skipped item by item rather than failing the whole list.
                if (!_loaders.ContainsKey(item.Type))
                {
                    _logger.Warn("Unknown resource type'" + item.Type + "'. Skip loading '" + item.Path + "' resource.");
                    continue;
                }

                var fileName = GetFullPath(rootPath, item.Path);
                // Same rule as for help files: the normalized path must start with the latebound
                // path.
                if (!fileName.StartsWith(GetLateboundPath(), StringComparison.OrdinalIgnoreCase))
                {
                    _logger.Warn("Loading resources from outside the latebound directory is not supported. "
                        + $"Skip loading '{fileName}', latebound directory: '{GetLateboundPath()}'.");
                    continue;
                }

                fileName = ResolveFileName(fileName);
                if (string.IsNullOrEmpty(fileName))
                    continue;

                try
                {
                    // Loader failures are caught per file below, so a malformed file drops only
                    // its own resources.
                    var loaded = _loaders[item.Type].Load(fileName);
                    if (loaded != null)
                    {
                        foreach (var key in loaded.Keys)
                        {
                            // Indexer assignment, so later files and the product pass overwrite
                            // earlier values for the same key.
                            dic[key] = loaded[key];
                        }
                        foreach (ResourceDictionary rdict in loaded.MergedDictionaries)
                        {
                            // Nested merged dictionaries are appended whole rather than copied key
                            // by key; WPF searches dic's own keys before them.
                            dic.MergedDictionaries.Add(rdict);
                        }
                    }
                    _logger.Info("Loaded resources from '" + fileName + "' successfully.");
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, "Failed to load resources from '" + fileName + "' file.");
                }
            }
        }

        private string ResolveFileName(string fileName)
        {
            // %LANG% is replaced with the language tag, e.g. C:\lb\%LANG%\strings.xaml becomes
            // C:\lb\de-DE\strings.xaml for de-DE; existence is checked after substitution, and a
            // missing file yields null.
            if (fileName.Contains(@"%LANG%"))
                fileName = fileName.Replace(@"%LANG%", GetLanguage());

            if (File.Exists(fileName))
                return fileName;

            _logger.Warn("File '" + fileName + "' not found.");
            return null;
        }

        private string GetLanguage()
        {
            // Precedence: registry installation language, then the thread's UI culture name (empty
            // for the invariant culture), then "en".
            var language = GetInstallationLanguage();
            if (!string.IsNullOrEmpty(language))
                return language;

            language = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
            if (!string.IsNullOrEmpty(language))
                return language;

            return "en";
        }

        private IEnumerable<string> GetConfigFileNames()
        {
            var configFileNames = new List<string> { };

            try
            {
                var basePath = GetLateboundPath();

                // Only the base folder and its immediate subfolders are searched, base first, with
                // the app's config listed before help.json in each; this order decides which
                // values win in Load and LoadHelps.
                var directories = new List<string>() { basePath };
                directories.AddRange(Directory.GetDirectories(basePath));

                foreach (var dir in directories)
                {
                    var configFile = Path.Combine(dir, _appName + ".json");
                    if (File.Exists(configFile))
                        configFileNames.Add(configFile);

                    var helpConfigFile = Path.Combine(dir, "help.json");
                    if (File.Exists(helpConfigFile))
                        configFileNames.Add(helpConfigFile);
                }
            }
            catch (Exception e)
            {
                // Any failure, e.g. a missing latebound path, is logged, and the names gathered so
                // far are returned.
                _logger.Error(e, "Failed to get list of configuration files for " + _appName);
            }

            return configFileNames;
        }

        private void ResolveVariables(ResourceDictionary dict)
        {
            // Entries are copied first because values are written back to dict inside the loop,
            // which would otherwise modify it while it is being enumerated.
            var entries = new List<DictionaryEntry>();
            foreach (DictionaryEntry entry in dict)
                entries.Add(entry);
            foreach (DictionaryEntry d in entries)
            {
                // Only string values are processed; other resources are left untouched.
                if (d.Value == null || typeof(string) != d.Value.GetType())
                    continue;
                string value = d.Value as string;
                MatchCollection matches = _regMatcher.Matches(d.Value as string);

                // e.g. "Welcome to {AppName}" with AppName = "Tool" becomes "Welcome to Tool".
                foreach (Match match in matches)
                {
                    string word = match.ToString();
                    Group removedBraces = match.Groups[2];

                    string key = removedBraces.Value;
                    string valueNew = string.Empty;

                    // Unknown keys leave the token in place. The replacement is the value
                    // currently stored for the key, so whether it is already resolved depends on
                    // enumeration order; a non-string value gives null, and Replace then removes
                    // the token.
                    if (dict.Contains(key))
                    {
                        valueNew = dict[key] as string;
                        value = value.Replace(word, valueNew);
                    }
                }
                // Written back even when nothing matched.
                dict[d.Key]=value;
            }
        }

        #region Environment variables reading helpers

        protected virtual string GetInstallationLanguage()
        {
            // A non-empty namespace uses the namespaced key and returns its value as is, possibly
            // null, unless the namespace is "default" and the value is empty; that case and an
            // empty namespace fall back to the fixed key.
            var name = Resolvers.CurrentNamespace;
            if (!string.IsNullOrEmpty(name))
            {
                var language = ReadStringFromRegistry($@"{Resolvers.RootRegistry}\OneClient", "Language");
                if (name != "default" || !string.IsNullOrEmpty(language))
                    return language;
            }

            return ReadStringFromRegistry(@"Software\JalviBex\OneClient", "Language");
        }

        protected virtual string GetLateboundPath()
        {
            // The environment variable overrides the registry whenever it is defined, even if
            // empty, since only null is checked; each call re-reads it and the registry.
            var path = Environment.GetEnvironmentVariable("FSDEV_LATEBOUND_DIR");
            if (path != null)
                return path;

            var name = Resolvers.CurrentNamespace;
            if (!string.IsNullOrEmpty(name))
            {
                path = ReadStringFromRegistry($@"{Resolvers.RootRegistry}\Latebound", "LateboundPath");
                // Same namespace fallback rule as GetInstallationLanguage: for "beta" a missing
                // value returns null, for "default" it falls through.
                if (name != "default" || !string.IsNullOrEmpty(path))
                    return path;
            }

            return ReadStringFromRegistry(@"Software\JalviBex\OneClient\Latebound", "LateboundPath");
        }

        protected virtual string ReadStringFromRegistry(string keyPath, string valueName)
        {
            // Always the 32-bit view of HKEY_LOCAL_MACHINE; a missing key or a non-string value
            // gives null.
            using (var hkey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var subkey = hkey?.OpenSubKey(keyPath))
            {
                return subkey?.GetValue(valueName) as string;
            }
        }

        #endregion Environment/registry helpers
    }
}
