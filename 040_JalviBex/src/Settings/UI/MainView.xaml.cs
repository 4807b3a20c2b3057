/*
 * Shows the settings plugins as tabs. The constructor loads plugins from a folder next to the
 * executable using both settings objects, exposes them through Plugins, binds the view to itself
 * and selects the first plugin. Selecting a plugin, by tab click or by SelectTab, updates
 * SelectedPlugin, whose change handler rewrites CommandLineArguments to the matching /SelectedTab
 * option. Help opens at the selected plugin's topic. Two static functions feed keyboard telemetry:
 * one filters navigation keys, the other describes the key pressed.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using JalviBex.Api;
using JalviBex.Gui.Settings;
using JalviBex.Latebound;
using JalviBex.Tools;
using JalviBex.UI.Settings;
using JalviBex.Wpf.Behaviors;
using Input = System.Windows.Input;
using Window = System.Windows.Window;

namespace JalviBex.Settings.UI
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public sealed partial class MainView : IDisposable, System.Windows.Markup.IComponentConnector
    {
        public MainView(ISettings systemSettings, ISettings userSettings)
        {
            var pluginPath = new Uri(Assembly.GetEntryAssembly().CodeBase).LocalPath;
            // For C:\App\Settings.exe the folder is C:\App\Settings\Plugins: the executable's
            // directory, then its name without extension, then "Plugins".
            pluginPath = Path.Combine(
                Path.GetDirectoryName(pluginPath),
                Path.GetFileNameWithoutExtension(pluginPath),
                "Plugins");

            _pluginManager = new SettingsPluginManager(pluginPath);

            // Loading happens before the XAML is built, so the collection is complete when it is
            // bound.
            _pluginManager.LoadPlugins(systemSettings, userSettings);
            
            InitializeComponent();
            
            // Plugins must be assigned before SelectTab below, because SelectTab iterates this
            // collection, and before DataContext, because it raises no change for the bindings.
            Plugins = _pluginManager.Plugins;

            DataContext = this;

            // With no plugins nothing is selected and SelectedPlugin stays null.
            if (_pluginManager.Plugins.Count > 0)
                SelectTab(_pluginManager.Plugins[0].Identifier, string.Empty);
        }

        public void Dispose()
        {
            // The flag makes repeated calls dispose the plugin manager only once.
            if (_isDisposed)
                return;

            _isDisposed = true;
            _pluginManager.Dispose();
        }
        
        #region Public Dependency Properties

        /// <summary>
        /// Its change handler keeps CommandLineArguments in step with the selection.
        /// </summary>
        public static readonly DependencyProperty SelectedPluginProperty =
            DependencyProperty.Register(
                nameof(SelectedPlugin),
                typeof (ISettingsPlugin),
                typeof (MainView),
                new PropertyMetadata(null, SelectedPluginChangedHandler));

        /// <summary>
        /// Holds the option string that would reopen the current tab, e.g. "/SelectedTab=Net", or
        /// null when no plugin with an identifier is selected.
        /// </summary>
        public static readonly DependencyProperty CommandLineArgumentsProperty =
            DependencyProperty.Register(
                nameof(CommandLineArguments), 
                typeof (string),
                typeof (MainView));

        #endregion Public Dependency Properties

        #region Public Instance Properties and Indexers

        /// <summary>
        /// Asks GroupMembership on every read rather than caching the result.
        /// </summary>
        public bool IsAdministrator => GroupMembership.IsAdministrator();

        public string CommandLineArguments
        {
            get => (string)GetValue(CommandLineArgumentsProperty);
            set => SetValue(CommandLineArgumentsProperty, value);
        }

        public ISettingsPlugin SelectedPlugin
        {
            get => GetValue(SelectedPluginProperty) as ISettingsPlugin;
            set => SetValue(SelectedPluginProperty, value);
        }

        public ObservableCollection<ISettingsPlugin> Plugins { get; private set; }

        #endregion Public Instance Properties and Indexers

        #region Public Instance Methods

        public void SelectTab(string tabName, string parameters)
        {
            if (string.IsNullOrEmpty(tabName))
                return;

            // Identifiers are compared exactly, and only the first matching plugin is used; an
            // unknown name changes nothing.
            foreach (var plugin in Plugins)
            {
                if (plugin.Identifier != tabName)
                    continue;

                // Empty parameters keep whatever parameters the view already had.
                if (!string.IsNullOrEmpty(parameters))
                    ((plugin.View as ISettingsView)!).Parameters = parameters;

                SelectedPlugin = plugin;
                // DoAction runs after SelectedPlugin is set, so the selection and
                // CommandLineArguments are already updated when the plugin acts.
                plugin.DoAction();
                break;
            }
        }

        public void ShowHelp()
        {
            foreach (var resourceDictionary in System.Windows.Application.Current.Resources.MergedDictionaries)
            {
                // The exact type is compared, so a dictionary of a type derived from Resources is
                // skipped; if none matches, no help is shown.
                if (resourceDictionary.GetType() != typeof(Resources))
                    continue;

                var resources = resourceDictionary as Resources;
                var command = new ShowHelpCommand(resources.Manager);
                command.Execute(SelectedPlugin.HelpTopic);
                break;
            }
        }
        #endregion Public Instance Methods

        #region Private Instance Methods

        private System.Windows.IInputElement FindFocusable(
            DependencyObject obj)
        {
            System.Windows.IInputElement focusable = null;
            
            var childCount = VisualTreeHelper.GetChildrenCount(obj); 
            
            for (var i = 0; i < childCount; i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);

                if (child is System.Windows.IInputElement child1 && child1.Focusable)
                {
                    focusable = child1;
                }
                else
                {
                    focusable = FindFocusable(child);
                }
            }
            
            return focusable;
        }

        private static bool IsNavigationKey(object sender, EventArgs args)
        {
            if (args is not Input.KeyEventArgs eventArgs)
            {
                return false;
            }

            // Only Up, Down and Tab pass the telemetry filter; any other key or any non-key event
            // is rejected.
            return eventArgs.Key == Input.Key.Up || eventArgs.Key == Input.Key.Down || eventArgs.Key == Input.Key.Tab;
        }
        
        private static object GetKeyboardEventContext(object sender, EventArgs args, object defautContext)
        {
            if (args is not Input.KeyEventArgs eventArgs)
            {
                return defautContext;
            }
            
            // For the Tab key the context is {"device": "keyboard", "key": "Tab"}; non-key events
            // keep the default context passed in.
            var context = new Dictionary<string, string>();
            context.Add("device", "keyboard");
            context.Add("key", eventArgs.Key.ToString());

            return context;
        }
        #endregion Private Instance Methods

        #region Event Handlers

        private void TabControlSelectionChangedHandler(object sender, SelectionChangedEventArgs e)
        {
            var control = sender as TabControl;
            if (control == null)
                return;
            
            // SelectionChanged bubbles, so changes from lists inside a tab's content are ignored
            // here.
            if(!(e.OriginalSource is TabControl))
                return;

            if (control.ItemContainerGenerator.ContainerFromItem(control.SelectedItem) is TabItem tabItem)
            {
                // Focus is deferred through the dispatcher so it runs after the tab control
                // finishes the selection; marking the event handled stops it bubbling further.
                Dispatcher.BeginInvoke((Action) (() => tabItem.Focus()));
                e.Handled = true;
            }
        }

        #endregion Event Handlers

        #region Private static Methods

        private static void SelectedPluginChangedHandler(
            DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // A plugin with no identifier clears CommandLineArguments, the same as no plugin at
            // all.
            if (args.NewValue is ISettingsPlugin plugin && !string.IsNullOrEmpty(plugin.Identifier))
                obj.SetValue(
                    CommandLineArgumentsProperty, 
                    new ProgramOptions
                    {
                        SelectedTab = plugin.Identifier
                    }.ToString());
            else
                obj.SetValue(CommandLineArgumentsProperty, null);
        }

        #endregion Private static Methods

        #region Private Instance Fields

        // List the globally used objects here.
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Used for keyboard telemetry, built from IsNavigationKey and GetKeyboardEventContext
        /// respectively.
        /// </summary>
        public ITelemetryEventFilter KeyboardEventFiler { get; } = Telemetry.EventFilterFromFunction(IsNavigationKey);
        public ITelemetryContextFactory KeyboardContextFactory { get; } = Telemetry.ContextFactoryFromFunction(GetKeyboardEventContext);

        private volatile bool _isDisposed;
        private readonly SettingsPluginManager _pluginManager;

        #endregion Private Instance Fields
    }
}
