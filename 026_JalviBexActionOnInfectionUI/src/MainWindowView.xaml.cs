/*
 * Code-behind for the action-selection window. The modify and cancel handlers and window closing
 * all forward to MainWindowViewModel. Closing the window by any means reports Cancel.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace JalviBex.ActionOnInfectionUI
{
    public partial class MainWindowView : Window
    {
        public MainWindowView(ProgramOptions options)
        {
            InitializeComponent();
            // The handlers cast DataContext back to this type, so it must not be replaced.
            DataContext = new MainWindowViewModel(options);
        }

        private void OnModifyAction(object sender, RoutedEventArgs e)
        {
            ((MainWindowViewModel)DataContext).SelectAction();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            ((MainWindowViewModel)DataContext).CancelSelection();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // user close the window without choose anything, clean up and exit
            ((MainWindowViewModel)DataContext).CancelSelection();
        }
    }
}
