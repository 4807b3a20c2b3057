using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using JalviBex.Api;

namespace JalviBex.Tools.OneClient.ConnectionChecker.View
{
    /// <summary>
    /// The wizard window; the pages are the view models of MainWindowViewModel.Pages.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow(ISettings settings, Task serviceInstallTask)
        {
            InitializeComponent();
            DataContext = new ViewModel.MainWindowViewModel(new Model.Data(settings), Close, serviceInstallTask);
        }

        /// <summary>
        /// PasswordBox.Password cannot be bound, so it is handed to the page here.
        /// </summary>
        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = (PasswordBox)sender;
            if (passwordBox.DataContext is ViewModel.CustomProxiesViewModel customProxies)
            {
                customProxies.Password = passwordBox.Password;
            }
        }
    }
}
