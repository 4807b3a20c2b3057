/*
 * A XAML markup extension that resolves ResourceKey to a localized value through
 * Resources.FindResource, using the target element, or the XAML root object, as the lookup
 * context. When the resource set it finds has Update set, it subscribes to OnChanged and later
 * pushes new values into the target. A dependency property gets SetValue, and a CLR property is
 * set by reflection. For Setter.Value and Binding.Source it goes through a BindingValueProvider
 * that a TwoWay binding reads. Subscriptions are dropped on Unloaded and restored on the next
 * Loaded. Each instance keeps the state of the last target it served in its fields.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Xaml;
using NLog;

namespace JalviBex.Latebound
{
    public class LocalizationExtension : MarkupExtension
    {
        private FrameworkElement _frameworkElement;
        private object _targetObject;
        /// <summary>
        /// The target CLR property, or BindingValueProvider.ValueProperty when a proxy stands in
        /// for the target.
        /// </summary>
        private PropertyInfo _targetProperty;
        private DependencyProperty _dependencyProperty;
        /// <summary>
        /// Filled by FindResource through ref; it is the resource set whose OnChanged this instance
        /// subscribes to.
        /// </summary>
        private Resources _resources;

        public LocalizationExtension(string resourceKey)
        {
            ResourceKey = resourceKey;
        }

        /// <summary>
        /// An empty key skips the application-resource fallback in ProvideValue.
        /// </summary>
        public LocalizationExtension()
        {
            ResourceKey = string.Empty;
        }

        [ConstructorArgument("resourceKey")]
        public string ResourceKey { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            object result = null;

            _logger.Trace("Key: " + ResourceKey);

            if (serviceProvider != null)
            {
                var service = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;

                // With no target service nothing can be resolved or tracked, so the property is
                // left unset.
                if (service == null)
                    return DependencyProperty.UnsetValue;

                _targetObject = service.TargetObject;

                _frameworkElement = _targetObject as FrameworkElement;

                // Targets such as Setter or Binding are not elements, so the XAML root object
                // serves as the lookup context instead.
                if (_frameworkElement == null)
                {
                    _logger.Trace("Target object is not FrameworkElement.");

                    // Loading styles and templates in App.xaml does not work in UnitTests.
                    if (serviceProvider.GetService(typeof(IRootObjectProvider)) is IRootObjectProvider rootObjectProvider)
                    {
                        _frameworkElement = rootObjectProvider.RootObject as FrameworkElement;

                        _logger.Trace($"Framework element: {_frameworkElement}");
                    }
                }

                if (_frameworkElement != null)
                {
                    result = GetValue(service.TargetProperty);
                }
                // A null result falls through to the application-level lookup below.
                if (result != null)
                {
                    _logger.Trace($"Value: '{result}'");
                    return result;
                }
            }

            // May happen when this resource is used earlier in the App.xaml merged dictionaries
            if (!string.IsNullOrEmpty(ResourceKey))
                result = Application.Current.TryFindResource(ResourceKey);
            if (result != null)
                return result;

            // The last fallback is the bare key in standalone mode, otherwise the key with a
            // marker prefix, e.g. "Title" becomes "►Title".
            return Resources.IsStandaloneMode ? ResourceKey : $"{'►'}{ResourceKey}";
        }

        /// <summary>
        /// Change tracking is wired only when the resource set reports Update; a null result is
        /// still returned so ProvideValue can fall back.
        /// </summary>
        private object GetValue(object targetProperty)
        {
            _logger.Trace($"Target object: {_targetObject}");

            var result = Resources.FindResource(_frameworkElement, ResourceKey, ref _resources);

            if (_resources != null && _resources.Update)
            {
                result = ConfigureEventHandlers(result, targetProperty);
            }
            return result;
        }

        /// <summary>
        /// Branch order matters: a Setter's target property is a PropertyInfo, so it must be caught
        /// before the generic reflection branch, and other BindingBase targets get no tracking at
        /// all.
        /// </summary>
        private object ConfigureEventHandlers(object result, object targetProperty)
        {
            // Target object is Setter and property is "Value"
            if (_targetObject is Setter)
            {
                result = ConfigureEventHandlersForSetter(result, targetProperty);
            }

            // Target object is Binding and property is "Source"
            else if (_targetObject is Binding binding)
            {
                result = ConfigureEventHandlersForBinding(binding, result, targetProperty);
            }

            // Event handlers only work if the target is a FrameworkElement
            else if (targetProperty is DependencyProperty dependencyProperty)
            {
                // Kept so that Resources_OnChanged can call SetValue on the target object.
                _dependencyProperty = dependencyProperty;
                _logger.Trace("Dependency property name: " + dependencyProperty.Name);
                // Hooking Unloaded lets the OnChanged subscription be released when the element
                // leaves the tree.
                _frameworkElement.Unloaded += FrameworkElement_Unloaded;
                _resources.OnChanged += Resources_OnChanged;
            }
            else if (!(_targetObject is BindingBase))
            {
                if (targetProperty is PropertyInfo targetPropertyInfo)
                {
                    _targetProperty = targetPropertyInfo;
                    _logger.Trace($"Property name: {_targetProperty.Name}, type: {_targetProperty.PropertyType}, declaring type: {_targetProperty.DeclaringType}");
                    _frameworkElement.Unloaded += FrameworkElement_Unloaded;
                    _resources.OnChanged += Resources_OnChanged;
                }
            }
            return result;
        }

        /// <summary>
        /// Instead of the raw value, the Setter receives a TwoWay binding to a new
        /// BindingValueProvider holding that value. Change handling then writes to the proxy's
        /// Value, and the binding carries it on.
        /// </summary>
        private object ConfigureEventHandlersForSetter(object result, object targetProperty)
        {
            if (targetProperty is PropertyInfo propertyInfo && propertyInfo.Name == "Value")
            {
                _logger.Trace($"Setter, Value: {result}");
                _targetObject = new BindingValueProvider { Value = result };
                _targetProperty = BindingValueProvider.ValueProperty;
                result = new Binding("Value") { Source = _targetObject, Mode = BindingMode.TwoWay };
                _frameworkElement.Unloaded += FrameworkElement_Unloaded;
                _resources.OnChanged += Resources_OnChanged;
            }

            return result;
        }

        /// <summary>
        /// The same proxy approach for a Binding's Source: the passed binding is changed in place
        /// to read the proxy's Value path, and the proxy is returned as the Source.
        /// </summary>
        private object ConfigureEventHandlersForBinding(Binding binding, object result, object targetProperty)
        {
            if (targetProperty is PropertyInfo propertyInfo && propertyInfo.Name == "Source")
            {
                _logger.Trace($"Binding, Source: {result}");
                binding.Path = new PropertyPath("Value");
                binding.Mode = BindingMode.TwoWay;
                _targetObject = new BindingValueProvider { Value = result };
                _targetProperty = BindingValueProvider.ValueProperty;
                result = _targetObject;
                _frameworkElement.Unloaded += FrameworkElement_Unloaded;
                _resources.OnChanged += Resources_OnChanged;
            }

            return result;
        }

        /// <summary>
        /// Looks up the key again on each change. It uses SetValue when a dependency property was
        /// recorded, otherwise reflection on the stored PropertyInfo, and does nothing if neither
        /// was set.
        /// </summary>
        private void Resources_OnChanged(object sender, EventArgs e)
        {
            var result = Resources.FindResource(_frameworkElement, ResourceKey);

            _logger.Trace($"{ResourceKey} changed: {result}");

            if (_dependencyProperty != null && _targetObject is DependencyObject dependencyObject)
            {
                dependencyObject.SetValue(_dependencyProperty, result);
            }
            else
            {
                _targetProperty?.SetValue(_targetObject, result);
            }
        }

        /// <summary>
        /// Stops listening while the element is unloaded and waits for Loaded to subscribe again,
        /// so an element that re-enters the tree keeps updating.
        /// </summary>
        private void FrameworkElement_Unloaded(object sender, RoutedEventArgs e)
        {
            _logger.Trace("Framework element " + ResourceKey + " unloaded.");
            _frameworkElement.Unloaded -= FrameworkElement_Unloaded;
            if (_resources!=null)
                _resources.OnChanged -= Resources_OnChanged;
            _frameworkElement.Loaded += FrameworkElement_Loaded;
        }

        /// <summary>
        /// Reverses the Unloaded handler. Each handler removes itself first, so one load/unload
        /// cycle adds no extra subscriptions.
        /// </summary>
        private void FrameworkElement_Loaded(object sender, RoutedEventArgs e)
        {
            _frameworkElement.Loaded -= FrameworkElement_Loaded;
            _frameworkElement.Unloaded += FrameworkElement_Unloaded;
            if (_resources != null)
                _resources.OnChanged += Resources_OnChanged;
        }

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    }
}
