/*
 * Code-behind for a window that shows an infection's file location and offers to remove it: button
 * clicks and window closing are passed to the view model, which ends the application with an exit
 * code.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace JalviBex.ActionOnInfectionUI
{
    /// <summary>
    ///     Interaction logic for RemoveMainWindowView.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    public partial class RemoveMainWindowView : Window
    {
        public RemoveMainWindowView(ProgramOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            InitializeComponent();
            DataContext = new RemoveMainWindowViewModel(options);
        }

        private void OnRemove(object sender, RoutedEventArgs e) =>
            ((RemoveMainWindowViewModel) DataContext).SelectRemove();

        private void OnCancel(object sender, RoutedEventArgs e) =>
            ((RemoveMainWindowViewModel) DataContext).CancelSelection();

        /// <summary>
        /// Closing after Remove still calls CancelSelection, but only the first exit code is used,
        /// so Delete stands.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e) =>
            ((RemoveMainWindowViewModel) DataContext).CancelSelection();
    }
}
