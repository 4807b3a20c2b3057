/*
 * Adds Window-only attached properties that switch the title bar between light and dark through
 * DwmSetWindowAttribute and toggle software rendering. It also provides a markup extension that
 * supplies a window's icon from the current style palette. A change to ColorMode triggers the
 * title-bar update, which reads the mode from ColorModeManager rather than from the value just
 * set. If the window has no handle yet, the update waits for SourceInitialized. The icon lookup
 * binds late through StyleManager.Palette and yields UnsetValue whenever the target is not a
 * Window or the lookup fails.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;

namespace JalviBex.Styles
{
    internal static class WindowExt
    {
        #region ColorMode

        public static readonly DependencyProperty ColorModeProperty =
            DependencyProperty.RegisterAttached(
                "ColorMode", typeof(ColorMode), typeof(WindowExt),
                new FrameworkPropertyMetadata(ColorMode.Light, ColorModeChanged));

        public static void SetColorMode(DependencyObject obj, ColorMode value)
        {
            // GetType is compared exactly, so subclasses of Window are rejected as well as other
            // elements.
            if (obj.GetType() != typeof(Window))
                throw new InvalidOperationException(
                    string.Format("Type {0} not supported", obj.GetType()));

            obj.SetValue(ColorModeProperty, value);
        }

        public static ColorMode GetColorMode(DependencyObject obj)
        {
            if (obj.GetType() != typeof(Window))
                throw new InvalidOperationException(
                    string.Format("Type {0} not supported", obj.GetType()));

            return (ColorMode)obj.GetValue(ColorModeProperty);
        }

        private static void ColorModeChanged(
            DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var window = obj as Window;

            if (window == null ||
                e.NewValue == e.OldValue)
                return;

            // Only Dark gives a dark title bar; Light and HighContrast both clear it. The value
            // just set is never read here.
            bool isDark = ColorModeManager.Mode == ColorMode.Dark;
            UseImmersiveDarkMode(window, isDark);
        }

        #endregion

        #region UseSoftwareRendering

        /// <summary>
        /// No default is supplied, so the value starts as false, and setting false on a fresh
        /// window does not run the callback.
        /// </summary>
        public static readonly DependencyProperty UseSoftwareRenderingProperty =
            DependencyProperty.RegisterAttached(
                "UseSoftwareRendering", typeof(bool), typeof(WindowExt),
                new FrameworkPropertyMetadata(SoftwareRenderingChanged));

        public static void SetUseSoftwareRendering(DependencyObject obj, bool value)
        {
            if (obj.GetType() != typeof(Window))
                throw new InvalidOperationException(
                    string.Format("Type {0} not supported", obj.GetType()));

            obj.SetValue(UseSoftwareRenderingProperty, value);
        }

        public static bool GetUseSoftwareRendering(DependencyObject obj)
        {
            if (obj.GetType() != typeof(Window))
                throw new InvalidOperationException(
                    string.Format("Type {0} not supported", obj.GetType()));

            return (bool)obj.GetValue(UseSoftwareRenderingProperty);
        }

        private static void SoftwareRenderingChanged(
            DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (!(obj is Window))
                return;

            if (e.NewValue is bool)
            {
                var enabled = (bool)e.NewValue;
                // ProcessRenderMode is process-wide, so the last window to change it decides the
                // rendering for every window.
                RenderOptions.ProcessRenderMode = enabled ? RenderMode.SoftwareOnly : RenderMode.Default;
            }
        }

        #endregion
        #region DWM Dark Mode Title Bars

        /// <summary>
        /// Returns false when the build is too old or the window has no handle yet. It also
        /// returns false when DwmSetWindowAttribute gives a nonzero HRESULT.
        /// </summary>
        private static bool UseImmersiveDarkMode(Window w, bool enabled)
        {
            // Below build 17763 nothing is attempted and false is returned.
            if (IsWindows10OrGreater(17763))
            {
                if (new WindowInteropHelper(w).Handle == IntPtr.Zero)
                {
                    // Retries once the window's handle exists; the handler unsubscribes itself
                    // after it runs.
                    w.SourceInitialized += OnWindowSourceInitialzed;
                    return false;
                }

                // Builds 18985 and later use attribute 20; earlier builds use 19.
                int attribute = 19;
                if (IsWindows10OrGreater(18985))
                    attribute = 20;

                int useImmersiveDarkMode = enabled ? 1 : 0;

                var wih = new WindowInteropHelper(w);
                var hwnd = wih.Handle;

                // Passes the byte size of the int flag, 4, which matches a Win32 BOOL.
                var sizeAttribute = Marshal.SizeOf(useImmersiveDarkMode);
                var result = NativeMethods.DwmSetWindowAttribute(
                    hwnd,
                    attribute,
                    ref useImmersiveDarkMode,
                    sizeAttribute);

                // DWM returns an HRESULT, and 0 (S_OK) marks success.
                return result == 0;
            }

            return false;
        }

        private static void OnWindowSourceInitialzed(object sender, EventArgs e)
        {
            var w = sender as Window;
            if (w != null)
            {
                w.SourceInitialized -= OnWindowSourceInitialzed;

                // Reads the mode current at initialization, not the one in effect when the update
                // was deferred.
                bool isDark = ColorModeManager.Mode == ColorMode.Dark;
                UseImmersiveDarkMode(w, isDark);
            }
        }

        /// <summary>
        /// The default of -1 lets any build pass, which leaves only the major-version check.
        /// </summary>
        private static bool IsWindows10OrGreater(int build = -1)
        {
            return Environment.OSVersion.Version.Major >= 10 &&
                   Environment.OSVersion.Version.Build >= build;
        }
    }
    #endregion

    #region WindowIcon

    [MarkupExtensionReturnType(typeof(ImageSource))]
    public class WindowIconProvider : MarkupExtension
    {
        private static object TryFindIconResource(IProvideValueTarget valueTargetProvider)
        {
            if (valueTargetProvider == null)
                return DependencyProperty.UnsetValue;

            // When the extension is applied to anything other than a Window, it yields UnsetValue.
            var window = valueTargetProvider.TargetObject as Window;

            if (window == null)
                return DependencyProperty.UnsetValue;

            try
            {
                // Late binding means a missing Image or ProductIcon member, or a value that is not
                // a WindowIcon, throws here and is caught below.
                dynamic palette = StyleManager.Palette;
                JalviBex.Latebound.WindowIcon icon = palette.Image.ProductIcon;
                return icon.Icon;
            }
            catch (Exception)
            {
                return DependencyProperty.UnsetValue;
            }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Without a service provider the result is null, unlike the UnsetValue returned for
            // the other failures.
            if (serviceProvider == null)
                return null;

            var valueTargetProvider = (IProvideValueTarget)serviceProvider.GetService(
                typeof(IProvideValueTarget));

            return TryFindIconResource(valueTargetProvider);
        }
    }

    #endregion
}
