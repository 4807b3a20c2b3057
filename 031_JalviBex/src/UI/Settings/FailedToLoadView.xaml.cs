/*
 * Code-behind for the fallback control that SettingsPluginView shows when its data context cannot
 * be created.
 */
using System.Runtime.InteropServices;
using System.Windows.Controls;

namespace JalviBex.UI.Settings
{
    [ComVisible(false)]
    public partial class FailedToLoadView : UserControl
    {
        public FailedToLoadView()
        {
            InitializeComponent();
        }
    }
}
