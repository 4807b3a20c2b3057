/*
 * Backs one sender list in the settings window, loading items from a provider and adding or
 * removing entries through two commands. Each change builds the whole new list, saves only its
 * user-owned addresses through the updater via ThreadingHelper.ExecuteInNonUiThread, and touches
 * the observable collection only when that save reports success, so the display follows what was
 * stored. Items set by an admin are shown but are never written back and cannot be removed. Save
 * failures are logged and passed to the error reporter.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using NLog;
using System.ComponentModel;
using EmailScanningSettingsUI.Model;

namespace EmailScanningSettingsUI {
    internal class SenderListSettingsViewModel : INotifyPropertyChanged, ISenderListSettingsViewModel {
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly IErrorReporter _errorReporter;
        private readonly IEmailSenderListUpdater _senderListUpdater;
        private string _senderToAdd;

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public SenderListSettingsViewModel(IEmailSenderListProvider senderListProvider, IEmailSenderListUpdater senderListUpdater, IErrorReporter errorReporter) {
            Senders = new ObservableCollection<SenderItem>(senderListProvider.GetSenders());

            // AddCommand expects a string parameter and works on its trimmed form; RemoveCommand
            // casts its parameter to int, so it must be bound to the selected index.
            AddCommand = new RelayCommand(parameter => AddSender(PreprocessItem(parameter)), parameter => CanSenderBeAdded(PreprocessItem(parameter)));
            RemoveCommand = new RelayCommand(parameter => RemoveSender((int)parameter), parameter => CanSenderBeRemoved((int)parameter));

            _senderListUpdater = senderListUpdater;
            _errorReporter = errorReporter;
        }

        /// <summary>
        /// Change notification fires only when the value actually differs; the field is cleared
        /// after a successful add.
        /// </summary>
        public string SenderToAdd {
            get {
                return _senderToAdd;
            }
            set {
                if (_senderToAdd != value) {
                    _senderToAdd = value;
                    RaisePropertyChanged("SenderToAdd");
                }
            }
        }

        public ObservableCollection<SenderItem> Senders {
            get;
            set;
        }

        public RelayCommand AddCommand {
            get;
            private set;
        }

        public RelayCommand RemoveCommand {
            get;
            private set;
        }

        private bool TryChangeSendersSetting(string[] newSenders) {
            return ThreadingHelper.ExecuteInNonUiThread(() => { _senderListUpdater.SetSenders(newSenders); }, OnFailureToSaveSetting);
        }

        private bool CanSenderBeAdded(string senderAddress) {
            return !IsEmptyString(senderAddress);
        }

        private void AddSender(string senderAddress) {
            SenderItem newSender = new SenderItem(senderAddress, false);

            // A copy is changed and saved first, so a failed save leaves the displayed list
            // untouched.
            List<SenderItem> sendersWithNewOne = Senders.ToList();
            sendersWithNewOne.Add(newSender);

            if (TryChangeSendersSetting(ToCurrentUserSenders(sendersWithNewOne))) {
                Senders.Add(newSender);
                SenderToAdd = "";
                _logger.Info("New sender added");
            }
        }

        private bool CanSenderBeRemoved(int selectedIndex) {
            // A ListBox reports -1 with no selection, and with three items index 3 is also
            // rejected; admin-set entries are never removable.
            return selectedIndex >= 0 && selectedIndex < Senders.Count && !Senders[selectedIndex].IsSetByAdmin;
        }

        private void RemoveSender(int selectedIndex) {
            List<SenderItem> sendersWithNewOne = Senders.ToList();
            sendersWithNewOne.RemoveAt(selectedIndex);

            if (TryChangeSendersSetting(ToCurrentUserSenders(sendersWithNewOne))) {
                Senders.RemoveAt(selectedIndex);
                _logger.Info("Sender removed");
            }
        }

        /// <summary>
        /// Admin entries are dropped before saving, e.g. [admin a@x, user b@y] is stored as
        /// ["b@y"].
        /// </summary>
        private string[] ToCurrentUserSenders(IList<SenderItem> senders) {
            return senders.Where(sender => !sender.IsSetByAdmin).Select(sender => sender.SenderAddressMask).ToArray();
        }

        private void RaisePropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool IsEmptyString(string senderAddress) {
            return string.IsNullOrEmpty(senderAddress.Trim());
        }

        /// <summary>
        /// The command parameter must be a string for this cast.
        /// </summary>
        private string PreprocessItem(object item) {
            string inputString = (string)item;
            return inputString.Trim();
        }

        /// <summary>
        /// The exception text is shown to the user after a fixed prefix, and the full exception
        /// goes to the log.
        /// </summary>
        private void OnFailureToSaveSetting(Exception exception) {
            _logger.Error(exception);
            _errorReporter.ReportError("Failed to save setting: " + exception.Message);
        }
    }
}
