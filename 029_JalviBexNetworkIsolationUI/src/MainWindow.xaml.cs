using System;
using System.Windows;
using JalviBex.Api;

namespace JalviBex.NetworkIsolationUI {
    public partial class MainWindow : Window, IDisposable {
        public MainWindow(ISettings systemSettings) {
            // Set before InitializeComponent so the Message binding has its source when the XAML
            // loads.
            DataContext = new MainViewModel(systemSettings);
            InitializeComponent();
        }

        /// <summary>
        /// Called by App.Dispose; releases the view model and its setting subscriptions.
        /// </summary>
        public void Dispose() => (DataContext as IDisposable)?.Dispose();

        private void CloseButtonClick(object sender, RoutedEventArgs e) {
            Close();
        }
    }
}
