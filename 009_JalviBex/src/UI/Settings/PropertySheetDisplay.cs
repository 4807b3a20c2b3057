/*
 * Declares the native comctl32 PropertySheet function, which displays a property sheet described
 * by a PropSheetHeader passed by reference. The library is loaded only from System32.
 */
using System.Windows;
using System.Windows.Automation;
using System.Runtime.InteropServices;

namespace JalviBex.UI.Settings
{
    class PropertySheetDisplay
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass", Justification = "Microsoft XP-style propertysheet API.")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("comctl32.dll")]
        public static extern int PropertySheet([In, MarshalAs(UnmanagedType.Struct)] ref PropSheetHeader psh);
    }
}
