/*
 * Code-behind for the exclude confirmation window. The Trust and Cancel handlers and window
 * closing all forward to ExcludeMainWindowViewModel, which reports the resulting ReturnCode.
 * Closing the window by any means counts as Cancel.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace JalviBex.ActionOnInfectionUI
{
    public partial class ExcludeMainWindowView : Window
    {
        public ExcludeMainWindowView(ProgramOptions options)
        {
            InitializeComponent();
            // The view model is built from the ProgramOptions that App passed in. The handlers
            // cast DataContext back to this type.
            DataContext = new ExcludeMainWindowViewModel(options);
        }

        private void OnTrust(object sender, RoutedEventArgs e)
        {
            ((ExcludeMainWindowViewModel)DataContext).SelectTrust();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            ((ExcludeMainWindowViewModel)DataContext).CancelSelection();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // user close the window without choose anything, clean up and exit
            ((ExcludeMainWindowViewModel)DataContext).CancelSelection();
        }
    }
}
