/*
 * Drives a confirmation dialog with a title, up to three text blocks, a severity, OK and optional
 * Cancel actions, and an optional password check. OK raises Confirmed unless a password is
 * required and CheckPassword rejects the entered SecureString; in that case ErrorVisibility turns
 * Visible and the OK command reports it cannot execute. Setting InputPassword hides the error
 * again, so entering a new password re-enables OK. Cancel raises Cancelled and is only executable
 * when the dialog was built as cancellable.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using JalviBex.Wpf.Commands;
using System.Security;
using System.Runtime.InteropServices;

namespace JalviBex.UI.AppFileControl.ViewModel
{
    class ConfirmationDialogViewModel : INotifyPropertyChanged
    {
        private readonly IResourceLoader _resourceLoader;
        private readonly IConfirmationPassword _password;

        private SecureString _inputPassword;
        private Visibility _passwordErrorVisibility;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The events start with an empty handler, so they can be raised without a null check even
        /// when nobody subscribed.
        /// </summary>
        public event Action Confirmed = delegate { };
        public event Action Cancelled = delegate { };

        public ConfirmationDialogViewModel(IResourceLoader resourceLoader,
            bool isCancellable,
            ConfirmationSeverity severity,
            string title,
            string upperText,
            string itemText = "",
            string lowerText = "",
            IConfirmationPassword password = null)
        {
            _resourceLoader = resourceLoader;

            _password = password;
            Severity = severity;
            Title = title;
            UpperText = upperText;
            ItemText = itemText;
            LowerText = lowerText;
            IsCancellable = isCancellable;

            // OK stays disabled while the password error is shown; its availability depends only
            // on ErrorVisibility.
            OkCommand = new RelayCommand(_ => OnOkCommand(), _ => ErrorVisibility != Visibility.Visible);
            CancelCommand = new RelayCommand(_ => OnCancelCommand(), _ => IsCancellable);

            ErrorVisibility = Visibility.Hidden;
            // Without a password object, or when it reports no password, both password texts are
            // empty strings.
            if (HasPassword)
            {
                PasswordWrongMessage = _password.WrongPaswordText;
                PasswordTitle = _password.Title;
            }
            else
            {
                PasswordWrongMessage = string.Empty;
                PasswordTitle = string.Empty;
            }
        }
        private void SetError()
        {
            ErrorVisibility = Visibility.Visible;
        }

        private void UnsetError()
        {
            ErrorVisibility = Visibility.Hidden;
        }

        public Visibility ErrorVisibility
        {
            get => _passwordErrorVisibility;
            // The setter raises PropertyChanged on every assignment, even when the value is
            // unchanged.
            private set
            {
                _passwordErrorVisibility = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ErrorVisibility)));
            }
        }

        /// <summary>
        /// Both a password object and its own HasPassword flag are needed; otherwise OK confirms
        /// without any check.
        /// </summary>
        public bool HasPassword => _password != null && _password.HasPassword;

        public string PasswordWrongMessage { get; }

        public string PasswordTitle { get; }

        public SecureString InputPassword
        {
            set
            {
                _inputPassword = value;
                UnsetError();
            }
        }

        public string Title { get; }

        public string UpperText { get; }

        public string ItemText { get; }

        public bool IsItemTextAvailable => !string.IsNullOrEmpty(ItemText);

        public string LowerText { get; }

        public bool IsLowerTextAvailable => !string.IsNullOrEmpty(LowerText);

        public ConfirmationSeverity Severity { get; }

        public bool IsCancellable { get; }

        public string OkActionText
        {
            get
            {
                // A cancellable dialog labels OK with the Yes resource string, otherwise with the
                // Ok string.
                if (IsCancellable)
                {
                    return _resourceLoader.LoadString("AppFileControl.DialogButton.Yes");
                }
                return _resourceLoader.LoadString("AppFileControl.DialogButton.Ok");
            }
        }

        public ICommand OkCommand { get; }

        public ICommand CancelCommand { get; }

        private void OnOkCommand()
        {
            // If no password was entered, an empty string is checked.
            if (HasPassword && 
                !_password.CheckPassword(SecureStringToString(_inputPassword)))
            {
                SetError();
                return;
            }
            UnsetError();
            Confirmed();
        }

        private void OnCancelCommand()
        {
            UnsetError();
            Cancelled();
        }

        /// <summary>
        /// Converts to a managed string by going through a BSTR: null gives an empty string, and
        /// the BSTR copy is zeroed and freed in the finally block once the managed string has been
        /// created.
        /// </summary>
        public static string SecureStringToString(SecureString value)
        {
            if (value == null)
            {
                return "";
            }

            IntPtr valuePtr = IntPtr.Zero;
            try
            {
                valuePtr = Marshal.SecureStringToBSTR(value);
                return Marshal.PtrToStringBSTR(valuePtr);
            }
            finally
            {
                Marshal.ZeroFreeBSTR(valuePtr);
            }
        }
    }
}
