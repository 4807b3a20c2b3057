using System.Windows;
using JalviBex.UI.AppFileControl.ViewModel;

namespace JalviBex.UI.AppFileControl.View
{
    /// <summary>
    /// Interaction logic for ProgressDialogView.xaml
    /// </summary>
    public sealed partial class ProgressDialogView
    {
        public ProgressDialogView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The batch starts once the dialog is shown, so its completion can close the dialog.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ProgressDialogViewModel)?.Start();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
