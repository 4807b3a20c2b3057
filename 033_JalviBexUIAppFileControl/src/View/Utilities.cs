/*
 * Holds WPF helpers for the file tree view: a converter that expands environment variables in a
 * path string, a converter that turns a width into a left-indented Thickness, and a static cache
 * of small shell stock icons. Icons are fetched lazily: each public property passes its own
 * backing field to GetOrCreateImage, which calls CreateImage only while that field is still null.
 * CreateImage asks GetIcon for a native icon handle from SHGetStockIconInfo, copies it into a
 * frozen BitmapSource and destroys the handle. Both converters are one-way and throw on
 * ConvertBack.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using JalviBex.UI.AppFileControl.Helpers;
using JalviBex.UI.AppFileControl.ViewModel;
using StockIconId = JalviBex.UI.AppFileControl.Helpers.NativeMethods.StockIconId;
using StockIconOptions = JalviBex.UI.AppFileControl.Helpers.NativeMethods.StockIconOptions;

namespace JalviBex.UI.AppFileControl.View
{
    /// <summary>
    /// A value converter that resolves environment variables in paths to their
    /// values.
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    class ResolveEnvironmentVariablesConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var path = value as string;
            // Non-string input and empty strings both yield null rather than the input, so the
            // binding receives no value.
            if (path == null)
            {
                return null;
            }
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            return Environment.ExpandEnvironmentVariables(path);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }

    /// <summary>
    /// Icons used in the file and directory tree-view.
    /// </summary>
    public static class StockIcons
    {
        private static ImageSource _folder;
        private static ImageSource _folderSelected;
        private static ImageSource _file;
        private static ImageSource _fileSelected;
        private static ImageSource _drive;
        private static ImageSource _driveSelected;

        public static ImageSource Folder => GetOrCreateImage(ref _folder, StockIconId.Folder);

        public static ImageSource FolderSelected => GetOrCreateImage(ref _folderSelected, StockIconId.Folder, StockIconOptions.Selected);

        public static ImageSource File => GetOrCreateImage(ref _file, StockIconId.DocumentNotAssociated);

        public static ImageSource FileSelected => GetOrCreateImage(ref _fileSelected, StockIconId.DocumentNotAssociated, StockIconOptions.Selected);

        public static ImageSource Drive => GetOrCreateImage(ref _drive, StockIconId.DriveFixed);

        public static ImageSource DriveSelected => GetOrCreateImage(ref _driveSelected, StockIconId.DriveFixed, StockIconOptions.Selected);

        /// <summary>
        /// The field is passed by ref so the created image is stored in the caller's own cache
        /// slot; after the first call for a given icon, later calls return the same instance.
        /// </summary>
        private static ImageSource GetOrCreateImage(ref ImageSource imageSource, StockIconId iconId, StockIconOptions options = StockIconOptions.None)
        {
            if (imageSource == null)
            {
                imageSource = CreateImage(iconId, options);
            }
            return imageSource;
        }

        private static ImageSource CreateImage(StockIconId iconId, StockIconOptions flags)
        {
            // Handle asks the shell to return an icon handle in the info structure, and Small
            // selects the small icon size; the caller's flags, such as Selected, are combined with
            // these.
            var iconHandle = GetIcon(iconId, flags | StockIconOptions.Handle | StockIconOptions.Small);
            try
            {
                var bitmap = Imaging.CreateBitmapSourceFromHIcon(iconHandle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                // PERF: Freeze bitmap for faster access.
                // (Eliminates thread handling overhead during multithreaded access.
                //  Expected hit ratio of these images is extremly high.)
                bitmap.Freeze();

                return bitmap;
            }
            finally
            {
                // The native icon handle is released here even if bitmap creation throws, since
                // only the BitmapSource is kept.
                NativeMethods.DestroyIcon(iconHandle);
            }
        }

        private static IntPtr GetIcon(StockIconId iconId, StockIconOptions flags)
        {
            var info = new NativeMethods.StockIconInfo
            {
                StuctureSize = (uint)Marshal.SizeOf<NativeMethods.StockIconInfo>()
            };
            var ret = NativeMethods.SHGetStockIconInfo(iconId, flags, ref info);
            // A negative HRESULT means failure and is turned into a COMException carrying that
            // code; zero or positive values are treated as success.
            if (ret < 0)
            {
                throw new COMException("SHGetStockIconInfo failed", ret);
            }
            return info.Handle;
        }
    }

    /// <summary>
    /// Determine padding depending on the width.
    /// Left side padding is width + ExtraLeftPadding(45) + ExtraPadding(5).
    /// Right side padding is 0.
    /// Top and bottom spacing is constant (ExtraPadding(5)).
    /// </summary>
    [ValueConversion(typeof(double), typeof(Thickness))]
    class WidthToPaddingConverter : IValueConverter
    {

        private const double ExtraLeftPadding = 45.0d;

        private const double ExtraPadding = 5.0d;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any null input or a target type other than Thickness gives UnsetValue, which makes
            // the binding fall back to its default.
            if (null == value || null == targetType || targetType != typeof(Thickness))
            {
                return DependencyProperty.UnsetValue;
            }

            // The bound value must be a boxed double or the unboxing cast throws. Example: a width
            // of 20 gives a left padding of 45 + 5 + 20 = 70 and a Thickness of (70, 5, 0, 5).
            double leftPadding = ExtraLeftPadding + ExtraPadding + (double)value;
            return new Thickness(leftPadding, ExtraPadding, 0, ExtraPadding);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
