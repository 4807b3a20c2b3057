using System.Windows;
using JalviBex.Api;

namespace JalviBex.NetworkIsolationUI {
    public partial class MainWindow : Window {
        public MainWindow(ISettings systemSettings) {
            // Set before InitializeComponent so the Message binding has its source when the XAML
            // loads.
            DataContext = new MainViewModel(systemSettings);
            InitializeComponent();
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e) {
            Close();
        }
    }
}
