using System;
using System.Windows;
using System.Windows.Controls;

namespace JalviBex.TellaVex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // The view model gets this window for resource lookups. It is disposed in OnClosed.
            this.DataContext = new MainViewModel(this);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Window is manually activated so it must appear
            // topmost was to cooperate with UAC.
            var w = sender as Window;
            if (w != null)
            {
                // Topmost is set on the first deactivation and never cleared here, so the window
                // stays above the others afterwards.
                w.Topmost = true;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // save memory and resouces. The dispose is enough since
            // this instance will not be shown again
            if (this.DataContext is IDisposable)
            {
                ((IDisposable)this.DataContext).Dispose();
                // Cleared so bindings no longer point at the disposed view model.
                this.DataContext = null;
            }
            base.OnClosed(e);
        }
    }
}
