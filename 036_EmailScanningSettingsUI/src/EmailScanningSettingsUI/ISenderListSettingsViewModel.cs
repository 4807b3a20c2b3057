/*
 * Sender-list editor contract: add and remove commands, the sender text to add, and the bound
 * observable collection.
 */
using System.Collections.ObjectModel;
using EmailScanningSettingsUI.Model;

namespace EmailScanningSettingsUI
{
    interface ISenderListSettingsViewModel
    {
        RelayCommand AddCommand { get; }
        RelayCommand RemoveCommand { get; }
        string SenderToAdd { get; set; }
        ObservableCollection<SenderItem> Senders { get; set; }
    }
}
