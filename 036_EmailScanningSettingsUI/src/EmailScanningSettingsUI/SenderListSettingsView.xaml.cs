/*
 * Code-behind for the sender list control that handles a copy command by putting the selected
 * sender's address mask on the clipboard.
 */
using System.Windows.Controls;
using System.Windows.Input;
using JalviBex.EmailScanningSettings.UI.Model;

namespace EmailScanningSettingsUI {
    /// <summary>
    /// Interaction logic for SenderListSettingsView.xaml
    /// </summary>
    public partial class SenderListSettingsView : UserControl {
        public SenderListSettingsView() {
            InitializeComponent();
        }

        /// <summary>
        /// The command sender is cast to ListBox, so the binding must sit on the list itself; with
        /// no selection nothing is copied.
        /// </summary>
        private void CopySenderExecuted(object sender, ExecutedRoutedEventArgs e) {
            ListBox parent = (ListBox)sender;
            SenderItem selectedSender = (SenderItem)parent.SelectedValue;

            if (selectedSender != null) {
                System.Windows.Clipboard.SetText(selectedSender.SenderAddressMask);
            }
        }

        /// <summary>
        /// Always enabled, because the executed handler already skips the empty-selection case.
        /// </summary>
        private void CanExecuteCopySender(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }
    }
}
