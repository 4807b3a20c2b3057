using System;
using System.Windows;
using System.Windows.Forms;

namespace JalviBex.UI.AppFileControl.Helpers
{
    /// <summary>
    /// The Windows Forms folder picker, owned by a WPF window.
    /// </summary>
    internal class OpenFolderDialog
    {
        private readonly Window _owner;

        public OpenFolderDialog(Window owner)
        {
            _owner = owner;
        }

        public bool RequestFolderPath(out string path)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                var result = dialog.ShowDialog(new OwnerWindow(_owner.GetHandle()));
                path = dialog.SelectedPath;
                return result == DialogResult.OK;
            }
        }

        private sealed class OwnerWindow : IWin32Window
        {
            public OwnerWindow(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; }
        }
    }
}
