/*
 * Hosts the About window. The constructor gives it a data context bound to this window, so
 * resource lookups resolve against its resources, and OnClosed disposes that context. Once content
 * is rendered, the displayed text is copied into the automation help text. The help command opens
 * help through the first merged resource dictionary of the matching type.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using JalviBex.Tools;
using JalviBex.Latebound;

using NLog;

namespace JalviBex.About
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = new AboutDataContext(this);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Unsubscribes from the product id setting and releases the settings instance.
            (DataContext as IDisposable)?.Dispose();
            base.OnClosed(e);
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // This runs after rendering, so the bound text blocks already hold their values when
            // concatenated.
            string helpText = _productName.Text + _productVersion.Text + ", " + _copyrightText.Text + _componentVersion.Text;
            AutomationProperties.SetHelpText(this, helpText);
        }

        private void HelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // If no merged dictionary has exactly this type, or its manager is null, the help
            // command does nothing.
            foreach (var resource in Resources.MergedDictionaries)
            {
                if (resource.GetType() == typeof(JalviBex.Latebound.Resources))
                {
                    var r = resource as JalviBex.Latebound.Resources;
                    if (r == null)
                    {
                        return;
                    }

                    var manager = r.Manager;
                    if (manager == null)
                    {
                        return;
                    }

                    manager.ShowHelp();
                    return;
                }
            }
        }
    }
}
