/*
 * Wraps a settings view type found by reflection. The constructor checks the type, creates one
 * instance and tags it for telemetry, and every member then forwards to that instance. The manager
 * builds one wrapper per attributed type and disposes it when the plugin is hidden or removed.
 */
using System.Reflection;
using System;
using System.Windows;
using JalviBex.Api;
using JalviBex.Wpf.Behaviors;

namespace JalviBex.UI.Settings
{
    internal sealed class PluginInstance : ISettingsPlugin, IDisposable
    {
        /// <summary>
        /// Throws ArgumentNullException for a null type, and ArgumentException when the type does
        /// not implement ISettingsView or has no usable constructor; the id, order and help topic
        /// are stored as given.
        /// </summary>
        public PluginInstance(Type type, string id, int order, string helpTopic, SettingsContext context)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type", "Plugin type cannot be null");
            }
            if (!typeof(ISettingsView).IsAssignableFrom(type))
            {
                throw new ArgumentException("Provided type '" + type.FullName + "' does not implement ISettingsView interface", "type");
            }
            this.Identifier = id;
            this.SortingOrder = order;
            this.HelpTopic = helpTopic;
            this._view = PluginInstance.CreateInstance(type, context);
            // Telemetry attached properties need a DependencyObject, so a view that is not one
            // gets no view id or event tracking; for id "general" the view id becomes
            // "settings_general_view".
            if (this._view is DependencyObject)
            {
                Telemetry.SetViewId((DependencyObject)this._view, "settings_" + id + "_view");
                Telemetry.SetEvents((DependencyObject)this._view, TelemetryEvent.AllCMD);
            }
        }

        public string Identifier { get; private set; }

        public int SortingOrder { get; private set; }

        public string HelpTopic { get; private set; }

        public bool IsVisible
        {
            get
            {
                return this._view.IsVisible;
            }
        }

        public FrameworkElement Icon
        {
            get
            {
                return this._view.Icon;
            }
        }

        public FrameworkElement View
        {
            get
            {
                return this._view.View;
            }
        }

        public string Title
        {
            get
            {
                return this._view.Title;
            }
        }

        public object Parameters
        {
            get
            {
                return this._view.Parameters;
            }
            set
            {
                this._view.Parameters = value;
            }
        }

        public void DoAction()
        {
            this._view.DoAction();
        }

        public void Dispose()
        {
            // A second call returns here, so the wrapped view is disposed at most once.
            if (this._isDisposed)
            {
                return;
            }
            this._isDisposed = true;
            IDisposable disposable = this._view as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }

        private volatile bool _isDisposed;

        private readonly ISettingsView _view;

        /// <summary>
        /// Prefers a public constructor taking SettingsContext and falls back to a public
        /// parameterless one; any other constructor signature leads to the ArgumentException below.
        /// </summary>
        private static ISettingsView CreateInstance(Type type, SettingsContext context)
        {
            ConstructorInfo constructor = type.GetConstructor(new Type[]
            {
                typeof(SettingsContext)
            });
            if (constructor != null)
            {
                return constructor.Invoke(new object[]
                {
                    context
                }) as ISettingsView;
            }
            constructor = type.GetConstructor(Type.EmptyTypes);
            if (constructor != null)
            {
                return constructor.Invoke(new object[0]) as ISettingsView;
            }
            throw new ArgumentException("Failed to find proper constructor to create instance of '" + type.FullName + "' type");
        }
    }
}
