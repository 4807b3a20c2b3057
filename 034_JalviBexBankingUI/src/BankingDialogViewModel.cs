using System.ComponentModel;

namespace JalviBex.BankingUI
{
    /// <summary>
    /// Data context of each BankingDialog. ExpandCount is shared by every dialog of the process,
    /// so only the first three slide-downs auto-expand.
    /// </summary>
    public class BankingDialogViewModel : INotifyPropertyChanged
    {
        private bool _remoteAccessMode;

        public static int ExpandCount { get; set; }

        /// <summary>
        /// Shows the remote-access warning grid of the dialog while set.
        /// </summary>
        public bool RemoteAccessMode
        {
            get { return _remoteAccessMode; }
            set
            {
                _remoteAccessMode = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RemoteAccessMode"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
