/*
 * Placeholder content built from its XAML alone, shown by MainWindow while the main view and its
 * plugins are being created.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using System.Windows.Markup;

namespace JalviBex.Settings.UI
{
    /// <summary>
    /// Interaction logic for SplashView.xaml
    /// </summary>
    public partial class SplashView : UserControl, IComponentConnector
    {
        public SplashView()
        {
            InitializeComponent();
        }
    }
}
