using System.Windows;
using System.Windows.Controls;
using JalviBex.TurnOff.Models;

namespace JalviBex.TurnOff.Views
{
    /// <summary>
    /// The turn-off dialog over TurnOffModel; EntryPoint owns and disposes the model.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly TurnOffModel _model;

        internal MainWindow(TurnOffModel model)
        {
            _model = model;
            InitializeComponent();
            DataContext = model;
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            _model.Password = ((PasswordBox)sender).SecurePassword;
        }
    }
}
