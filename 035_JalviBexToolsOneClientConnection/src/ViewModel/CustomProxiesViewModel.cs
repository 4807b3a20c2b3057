/*
 * Backs the wizard page for entering proxy servers: address, port and optional credentials. Each
 * setter calls UpdateProxy, which rebuilds the candidate _proxy URI from all the fields,
 * re-queries both commands and re-raises Address so validation runs again. The add command stores
 * _proxy in the shared Data, and the list is rebuilt from the CustomProxiesChanged event. The
 * password is kept as a SecureString and decrypted only when the URI is built.
 */
using JalviBex.Tools.OneClient.ConnectionChecker.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using static JalviBex.Tools.OneClient.ConnectionChecker.LocalizationHelper;

namespace JalviBex.Tools.OneClient.ConnectionChecker.ViewModel
{
    class CustomProxiesViewModel : NotifyPropertyChangedBase, IWizardPage, IDataErrorInfo
    {
        readonly Data _data;
        SelectableViewModel<Uri>[] _customProxies;
        string _address;
        string _port;
        string _userName;
        /// <summary>
        /// The password is held through the Encrypt/Decrypt extensions, never as a plain string
        /// field.
        /// </summary>
        System.Security.SecureString _password;
        Uri _proxy;
        bool _requiresAuthentication;

        public CustomProxiesViewModel(Data data)
        {
            _data = data;
            UpdateCustomProxies();
            _data.CustomProxiesChanged += (sender, eventArgs) => UpdateCustomProxies();
            AddProxyCommand = new NamedCommand("ConnectionChecker.CustomProxiesPage.AddProxyButton", CanAddProxy, AddProxy);
            RemoveProxiesCommand = new NamedCommand("ConnectionChecker.CustomProxiesPage.RemoveSelectedProxiesButton", CanRemoveProxies, RemoveProxies);
        }

        public NamedCommand AddProxyCommand { get; }

        bool CanAddProxy()
        {
            // Duplicates are detected by Uri equality on the full built URI, so the same host with
            // different credentials or port counts as a different proxy.
            return _proxy != null && !_data.CustomProxies.Contains(_proxy);
        }

        void AddProxy()
        {
            if (CanAddProxy())
            {
                _data.AddCustomProxy(_proxy);
                // Clearing each field below runs UpdateProxy again, which rebuilds _proxy from the
                // now-empty fields and refreshes the commands.
                _proxy = null;
                Address = null;
                Port = null;
                UserName = null;
                Password = null;
            }
        }

        public NamedCommand RemoveProxiesCommand { get; }

        bool CanRemoveProxies()
        {
            return CustomProxies.Any(p => p.IsSelected);
        }

        void RemoveProxies()
        {
            // The selection is copied to an array before removal, because every removal can
            // replace CustomProxies through the change event.
            foreach (var proxy in CustomProxies.Where(p => p.IsSelected).Select(p => p.Value).ToArray())
            {
                _data.RemoveCustomProxy(proxy);
            }
            // Re-raising Address re-runs validation, so a "proxy already exists" error clears once
            // that proxy is removed.
            RaisePropertyChanged(nameof(Address));
        }

        public SelectableViewModel<Uri>[] CustomProxies
        {
            get => _customProxies;
            set => Set(ref _customProxies, value);
        }

        /// <summary>
        /// Each rebuild creates fresh wrappers, so selections do not survive a list change.
        /// </summary>
        void UpdateCustomProxies() => CustomProxies = _data.CustomProxies.Select(p => new SelectableViewModel<Uri>(p)).ToArray();

        public string Address
        {
            get => _address;
            set
            {
                _address = value;
                UpdateProxy();
                RaisePropertyChanged(nameof(Address));
            }
        }

        public string Port
        {
            get => _port;
            set
            {
                // Only empty text or a number that fits a ushort (0–65535) is stored. For "70000"
                // or "abc" the old value stays, but PropertyChanged still fires, so the bound box
                // snaps back to the stored port.
                if (string.IsNullOrEmpty(value) || ushort.TryParse(value, out var _))
                {
                    _port = value;
                    UpdateProxy();
                }
                RaisePropertyChanged(nameof(Port));
            }
        }

        public string UserName
        {
            get => _userName;
            set
            {
                _userName = value;
                UpdateProxy();
                RaisePropertyChanged(nameof(UserName));
            }
        }

        public string Password
        {
            // The getter is private, so the clear password is readable only inside this class and
            // is never bound back to the view.
            private get => _password?.Decrypt();
            set
            {
                _password = value != null ? value.Encrypt() : null;
                UpdateProxy();
                // UserName is also raised because its validation depends on whether a password is
                // set.
                RaisePropertyChanged(nameof(UserName));
                RaisePropertyChanged(nameof(Password));
            }
        }

        /// <summary>
        /// Rebuilds _proxy from scratch. It is set only when the address is non-empty, its host
        /// part (after CutAddressScheme removes the scheme) is a recognised host name, and the text
        /// parses as a URI. Otherwise it stays null.
        /// </summary>
        void UpdateProxy()
        {
            _proxy = null;
            if (!string.IsNullOrEmpty(Address)
                && Uri.CheckHostName(UriHelper.CutAddressScheme(Address, out _)) != UriHostNameType.Unknown
                && Address.TryCreateUri(out var uri))
            {
                var builder = new UriBuilder(uri);
                if (!string.IsNullOrEmpty(UserName))
                {
                    // Escaping keeps characters such as '@' or ':' in the credentials from
                    // breaking the URI authority; for example "a@b" becomes "a%40b".
                    builder.UserName = Uri.EscapeDataString(UserName);
                    // A password is added only with a user name, because the URI cannot carry a
                    // password alone.
                    if (!string.IsNullOrEmpty(Password))
                    {
                        builder.Password = Uri.EscapeDataString(Password);
                    }
                }
                // An empty port leaves the port parsed from the address untouched.
                if (ushort.TryParse(Port, out var port))
                {
                    builder.Port = port;
                }
                // Reading builder.Uri can throw for a combination that does not form a valid URI.
                // The exception is swallowed and _proxy stays null, which the indexer reports as
                // an invalid address.
                try
                {
                    _proxy = builder.Uri;
                }
                catch { }
            }

            // With an empty address there is no error to show, so validation is not re-triggered.
            if (!string.IsNullOrEmpty(Address))
            {
                RaisePropertyChanged(nameof(Address));
            }
            AddProxyCommand.Command.RaiseCanExecuteChanged();
            RemoveProxiesCommand.Command.RaiseCanExecuteChanged();
        }

        public bool RequiresAuthentication
        {
            get => _requiresAuthentication;
            set
            {
                Set(ref _requiresAuthentication, value);
                if (!RequiresAuthentication)
                {
                    // The assignment runs right to left: UserName is cleared first, then Password,
                    // and each triggers UpdateProxy.
                    Password = UserName = null;
                }
            }
        }

        #region IWizardPage Members

        public bool CanGoNext => true;

        public bool CanSkip => false;

        public IEnumerable<NamedCommand> Commands
        {
            get
            {
                yield return AddProxyCommand;
                yield return RemoveProxiesCommand;
            }
        }

        #endregion

        #region IDataErrorInfo Members

        public string Error => throw new NotImplementedException();

        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    // An address is an error when no proxy could be built from it, or when the
                    // built proxy already exists.
                    case nameof(Address):
                        if (_proxy == null && !string.IsNullOrEmpty(Address))
                        {
                            return GetLocalization("ConnectionChecker.CustomProxiesPage.InvalidAddress");
                        }
                        if (_proxy != null && _data.CustomProxies.Contains(_proxy))
                        {
                            return GetLocalization("ConnectionChecker.CustomProxiesPage.ProxyAlreadyExists");
                        }
                        break;
                    case nameof(UserName):
                        // A password without a user name is reported on the user-name field, since
                        // UpdateProxy would drop that password.
                        if (string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password))
                        {
                            return GetLocalization("ConnectionChecker.CustomProxiesPage.EmptyUserName");
                        }
                        break;
                }
                return null;
            }
        }

        #endregion
    }
}
