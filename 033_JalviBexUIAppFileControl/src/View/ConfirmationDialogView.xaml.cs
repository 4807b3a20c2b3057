using System.Windows;
using JalviBex.UI.AppFileControl.ViewModel;

namespace JalviBex.UI.AppFileControl.View
{
    /// <summary>
    /// Interaction logic for ConfirmationDialogView.xaml
    /// </summary>
    public sealed partial class ConfirmationDialogView
    {
        public ConfirmationDialogView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A PasswordBox cannot be bound, so each change hands its secure contents to the view
        /// model.
        /// </summary>
        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is ConfirmationDialogViewModel viewModel)
            {
                viewModel.InputPassword = passwordBox.SecurePassword;
            }
        }
    }
}
