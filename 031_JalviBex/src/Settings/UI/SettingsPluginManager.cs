using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Collections.Concurrent;
using NLog;
namespace JalviBex.Settings.UI
{
    /// <summary>
    /// Manages settings plugins. Will try to load plugins from plugin dll files 
    /// in pre-defined plugin folder
    /// </summary>
    public class SettingsPluginManager:IDisposable
    {
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        private volatile bool _isDisposed = false;
        private string _pluginFolder;
        private readonly ObservableCollection<ISettingsPlugin> _plugins = new ObservableCollection<ISettingsPlugin>();
        
        /// <summary>
        /// Plugin manager constructor.
        /// </summary>
        /// <param name="pluginFolder">Path to directory where plugin files are located.</param>
        public SettingsPluginManager( string pluginFolder)
        {
            this._pluginFolder = pluginFolder;
        }  
        
        /// <summary>
        /// Dispose Plugin Manager. 
        /// This also disposes all the instances of plugins (implementing IDisposable).
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);

            GC.SuppressFinalize( this );
        }
        
        /// <summary>
        /// Load plugins.
        /// </summary>        
        public void LoadPlugins( JalviBex.Api.ISettings systemSettings, JalviBex.Api.ISettings userSettings)
        {  
            this.CheckDisposed();
            _logger.Debug("Loading plugins...");
            if (!Directory.Exists( this._pluginFolder ) )
            {
                _logger.Info("Plugin directory $" + this._pluginFolder + " does not exist.");
                // Plugins from an earlier load stay in place when the folder is missing.
                return;
            }

            List<ISettingsPlugin> plugins = new List<ISettingsPlugin>();

            // CreatePlugins is an iterator, so errors from LoadAssembly and GetExportedTypes
            // surface only when AddRange enumerates it, inside this try. A file that is not a
            // loadable assembly is therefore logged and skipped, and the other files still load.
            foreach( string pluginFile in Directory.GetFiles( this._pluginFolder, "*.dll" ) )
            {
                _logger.Debug( "Try loading plugin from assembly " + pluginFile);
                try
                {
                    //Try to load plugins from pluginFile and add to internal list
                    plugins.AddRange( this.CreatePlugins( pluginFile, systemSettings, userSettings ) );
                }
                catch( Exception ex )
                {
                    _logger.Warn( ex, "Failed to load plugins from '" + pluginFile + "'" );
                }
            }

            // sort ascending by sorting order
            plugins.Sort( (val1, val2)   => val1.SortingOrder - val2.SortingOrder );

            // The new set is fully built before the old plugins are disposed, so the collection is
            // emptied only once and then refilled in sorted order.
            this.RemoveAllPlugins();

            foreach ( ISettingsPlugin plugin in plugins )
            {
                this._plugins.Add( plugin );
            }
        }

        /// <summary>
        /// Ready loaded plugins.
        /// </summary>
        public ObservableCollection<ISettingsPlugin> Plugins
        {
            get
            {
                this.CheckDisposed();
                return this._plugins;
            }
        }
        

        /// <summary>
        /// Dispose Plugin Manager. This also disposes all the instances of plugins (if they can be disposed)
        /// </summary>
        private void Dispose( bool disposing )
        {
            if (this._isDisposed || !disposing)
            {
                return;
            }
            // This is set before removal, so Plugins and LoadPlugins throw from now on, and a
            // second Dispose call does nothing.
            this._isDisposed = true;
            RemoveAllPlugins();
        }

        private void CheckDisposed()
        {
            if (this._isDisposed)
            {
                throw new ObjectDisposedException(null, "Settings plugin manager is already disposed.");
            }
        }


        private void RemoveAllPlugins()
        {
            foreach (ISettingsPlugin plugin in this._plugins)
            {
                // Each dispose is guarded on its own so a failing plugin does not stop the rest
                // from being disposed or the list from being cleared.
                try
                {
                    if (plugin is IDisposable)
                    {
                        ((IDisposable)plugin).Dispose();
                    }
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, "Failed to dispose plugin.");
                }
            }
            this._plugins.Clear();
        }
        

        /// <summary>
        /// Create plugin instances
        /// </summary>
        /// <param name="pluginFile">Path to file containing the plugins</param>
        /// <returns>Collection of created plugin instances</returns>
        private IEnumerable<ISettingsPlugin> CreatePlugins( string pluginFile, JalviBex.Api.ISettings systemSettings, JalviBex.Api.ISettings userSettings )
        {
            Assembly assembly = this.LoadAssembly( pluginFile );

            ISettingsPlugin plugin = null;
            foreach ( Type type in assembly.GetExportedTypes() )
            {                
                plugin = null;
                try
                {
                    SettingsPluginAttribute attr = type.GetCustomAttribute<SettingsPluginAttribute>();

                    if (attr == null)
                        continue;

                    // Each plugin gets its own context over the shared system and user settings.
                    plugin =new PluginInstance( type, attr.Identity, attr.OrderId, attr.HelpTopic, new SettingsContext(systemSettings, userSettings) );
                    
                    // Hidden instances are disposed here and never yielded, so they never reach
                    // the plugin list.
                    if (!plugin.IsVisible) //dispose if not visible
                    {
                        _logger.Debug("Created instance of " + type.FullName + " but it is not visible: destroy it");
                        if (plugin is IDisposable)
                        {
                            ((IDisposable)plugin).Dispose();
                        }
                        continue;
                    }

                    _logger.Debug("Created instance of " + type.FullName );
                }
                catch ( Exception ex )
                {
                    // One failing type is skipped while the other types in the same assembly still
                    // load.
                    _logger.Warn( ex, "Failed to create instance  of '"  + type.FullName + "'. Skip this plugin." );

                    continue;
                }

                //return plugin instance
                yield return plugin;
            }
            
        }

        /// <summary>
        /// Load assembly for creating plugin instances
        /// </summary>
        /// <param name="fileName">Path to assembly file</param>
        /// <returns>Assembly containing settings plugin instances</returns>
        private Assembly LoadAssembly( string fileName )
        {
            if ( !File.Exists( fileName ) )
            {
                throw new FileNotFoundException( "Assembly file not found", fileName );
            }

            // This reads the assembly identity without loading it, and throws for files that are
            // not .NET assemblies.
            AssemblyName assemblyName = AssemblyName.GetAssemblyName( fileName );

            // check if given assembly is already loaded 
            foreach ( Assembly loadedAssembly in AppDomain.CurrentDomain.GetAssemblies() )
            {
                // Display names include version, culture and public key token. An already loaded
                // assembly with the same identity is reused instead of loading a second copy,
                // while a different version is loaded separately.
                if ( loadedAssembly.FullName.ToString() == assemblyName.ToString() )
                {
                    return loadedAssembly;
                }
            }

            return Assembly.LoadFrom( fileName );
        }

    }
}
