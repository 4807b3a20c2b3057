// Hand-written interop declarations for the shell automation objects that ExplorerShell uses
// (Shell32 "Microsoft Shell Controls And Automation" and SHDocVw "Microsoft Internet Controls").
// They stand where COM references would generate them; the dotnet CLI cannot run COMReference.
// IDispatch members carry no DispId and are bound by name.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SHDocVw
{
    /// <summary>
    /// IShellWindows: the collection of open shell windows.
    /// </summary>
    [ComImport]
    [Guid("85CB6900-4D95-11CF-960C-0080C7F4EE85")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ShellWindows
    {
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object FindWindowSW([In, MarshalAs(UnmanagedType.Struct)] ref object loc,
            [In, MarshalAs(UnmanagedType.Struct)] ref object locRoot, [In] int swClass, out int hwnd, [In] int options);
    }
}

namespace Shell32
{
    /// <summary>
    /// Dispatch interface of the shell folder view.
    /// </summary>
    [ComImport]
    [Guid("E7A1AF80-4D96-11CF-960C-0080C7F4EE85")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IShellFolderViewDual
    {
        object Application
        {
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }
    }

    /// <summary>
    /// The shell folder view COM class; Marshal.GetTypedObjectForIUnknown wraps a view in it.
    /// </summary>
    [ComImport]
    [Guid("62112AA1-EBE4-11CF-A5FB-0020AFE7292D")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class ShellFolderView : IShellFolderViewDual
    {
        public virtual extern object Application
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }
    }

    /// <summary>
    /// Shell.Application automation interface that runs ShellExecute in the shell's process.
    /// </summary>
    [ComImport]
    [Guid("A4C6892C-3BA9-11D2-9DEA-00C04FB16162")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IShellDispatch2
    {
        void ShellExecute([In, MarshalAs(UnmanagedType.BStr)] string file,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object args,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object dir,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object operation,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object show);
    }
}
