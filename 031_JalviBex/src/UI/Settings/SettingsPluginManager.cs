/*
 * Finds settings plugins in a folder of DLLs and keeps them, sorted by order, in an observable
 * collection. LoadPlugins scans each assembly, wraps every exported type that carries
 * SettingsPluginAttribute in a PluginInstance, drops the ones reporting invisible, and replaces
 * the previous set. Old plugins are disposed on reload and on Dispose; after Dispose, both
 * LoadPlugins and Plugins throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using JalviBex.Api;
using NLog;

namespace JalviBex.UI.Settings
{
	public sealed class SettingsPluginManager : IDisposable
	{
		public SettingsPluginManager(string pluginFolder)
		{
			_pluginFolder = pluginFolder;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public void LoadPlugins(ISettings systemSettings, ISettings userSettings)
		{
			CheckDisposed();

			_logger.Debug("Loading plugins...");

			if (Directory.Exists(_pluginFolder) == false)
			{
				_logger.Info("Plugin directory $" + _pluginFolder + " does not exist.");
				return;
			}

			var newplugins = new List<ISettingsPlugin>();
			// CreatePlugins is a lazy iterator, so errors from loading the assembly or listing its
			// types surface inside AddRange and are caught here, which skips only that file.
			foreach (var fileName in Directory.GetFiles(_pluginFolder, "*.dll"))
			{
				_logger.Debug("Try loading plugin from assembly " + fileName);
				try
				{
					newplugins.AddRange(CreatePlugins(fileName, systemSettings, userSettings));
				}
				catch (Exception exception)
				{
					_logger.Warn(exception, "Failed to load plugins from '" + fileName + "'");
				}
			}

			// Lower SortingOrder comes first; List.Sort is not stable, so plugins with equal
			// orders have no fixed relative order.
			newplugins.Sort((val1, val2) => (val1.SortingOrder - val2.SortingOrder));

			// Old plugins are disposed only after the new set is built; when the folder is
			// missing, the method has already returned and the current plugins stay.
			RemoveAllPlugins();

			foreach (var plugin in newplugins)
			{
				_plugins.Add(plugin);
			}
		}

		public ObservableCollection<ISettingsPlugin> Plugins
		{
			get
			{
				CheckDisposed();
				return _plugins;
			}
		}

		private void Dispose(bool disposing)
		{
			// A call with disposing false does nothing, and calls after the first return here.
			if (_isDisposed || !disposing)
			{
				return;
			}

			_isDisposed = true;
			RemoveAllPlugins();
		}

		private void CheckDisposed()
		{
			if (_isDisposed)
			{
				throw new ObjectDisposedException(null, "Settings plugin manager is already disposed.");
			}
		}

		private void RemoveAllPlugins()
		{
			// A plugin whose Dispose throws is logged and skipped, so the rest are still disposed
			// and the collection is still cleared.
			foreach (var plugin in _plugins)
			{
				try
				{
					(plugin as IDisposable)?.Dispose();
				}
				catch (Exception ex)
				{
					_logger.Warn(ex, "Failed to dispose plugin.");
				}
			}

			_plugins.Clear();
		}

		private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

		private volatile bool _isDisposed;
		private readonly ObservableCollection<ISettingsPlugin> _plugins = new ObservableCollection<ISettingsPlugin>();
		private readonly string _pluginFolder;

		static IEnumerable<ISettingsPlugin> CreatePlugins(string pluginFile, ISettings systemSettings, ISettings userSettings)
		{
			var assembly = LoadAssembly(pluginFile);
			foreach (var type in assembly.GetExportedTypes())
			{
				ISettingsPlugin plugin;
				try
				{
					var attribute = type.GetCustomAttribute<SettingsPluginAttribute>();
					if (attribute == null)
					{
						continue;
					}

					plugin = new PluginInstance(type, attribute.Identity, attribute.OrderId, attribute.HelpTopic, new SettingsContext(systemSettings, userSettings));
					// Plugins reporting IsVisible false are disposed right away and never yielded.
					if (plugin.IsVisible == false)
					{
						_logger.Debug("Created instance of " + type.FullName + " but it is not visible: destroy it");
					    ((IDisposable)plugin).Dispose();
						continue;
					}

					_logger.Debug("Created instance of " + type.FullName);
				}
				catch (Exception exception)
				{
					_logger.Warn(exception, "Failed to create instance  of '" + type.FullName + "'. Skip this plugin.");
					continue;
				}

				yield return plugin;
			}
		}

		static Assembly LoadAssembly(string fileName)
		{
			if (File.Exists(fileName) == false)
			{
				throw new FileNotFoundException("Assembly file not found", fileName);
			}

			// An assembly whose full name matches one already in the current AppDomain is reused
			// rather than loaded again from this path.
			var name = AssemblyName.GetAssemblyName(fileName);
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (assembly.FullName.ToString() == name.ToString())
				{
					return assembly; // Assembly is already loaded, don't load twice
				}
			}

			return Assembly.LoadFrom(fileName);
		}
	}
}
