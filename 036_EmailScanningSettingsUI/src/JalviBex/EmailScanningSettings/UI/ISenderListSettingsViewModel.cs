/*
 * Describes a view model for editing a sender list. It holds an observable collection of entries,
 * the text typed for the next sender, and commands that add and remove entries.
 */
using System.Collections.ObjectModel;
using JalviBex.Wpf.Commands;
using JalviBex.EmailScanningSettings.UI.Model;

namespace JalviBex.EmailScanningSettings.UI
{
    internal interface ISenderListSettingsViewModel
    {
        ObservableCollection<SenderItem> Senders { get; set; }
        string SenderToAdd { get; set; }
        RelayCommand AddCommand { get; }
        RelayCommand RemoveCommand { get; }
    }
}
