/*
 * Wraps a native customization library. The constructor initializes a handle, and a failed start
 * is only logged. GetString and GetStyleConstant query that handle and turn each returned Unicode
 * pointer into a string. Dispose releases the handle and then the library wrapper. The static
 * Instance field is where the XAML markup extension looks for a reader.
 */
using System;
using System.Runtime.InteropServices;
using NLog;

namespace EmailScanningSettingsUI.Customization
{
    public class CustomizationReader : IDisposable, ICustomizationReader
    {
        private const string MissingLocalizationMarker = ">";
        public static CustomizationReader Instance;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private IntPtr _handle;
        private readonly FsCustomizationReaderDll _dll = new FsCustomizationReaderDll();

        public CustomizationReader()
        {
            if(_dll.CCFCustomizationReader_Initialize(130, ref _handle) != FsCustomizationError.Success)
            {
                _logger.Error("Cannot load customization dll");
            }
        }

        public string GetString(string package, string name, string defaultValue)
        {
            // The marker is added before any lookup. A fallback for Default "Save" therefore comes
            // back as ">Save", while a value found in the package carries no marker.
            defaultValue = MissingLocalizationMarker + defaultValue;
            if (_handle == IntPtr.Zero)
            {
                return defaultValue;
            }
            IntPtr value = _dll.CCFCustomizationReader_GetString(_handle, package, name);
            if (value == IntPtr.Zero)
            {
                return defaultValue;
            }
            return Marshal.PtrToStringUni(value);
        }

        public string GetStyleConstant(string name)
        {
            IntPtr value = _dll.CCFCustomizationReader_GetStyleConstant(_handle, name);
            if (value == IntPtr.Zero)
            {
                return String.Empty;
            }
            return Marshal.PtrToStringUni(value);
        }

        public void Dispose()
        {
            _dll.CCFCustomizationReader_Release(ref _handle);
            _dll.Dispose();
        }
    }
}
