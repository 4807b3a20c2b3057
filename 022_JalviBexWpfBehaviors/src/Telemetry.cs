/*
 * Hooks telemetry onto WPF elements through attached properties. Setting Events on an element
 * subscribes it to load or render, click, tab selection, mouse or key events. Each handler first
 * asks the element's EventFilter, then builds a context from Context and ContextFactory, and sends
 * a view or click event. The view id comes from ViewId, which is inherited down the element tree,
 * and the element id comes from ElementId or else the element's Name; IgnoreConsent is inherited
 * the same way. All events go through one static sender, created lazily on the first event, chosen
 * from the command line, replaced by a no-op sender if creation throws, and disposed when the app
 * domain unloads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using NLog;

namespace JalviBex.Wpf.Behaviors
{
    /// <summary>
    /// Object for setting attached properties that should be send as telemetry events.
    /// For using this class you should make next steps.
    /// 1. Append rule into datapipeline rules:
    /// <rule enabled="true">
    ///   <metadata name="idmap" value="JalviBex.Wpf.Behaviors.idmap.txt" />
    /// </rule>
    /// 2. For each view that you want to send event should set dependency property ViewId. Example:
    /// Telemetry.SetViewId(this, "cc6b541e-6bdc-42fa-80bd-fa153df3356e");
    /// 3. For each tracking element set dependency property Events:
    /// * For sending events on button click
    /// Telemetry.SetEvents(widget.ThisComputerButton, TelemetryEvent.Clicked);
    /// * For sending events on mouse events
    /// Telemetry.SetEvents(_caption, TelemetryEvent.MouseEvents);
    /// 4. For each tracking element that you want to send explicit context set Telemetry.Context property:
    /// Telemetry.SetContext(widget.SidebarViewMenu, $"{item.Index}");
    /// 5. If not set Telemetry.ElementId then element name would be used. That name should be unique for each view.
    /// 6. If not set Telemetry.Events property TelemetryEvent.Clicked would be used.
    /// 7. For events which should ignore consent use Telemetry.IgnoreConsent attached property
    /// </summary>
    public static class Telemetry
    {
        private static readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared sender, null until Sender first reads it and reset to null on domain unload.
        /// Sender only creates a default while this is null, so a value assigned here beforehand is
        /// used as is, and in that case no DomainUnload handler is attached.
        /// </summary>
        internal static IUserInterfaceTelemetrySender _telemetry;

        /// <summary>
        /// Inherits is set, so a ViewId placed on a window or view root applies to every descendant
        /// that does not set its own.
        /// </summary>
        public static readonly DependencyProperty ViewIdProperty = DependencyProperty.RegisterAttached("ViewId",
        typeof(string),
        typeof(Telemetry),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));
        public static string GetViewId(DependencyObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            return (string)obj.GetValue(ViewIdProperty);
        }
        public static void SetViewId(DependencyObject obj, string value)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            obj.SetValue(ViewIdProperty, value);
        }

        /// <summary>
        /// Not inherited; when it is null, AcquireElementId falls back to the element's Name.
        /// </summary>
        public static readonly DependencyProperty ElementIdProperty = DependencyProperty.RegisterAttached("ElementId",
        typeof(string),
        typeof(Telemetry),
        new FrameworkPropertyMetadata(null));
        public static string GetElementId(DependencyObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            return (string)obj.GetValue(ElementIdProperty);
        }
        public static void SetElementId(DependencyObject obj, string value)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            obj.SetValue(ElementIdProperty, value);
        }

        /// <summary>
        /// Any object can be stored here. It is passed to a ContextFactory as defaultContext, and
        /// it is sent unchanged when no factory is set.
        /// </summary>
        public static readonly DependencyProperty ContextProperty = DependencyProperty.RegisterAttached("Context",
        typeof(object),
        typeof(Telemetry),
        new FrameworkPropertyMetadata(null));
        public static object GetContext(DependencyObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            return obj.GetValue(ContextProperty);
        }
        public static void SetContext(DependencyObject obj, object value)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            obj.SetValue(ContextProperty, value);
        }

        /// <summary>
        /// The default is None, which attaches no handler. The change callback adds and removes the
        /// event subscriptions, and only the element that carries the value is hooked, because this
        /// property is not inherited.
        /// </summary>
        public static readonly DependencyProperty EventsProperty = DependencyProperty.RegisterAttached("Events",
       typeof(TelemetryEvent),
       typeof(Telemetry),
       new FrameworkPropertyMetadata(TelemetryEvent.None,
                                     FrameworkPropertyMetadataOptions.None,
                                     new PropertyChangedCallback(EventsPropertyChangedHandler)));

        public static TelemetryEvent GetEvents(DependencyObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            return (TelemetryEvent)obj.GetValue(EventsProperty);
        }

        /// <summary>
        /// Define if it's necessary to send telemetry event
        /// </summary>
        public static void SetEvents(DependencyObject obj, TelemetryEvent value)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            obj.SetValue(EventsProperty, value);
        }

        /// <summary>
        /// Inherited like ViewId, so one setting on a container covers every tracked element inside
        /// it.
        /// </summary>
        public static readonly DependencyProperty IgnoreConsentProperty = DependencyProperty.RegisterAttached("IgnoreConsent",
           typeof(bool),
           typeof(Telemetry),
           new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));
        public static bool GetIgnoreConsent(DependencyObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            return (bool)obj.GetValue(IgnoreConsentProperty);
        }
        public static void SetIgnoreConsent(DependencyObject obj, bool value)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            obj.SetValue(IgnoreConsentProperty, value);
        }

        /// <summary>
        /// With no default value given the property reads as null, and AcquireContext then uses the
        /// plain Context. It is read only from the sending element itself.
        /// </summary>
        public static readonly DependencyProperty ContextFactoryProperty = DependencyProperty.RegisterAttached("ContextFactory",
        typeof(ITelemetryContextFactory),
        typeof(Telemetry),
        new FrameworkPropertyMetadata());

        public static ITelemetryContextFactory GetContextFactory(DependencyObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            return (ITelemetryContextFactory)obj.GetValue(ContextFactoryProperty);
        }

        /// <summary>
        /// Sets factory that should be used for creating context for telemetry event.
        /// <see cref="ITelemetryContextFactory"/>
        /// <see cref="ContextFactotyCallback"/>
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetContextFactory(DependencyObject obj, ITelemetryContextFactory value)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            obj.SetValue(ContextFactoryProperty, value);
        }

        /// <summary>
        /// Read by ShouldContinue from the sending element only; null lets every event through.
        /// </summary>
        public static readonly DependencyProperty EventFilterProperty = DependencyProperty.RegisterAttached("EventFilter",
        typeof(ITelemetryEventFilter),
        typeof(Telemetry),
        new FrameworkPropertyMetadata());

        public static ITelemetryEventFilter GetEventFilter(DependencyObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            return (ITelemetryEventFilter)obj.GetValue(EventFilterProperty);
        }

        /// <summary>
        /// Sets filter that should be called before sending telemetry event.
        /// <see cref="ITelemetryEventFilter"/>
        /// <see cref="EventFilterCallback"/>
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetEventFilter(DependencyObject obj, ITelemetryEventFilter value)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            obj.SetValue(EventFilterProperty, value);
        }

        /// <summary>
        /// <see cref="EventFilterCallback"/>
        /// </summary>
        /// <param name="func"></param>
        /// <returns></returns>
        public static ITelemetryEventFilter EventFilterFromFunction(EventFilterCallback func)
        {
            // A null delegate makes the wrapper's constructor throw ArgumentNullException.
            return new TelemetryEventFilter(func);
        }

        /// <summary>
        /// <see cref="ContextFactotyCallback"/>
        /// </summary>
        /// <param name="func"></param>
        /// <returns></returns>
        public static ITelemetryContextFactory ContextFactoryFromFunction(ContextFactotyCallback func)
        {
            // A null delegate makes the wrapper's constructor throw ArgumentNullException.
            return new TelemetryContextFactory(func);
        }

        /// <summary>
        /// Adapts an EventFilterCallback to ITelemetryEventFilter by calling the delegate with the
        /// same arguments.
        /// </summary>
        private sealed class TelemetryEventFilter : ITelemetryEventFilter
        {
            private readonly EventFilterCallback _func;

            public TelemetryEventFilter(EventFilterCallback func)
            {
                _func = func ?? throw new ArgumentNullException("func");
            }

            public bool FilterEvent(object sender, EventArgs eventArgs)
            {
                return _func(sender, eventArgs);
            }
        }

        /// <summary>
        /// Adapts a ContextFactotyCallback to ITelemetryContextFactory, passing the element's
        /// static Context through as defaultContext.
        /// </summary>
        private sealed class TelemetryContextFactory : ITelemetryContextFactory
        {
            private readonly ContextFactotyCallback _func;

            public TelemetryContextFactory(ContextFactotyCallback func)
            {
                _func = func ?? throw new ArgumentNullException("func");
            }

            public object CreateContext(object sender, EventArgs eventArgs, object defaultContext)
            {
                return _func(sender, eventArgs, defaultContext);
            }
        }

        /// <summary>
        /// Callback that is called for each event that should be send to datapipeline. If returns false then event would not be send.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="eventArgs">Event data.</param>
        /// <returns></returns>
        public delegate bool EventFilterCallback(object sender, EventArgs eventArgs);

        /// <summary>
        /// Callback that is called for each event that should be send. Callback should return context for event.
        /// <see cref="Telemetry.SetContext"/>
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="eventArgs">Event data.</param>
        /// <param name="defaultContext">Default context that was specified for sender.</param>
        /// <returns>Context for event.</returns>
        public delegate object ContextFactotyCallback(object sender, EventArgs eventArgs, object defaultContext);

        /// <summary>
        /// Installed when the default sender cannot be created, so later events are dropped quietly
        /// instead of retrying creation on every event.
        /// </summary>
        private sealed class NullTelemetrySender : IUserInterfaceTelemetrySender
        {
            public void SendClickEvent(string viewId, string elementId, object context, bool ignoreConsent) { }
            public void SendViewEvent(string viewId, object context, bool ignoreConsent) { }
        }

        /// <summary>
        /// Scans the process arguments for an exact "--debug-telemetry" or "-dt". For example,
        /// launching with -dt routes events to the trace output. Otherwise it builds the data
        /// pipeline sender, whose field initializer creates the API object, so a failure there
        /// surfaces as an exception caught by Sender.
        /// </summary>
        private static IUserInterfaceTelemetrySender CreateDefaultSender()
        {
            // If we have command line option for debug telemetry then start using debug telemetry sender
            foreach (string arg in Environment.GetCommandLineArgs())
            {
                if (arg == "--debug-telemetry" || arg == "-dt")
                {
                    return new DebugTelemetrySender();
                }
            }

            // Otherwise start data pipeline sender by default
            return new DataPipelineTelemetrySender();
        }

        /// <summary>
        /// Lazily creates the shared sender. Because the catch installs NullTelemetrySender, this
        /// getter always returns an object.
        /// </summary>
        private static IUserInterfaceTelemetrySender Sender
        {
            get
            {
                // Create default sender as soon as first telemetry event occurs or set Null telemetry handler if failed
                if (_telemetry is null)
                {
                    try
                    {
                        _telemetry = CreateDefaultSender();
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Failed to create default telemetry sender. Use null telemetry sender.");
                        _telemetry = new NullTelemetrySender();
                    }

                    // Only the data pipeline sender is disposable here, so only that sender causes
                    // the unload handler to be attached.
                    if (_telemetry is IDisposable)
                    {
                        AppDomain.CurrentDomain.DomainUnload += CurrentDomain_DomainUnload;
                    }
                }

                return _telemetry;
            }
        }

        /// <summary>
        /// Disposes the sender when the domain unloads and clears the field, so an event arriving
        /// afterwards would create a new sender through Sender.
        /// </summary>
        private static void CurrentDomain_DomainUnload(object sender, EventArgs e)
        {
            if (_telemetry is IDisposable disposableTelemetry)
            {
                disposableTelemetry.Dispose();
            }
            _telemetry = null;
        }

        /// <summary>
        /// Setups or removes our hooks.
        /// </summary>
        private static void EventsPropertyChangedHandler(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // The method is the Events change callback. All removals run before any additions. A
            // subscription is removed when its flag was set in the old value and is missing from
            // the new one. A handler is added for each flag present in the new value. For example,
            // changing from Clicked to Activated removes the click hook and then adds the Loaded
            // or ContentRendered hook.
            if (obj == null)
            {
                return;
            }

            TelemetryEvent oldValue = (TelemetryEvent)args.OldValue;
            TelemetryEvent newValue = (TelemetryEvent)args.NewValue;

            if ((oldValue & TelemetryEvent.Activated) == TelemetryEvent.Activated
                && (newValue & TelemetryEvent.Activated) != TelemetryEvent.Activated)
            {
                ChangeActivationHandler(obj, true);
            }

            if ((oldValue & TelemetryEvent.Clicked) == TelemetryEvent.Clicked
                && (newValue & TelemetryEvent.Clicked) != TelemetryEvent.Clicked)
            {
                ChangeClickHandler(obj, true);
            }

            // MouseEvents and KeyEvents are compared against None, so any bit they share with the
            // value counts as set, whereas Activated and Clicked require their full flag.
            if ((oldValue & TelemetryEvent.MouseEvents) != TelemetryEvent.None
                && (newValue & TelemetryEvent.MouseEvents) == TelemetryEvent.None)
            {
                ChangeMouseClickHandler(obj, true);
            }

            if ((oldValue & TelemetryEvent.KeyEvents) != TelemetryEvent.None
                && (newValue & TelemetryEvent.KeyEvents) == TelemetryEvent.None)
            {
                ChangeKeyEventsHandler(obj, true);
            }

            if ((newValue & TelemetryEvent.Activated) == TelemetryEvent.Activated)
            {
                ChangeActivationHandler(obj);
            }

            if ((newValue & TelemetryEvent.Clicked) == TelemetryEvent.Clicked)
            {
                ChangeClickHandler(obj);
            }

            if ((newValue & TelemetryEvent.MouseEvents) != TelemetryEvent.None)
            {
                ChangeMouseClickHandler(obj);
            }

            if ((newValue & TelemetryEvent.KeyEvents) != TelemetryEvent.None)
            {
                ChangeKeyEventsHandler(obj);
            }
        }

        /// <summary>
        /// Window is tested before FrameworkElement because a Window is also a FrameworkElement. A
        /// window reports its view once its content has rendered, and any other element reports on
        /// Loaded. Each Loaded firing produces another view event.
        /// </summary>
        private static void ChangeActivationHandler(DependencyObject obj, bool remove = false)
        {
            if (obj == null)
            {
                _logger.Error("Cannot add activation handler to null");
                return;
            }

            switch (obj)
            {
                case Window window:
                    {
                        if (!remove)
                        {
                            window.ContentRendered += ActivatedHandler;
                        }
                        else
                        {
                            window.ContentRendered -= ActivatedHandler;
                        }
                        break;
                    }
                case FrameworkElement element:
                    {
                        if (!remove)
                        {
                            element.Loaded += ActivatedHandler;
                        }
                        else
                        {
                            element.Loaded -= ActivatedHandler;
                        }
                        break;
                    }
                default:
                    {
                        string addRemoveTxt = remove ? "remove" : "add";
                        if (obj is FrameworkElement element2)
                        {
                            _logger.Warn($"Cannot {addRemoveTxt} activation handler to object of type - '{obj.GetType()}', with name - {element2.Name}");
                        }
                        else
                        {
                            _logger.Warn($"Cannot {addRemoveTxt} activation handler to object of type - '{obj.GetType()}'");
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Adds click event handler
        /// </summary>
        /// <param name="obj"></param>
        private static void ChangeClickHandler(DependencyObject obj, bool remove = false)
        {
            // Case order matters because TabItem and the other control types are also UIElements.
            // Their specific Click or selection hooks must match before the generic MouseDown
            // fallback. Hyperlink is a content element rather than a UIElement, so it needs its
            // own case.
            if (obj == null)
            {
                _logger.Error("Cannot add activation handler to null");
                return;
            }

            switch (obj)
            {
                case ButtonBase button:
                    {
                        if (!remove)
                        {
                            button.Click += ClickHandler;
                        }
                        else
                        {
                            button.Click -= ClickHandler;
                        }
                        break;
                    }
                case MenuItem menu:
                    {
                        if (!remove)
                        {
                            menu.Click += ClickHandler;
                        }
                        else
                        {
                            menu.Click -= ClickHandler;
                        }
                        break;
                    }
                case TabItem tab:
                    {
                        // TabItem has no Click event, so a change of IsSelected stands in for it.
                        // Removal must pass the same object and handler used when adding.
                        var descriptor = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(TabItem.IsSelectedProperty, typeof(TabItem));
                        if (!remove)
                        {
                            descriptor.AddValueChanged(obj, IsSelectedChangedHandler);
                        }
                        else
                        {
                            descriptor.RemoveValueChanged(obj, IsSelectedChangedHandler);
                        }
                        break;
                    }
                case Hyperlink hyperlink:
                    {
                        if (!remove)
                        {
                            hyperlink.Click += ClickHandler;
                        }
                        else
                        {
                            hyperlink.Click -= ClickHandler;
                        }
                        break;
                    }
                case UIElement element:
                    {
                        if (!remove)
                        {
                            element.MouseDown += ClickHandler;
                        }
                        else
                        {
                            element.MouseDown -= ClickHandler;
                        }
                        break;
                    }
                default:
                    {
                        string addRemoveTxt = remove ? "remove" : "add";
                        if (obj is FrameworkElement element)
                        {
                            _logger.Warn($"Cannot {addRemoveTxt} click handler to object of type - '{obj.GetType()}', with name - {element.Name}");
                        }
                        else
                        {
                            _logger.Warn($"Cannot {addRemoveTxt} click handler to object of type - '{obj.GetType()}'");
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Adds mouse event handler
        /// </summary>
        /// <param name="obj"></param>
        private static void ChangeMouseClickHandler(DependencyObject obj, bool remove = false)
        {
            // Uses tunnelling Preview events, so a press anywhere inside the element reaches this
            // handler before descendants can mark it handled. The sender is still the element that
            // carries Events.
            if (obj == null)
            {
                _logger.Error("Cannot add mouse handler to null");
                return;
            }

            if (obj is UIElement element)
            {
                // During the Events change callback this already returns the new value, so only
                // the MouseDown or MouseUp subscriptions requested by the new setting are added.
                TelemetryEvent events = GetEvents(obj);

                if (!remove)
                {
                    if ((events & TelemetryEvent.MouseDown) != TelemetryEvent.None)
                    {
                        element.PreviewMouseDown += MouseEventHandler;
                    }

                    if ((events & TelemetryEvent.MouseUp) != TelemetryEvent.None)
                    {
                        element.PreviewMouseUp += MouseEventHandler;
                    }
                }
                else
                {
                    // Both handlers are removed whichever flags were set, because removing a
                    // handler that was never added has no effect.
                    element.PreviewMouseDown -= MouseEventHandler;
                    element.PreviewMouseUp -= MouseEventHandler;
                }
            }
            else
            {
                string addRemoveTxt = remove ? "remove" : "add";
                if (obj is FrameworkElement element2)
                {
                    _logger.Warn($"Cannot {addRemoveTxt} mouse handler to object of type - '{obj.GetType()}', with name - {element2.Name}");
                }
                else
                {
                    _logger.Warn($"Cannot {addRemoveTxt} mouse handler to object of type - '{obj.GetType()}'");
                }
            }
        }

        /// <summary>
        /// Adds key event handler
        /// </summary>
        /// <param name="obj"></param>
        private static void ChangeKeyEventsHandler(DependencyObject obj, bool remove = false)
        {
            // Mirrors the mouse hook with PreviewKeyDown and PreviewKeyUp. The subscriptions come
            // from the KeyDown and KeyUp bits of the current Events value, and removal drops both.
            if (obj == null)
            {
                _logger.Error("Cannot add key handler to null");
                return;
            }

            if (obj is UIElement element)
            {
                TelemetryEvent events = GetEvents(obj);

                if (!remove)
                {
                    if ((events & TelemetryEvent.KeyDown) != TelemetryEvent.None)
                    {
                        element.PreviewKeyDown += KeyEventHandler;
                    }

                    if ((events & TelemetryEvent.KeyUp) != TelemetryEvent.None)
                    {
                        element.PreviewKeyUp += KeyEventHandler;
                    }
                }
                else
                {
                    element.PreviewKeyDown -= KeyEventHandler;
                    element.PreviewKeyUp -= KeyEventHandler;
                }
            }
            else
            {
                string addRemoveTxt = remove ? "remove" : "add";
                if (obj is FrameworkElement element2)
                {
                    _logger.Warn($"Cannot {addRemoveTxt} key handler to object of type - '{obj.GetType()}', with name - {element2.Name}");
                }
                else
                {
                    _logger.Warn($"Cannot {addRemoveTxt} key handler to object of type - '{obj.GetType()}'");
                }
            }
        }

        /// <summary>
        /// Senders that are not DependencyObjects always pass. Otherwise the element's own
        /// EventFilter decides, and a false result blocks the event and is logged at debug level.
        /// </summary>
        private static bool ShouldContinue(object sender, EventArgs args)
        {
            if (!(sender is DependencyObject d))
            {
                return true;
            }

            var filter = Telemetry.GetEventFilter(d);

            if (filter != null && !filter.FilterEvent(sender, args))
            {
                _logger.Debug($"Event from {sender} with args {args} was blocked by filter {filter}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Every mouse button press or release that passes the filter is reported as a click event
        /// for the hooked element.
        /// </summary>
        private static void MouseEventHandler(object sender, MouseButtonEventArgs args)
        {
            if (!ShouldContinue(sender, args)) { return; }
            SendClickEvent(sender as DependencyObject, AcquireContext(sender, args));
        }

        /// <summary>
        /// Key presses are also reported as click events, with the key arguments available to a
        /// context factory.
        /// </summary>
        private static void KeyEventHandler(object sender, KeyboardEventArgs args)
        {
            if (!ShouldContinue(sender, args)) { return; }
            SendClickEvent(sender as DependencyObject, AcquireContext(sender, args));
        }

        /// <summary>
        /// Starts from the element's static Context and lets a ContextFactory replace it. For
        /// example, a Context of "3" with a factory that appends the pressed button gives "3:Left".
        /// If the factory throws, the error is logged and "3" is sent.
        /// </summary>
        private static object AcquireContext(object sender, EventArgs eventArgs)
        {
            if (!(sender is DependencyObject d))
            {
                return null;
            }

            object context = GetContext(d);

            ITelemetryContextFactory factory = GetContextFactory(d);
            try
            {
                if (factory != null)
                {
                    context = factory.CreateContext(sender, eventArgs, context);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to create telemetry context");
            }

            return context;
        }

        /// <summary>
        /// An explicit ElementId wins; otherwise the Name of a FrameworkElement is used. An unnamed
        /// element yields an empty name, so SendClickEvent rejects the event and logs it. Other
        /// elements without an ElementId yield null.
        /// </summary>
        private static string AcquireElementId(DependencyObject obj)
        {
            if (obj == null) { return null; }
            string elementId = GetElementId(obj);
            if (elementId != null) { return elementId; }

            if (obj is FrameworkElement frameworkElement) { return frameworkElement.Name; }

            return null;
        }

        /// <summary>
        /// IsSelected changes both when a tab is selected and when it is deselected, and only the
        /// selection is reported as a click.
        /// </summary>
        private static void IsSelectedChangedHandler(object sender, EventArgs args)
        {
            if (!ShouldContinue(sender, args)) { return; }
            TabItem tab = sender as TabItem;
            if (tab != null && tab.IsSelected)
            {
                SendClickEvent(tab, AcquireContext(sender, args));
            }
        }

        private static void ClickHandler(object sender, RoutedEventArgs args)
        {
            if (!ShouldContinue(sender, args)) { return; }
            // Click bubbles, so a Button also receives Click from nested buttons inside its
            // content. Comparing with OriginalSource keeps only the button's own clicks. This
            // applies only to Button, not to other ButtonBase types.
            if (sender is Button && sender != args.OriginalSource) { return; }

            if (sender is DependencyObject d)
            {
                SendClickEvent(d, AcquireContext(sender, args));
            }
        }

        /// <summary>
        /// Sends a view event that needs only ViewId, not an element id. Any exception is logged
        /// here, so a failure never propagates into the WPF event raising code.
        /// </summary>
        private static void ActivatedHandler(object sender, EventArgs args)
        {
            if (!ShouldContinue(sender, args)) { return; }
            if (!(sender is DependencyObject d)) { return; }

            try
            {
                string viewId = GetViewId(d);
                object context = AcquireContext(sender, args);
                bool ignoreConsent = GetIgnoreConsent(d);

                if (String.IsNullOrEmpty(viewId))
                {
                    _logger.Error("Try to send telemetry view event without ViewId");
                    return;
                }

                Sender?.SendViewEvent(viewId, context, ignoreConsent);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to send view telemetry event");
            }
        }

        /// <summary>
        /// Sends click event to the telemetry sender.
        /// </summary>
        private static void SendClickEvent(DependencyObject obj, object context)
        {
            try
            {
                // A null element, as passed when a mouse or key sender is not a DependencyObject,
                // makes GetViewId throw, and that exception is caught and logged below.
                string viewId = GetViewId(obj);
                string elementId = AcquireElementId(obj);
                bool ignoreConsent = GetIgnoreConsent(obj);

                // Both ids are required. For example, a named button outside any element with a
                // ViewId has a null viewId, so the click is logged and dropped.
                if (String.IsNullOrEmpty(viewId) || String.IsNullOrEmpty(elementId))
                {
                    _logger.Error($"Try to send telemetry click event without ViewId '{viewId}' or(and) ElementId '{elementId}'");
                    return;
                }

                Sender?.SendClickEvent(viewId, elementId, context, ignoreConsent);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to send click telemetry event");
            }
        }
    }
}
