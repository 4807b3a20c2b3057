/*
 * Backs a sender-list settings view: it loads the current senders into an observable list and
 * exposes add and remove commands. Each change first builds a copy of the list with the edit
 * applied and passes only the user's own entries to the updater. Only after that save succeeds is
 * the visible list changed. If the save fails, the error is logged and reported with a localized
 * message, and the list stays as it was.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using JalviBex.EmailScanningSettings.UI.Model;
using JalviBex.Wpf.Commands;
using NLog;

namespace JalviBex.EmailScanningSettings.UI.ViewModel
{
    internal class SenderListSettingsViewModel: INotifyPropertyChanged, ISenderListSettingsViewModel
    {
        private readonly IErrorReporter _errorReporter;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly IResourceLoader _resourceLoader;
        private readonly IEmailSenderListUpdater _senderListUpdater;
        private string _senderToAdd;

        public SenderListSettingsViewModel(
            IEmailSenderListProvider senderListProvider,
            IEmailSenderListUpdater senderListUpdater,
            IErrorReporter errorReporter,
            IResourceLoader resourceLoader)
        {
            Senders = new ObservableCollection<SenderItem>(senderListProvider.GetSenders());
            AddCommand = new RelayCommand(
                parameter => AddSender(PreprocessItem(parameter)),
                parameter => CanSenderBeAdded(PreprocessItem(parameter)));
            // The parameter is expected to be the selected list index.
            RemoveCommand = new RelayCommand(
                parameter => RemoveSender((int)parameter),
                parameter => CanSenderBeRemoved((int)parameter));
            _senderListUpdater = senderListUpdater;
            _errorReporter = errorReporter;
            _resourceLoader = resourceLoader;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string SenderToAdd
        {
            get => _senderToAdd;
            set
            {
                // The change event is raised only when the value actually differs.
                if (_senderToAdd != value)
                {
                    _senderToAdd = value;
                    RaisePropertyChanged("SenderToAdd");
                }
            }
        }

        public ObservableCollection<SenderItem> Senders { get; set; }

        public RelayCommand AddCommand { get; private set; }

        public RelayCommand RemoveCommand { get; private set; }

        /// <summary>
        /// Returns true only if the updater accepts the list. On an exception it returns false so
        /// that callers leave Senders unchanged, and the reported text is the localized prefix
        /// followed by the exception message.
        /// </summary>
        private bool TryChangeSendersSetting(string[] newSenders)
        {
            try
            {
                _senderListUpdater.SetSenders(newSenders);
                return true;
            }
            catch (Exception e)
            {
                _logger.Error(e);

                var message = _resourceLoader.LoadString("EmailScanningSettings.SaveError");

                _errorReporter.ReportError(message + e.Message);
                return false;
            }
        }

        private bool CanSenderBeAdded(string senderAddress) => !IsEmptyString(senderAddress);

        private void AddSender(string senderAddress)
        {
            var senderToAdd = new SenderItem(senderAddress, false);
            var newSendersList = Senders.ToList();
            newSendersList.Add(senderToAdd);

            // The save happens before the UI change, so the list never shows an entry that failed
            // to save. On success the input box is also cleared.
            if (TryChangeSendersSetting(ToCurrentUserSenders(newSendersList)))
            {
                Senders.Add(senderToAdd);
                SenderToAdd = "";
                _logger.Info("New sender added");
            }
        }

        private bool CanSenderBeRemoved(int selectedIndex)
        {
            // This disables removal when nothing is selected (index -1), when the index is out of
            // range, and for admin-set entries.
            return selectedIndex >= 0 &&
                   selectedIndex < Senders.Count &&
                   !Senders[selectedIndex].IsSetByAdmin;
        }

        private void RemoveSender(int selectedIndex)
        {
            var newSendersList = Senders.ToList();
            // The copy keeps the order of Senders, so the same index removes the same item in
            // both.
            newSendersList.RemoveAt(selectedIndex);

            if (TryChangeSendersSetting(ToCurrentUserSenders(newSendersList)))
            {
                var _ = Senders[selectedIndex];
                Senders.RemoveAt(selectedIndex);
                _logger.Info("Sender removed");
            }
        }

        private string[] ToCurrentUserSenders(IList<SenderItem> senders)
        {
            // Admin entries are dropped, so the updater receives only user masks; for example,
            // [admin A, user B, user C] becomes ["B", "C"].
            return senders
                .Where(sender => !sender.IsSetByAdmin)
                .Select(sender => sender.SenderAddressMask)
                .ToArray();
        }

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool IsEmptyString(string senderAddress)
        {
            // A whitespace-only address also counts as empty.
            return string.IsNullOrEmpty(senderAddress.Trim());
        }

        private string PreprocessItem(object item) => ((string)item).Trim();
    }
}
