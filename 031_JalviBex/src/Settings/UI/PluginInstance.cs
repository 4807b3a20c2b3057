namespace JalviBex.Settings.UI
{
    using System;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Generic plugin instance, which stores together provided metadata and instance of provided view
    /// </summary>
    internal class PluginInstance : ISettingsPlugin, ISettingsView, IDisposable
    {
        /// <summary>
        /// Volatile so a second thread calling Dispose sees the flag set by the first, though check
        /// and set are not atomic, so two concurrent calls could both pass the check.
        /// </summary>
        private volatile bool _isDisposed;
        private readonly ISettingsView _view;

        /// <summary>
        /// Creates new instance
        /// </summary>
        /// <param name="type">Type of instance, which should implement <see cref="ISettingsView"/> and have a default constructor or a constructor accepting <see cref="SettingsContext"/></param>
        /// <param name="id">Identificator</param>
        /// <param name="order">Sorting order</param>
        /// <param name="helpTopic">Help topic</param>
        /// <param name="context">Context with system and user settings interfaces</param>
        /// <exception cref="ArgumentNullException"><paramref name="type"/> is null</exception>
        /// <exception cref="ArgumentException">Provided <paramref name="type"/> is not derived from <see cref="ISettingsView"/> interface</exception>
        public PluginInstance(Type type, string id, int order, string helpTopic, SettingsContext context)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type), "Plugin type cannot be null");
            }

            // Checked before any metadata is stored or reflection runs, so a wrong type fails with
            // a clear message instead of a null view later.
            if (typeof (ISettingsView).IsAssignableFrom(type) == false)
            {
                throw new ArgumentException("Provided type '" + type.FullName + "' does not implement ISettingsView interface", nameof(type));
            }

            Identifier = id;
            SortingOrder = order;
            HelpTopic = helpTopic;

            // The view is built eagerly in the constructor; any exception thrown by the plugin's
            // own constructor surfaces here, wrapped by reflection.
            _view = CreateInstance(type, context);
        }


        /// <summary>
        /// Identificator
        /// </summary>
        public string Identifier { get; private set; }

        /// <summary>
        /// Sorting order among all plugins
        /// </summary>
        public int SortingOrder { get; private set; }

        /// <summary>
        /// Help topic for Help file
        /// </summary>
        public string HelpTopic { get; private set; }


        #region ISettingsView properties

        /// <summary>
        /// Is visible or not
        /// </summary>
        public bool IsVisible => _view.IsVisible;

        /// <summary>
        /// Icon image, which will be visible in Title list
        /// </summary>
        public FrameworkElement Icon => _view.Icon;

        /// <summary>
        /// Actual view
        /// </summary>
        public UserControl View => _view.View;

        /// <summary>
        /// Title, which will be visible in Title list
        /// </summary>
        public string Title => _view.Title;

        /// <summary>
        /// It is not actually required for plugin instance, but it has to conform to complete interface
        /// </summary>
        public object Parameters { get; set;}

        #endregion 
        

        private static ISettingsView CreateInstance(Type type, SettingsContext context)
        {
            // The context constructor is preferred: a type with both constructors always receives
            // the context, and the parameterless one is only a fallback.
            var constructorWithContext = type.GetConstructor(new[] { typeof(SettingsContext) });
            if (constructorWithContext != null)
            {
                // Context is passed as given, so the plugin may receive null if the caller
                // supplied none.
                return constructorWithContext.Invoke(new object[] { context }) as ISettingsView;
            }

            // Only public instance constructors are found by this lookup, so a type with only
            // private or internal constructors falls through to the exception.
            var defaultConstructor = type.GetConstructor(new Type[0]);
            if (defaultConstructor != null)
            {
                return defaultConstructor.Invoke(new object[0]) as ISettingsView;
            }

            throw new ArgumentException("Failed to find proper constructor to create instance of '" + type.FullName + "' type");
        }

        /// <summary>
        /// Cleans any extra work areas for this instance
        /// </summary>
        public void Dispose()
        {
            // Makes Dispose idempotent; repeated calls do not dispose the wrapped view twice.
            if (_isDisposed)
            {
                return;
            }

            // The flag is set before disposing the view, so a throwing view Dispose is still not
            // retried on a later call.
            _isDisposed = true;

            (_view as IDisposable)?.Dispose();
        }
    }
}
