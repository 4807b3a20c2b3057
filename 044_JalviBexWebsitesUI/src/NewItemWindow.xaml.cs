/*
 * Provides the dialog for typing a website address and the main window's view model that drives
 * it. The commands receive the list selection as an ICollection of Site items. They open
 * NewItemWindow or RemoveItemsWindow as modal dialogs owned by the main window, and on
 * confirmation add or remove sites in BrowsingProtectionModel before re-sorting the main window.
 * NewItemWindowViewModel checks the typed text by parsing it as an absolute URI and hands host
 * plus path back through the window's Result property. Punycode converts host names between
 * Unicode and ASCII: sites are stored in decoded form and encoded again before being opened in a
 * browser.
 */
using JalviBex.Tools;
using JalviBex.Wpf.Commands;
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Media;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace JalviBex.WebsitesUI
{  
    /// <summary>
    /// Interaction logic for NewItemWindow.xaml
    /// </summary>
    public partial class NewItemWindow : Window, IComponentConnector
    {
        /// <summary>
        /// The view model receives this window so its close command can later set Result and
        /// DialogResult on it; allowed picks the list the entry belongs to and prefill is the
        /// starting text.
        /// </summary>
        public NewItemWindow(bool allowed, string prefill)
        {
            InitializeComponent();
            DataContext = new NewItemWindowViewModel(this, allowed, prefill);
        }
        
        // Move caret the the end of the text so that the end of the
        // URL is visible.
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            AddressInput.CaretIndex = AddressInput.Text.Length;
        }
    }

    public class ProgramOptions
    {            
        /// <summary>
        /// Each argument is logged, then the first one starting with /Allow= in any letter case
        /// supplies Allow. For example "/allow=example.com" gives "example.com".
        /// </summary>
        public ProgramOptions(string[] args)
        {            
            // string.Join throws on a null array; Main always passes one.
            _logger.Info(string.Join(" ", args));

            if (args != null && args.Length > 0)
            {
                // When arguments exist but none matches, FirstOrDefault yields null, so Allow
                // becomes null rather than keeping its initial "".
                Allow = args.Where(arg => arg.StartsWith(AllowParam, StringComparison.OrdinalIgnoreCase))
                            .Select(str => str.Substring(AllowParam.Length))
                            .FirstOrDefault();
            }
        }

        /// <summary>
        /// Stays "" only when args are empty.
        /// </summary>
        public string Allow { get; } = "";

        /// <summary>
        /// Matched case-insensitively, and exactly this many characters are cut from the front to
        /// leave the value.
        /// </summary>
        private const string AllowParam = "/Allow=";

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    }

    /// <summary>
    /// Both methods share one IdnMapping. On ArgumentException they log at debug level and return
    /// the input unchanged, so callers get a string back in every case.
    /// </summary>
    class Punycode
    {
        /// <summary>
        /// Unicode host to ASCII form, for example "bücher.example" becomes
        /// "xn--bcher-kva.example".
        /// </summary>
        public static string Encode(string url)
        {
            try
            {
                return _idnMapping.GetAscii(url);
            }
            catch (ArgumentException)
            {
                _logger.Debug("Punycode encode failed for " + url);
            }
            return url;
        }

        /// <summary>
        /// The reverse of Encode, turning ASCII "xn--" labels back into Unicode for storage and
        /// display.
        /// </summary>
        public static string Decode(string url)
        {
            try
            {
                return _idnMapping.GetUnicode(url);
            }
            catch (ArgumentException)
            {
                _logger.Debug("Punycode decode failed for " + url);
            }
            return url;
        }

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private static IdnMapping _idnMapping = new IdnMapping();
    }

    class MainWindowViewModel
    {
        public BrowsingProtectionModel BrowsingProtectionSettings { get; private set; }
        /// <summary>
        /// NewItemCommand's can-execute predicate reads IsCommonSitesReadOnly, so it is re-queried
        /// whenever that property changes.
        /// </summary>
        public MainWindowViewModel(Api.ISettings systemSettings, Api.ISettings userSettings, MainWindow mainWindow)
        {
            BrowsingProtectionSettings = new BrowsingProtectionModel(systemSettings, userSettings);
            BrowsingProtectionSettings.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == "IsCommonSitesReadOnly")
                    _newItemCommand.RaiseCanExecuteChanged();
            };
            _mainWindow = mainWindow;
        }

        /// <summary>
        /// Created once on first access. It runs on the first Site in the selection and is enabled
        /// only when exactly one item is selected and that item is not read-only.
        /// </summary>
        public ICommand EditItemCommand
        {
            get
            {
                _editItemCommand = _editItemCommand ??
                    new RelayCommand((parameter) =>
                    {
                        if (parameter is ICollection && (parameter as ICollection)
                                                        .OfType<BrowsingProtectionModel.Site>()
                                                        .FirstOrDefault() is BrowsingProtectionModel.Site site)
                        {
                            // The dialog is prefilled with the site's current URL and keeps its
                            // allowed flag, so an edit cannot move a site between lists.
                            _newItemWindow = new NewItemWindow(site.Allowed, site.Url)
                            {
                                Owner = _mainWindow,
                                ShowInTaskbar = false
                            };
                            if (_newItemWindow.ShowDialog() == true)
                            {
                                var updatedUrl = Punycode.Decode(_newItemWindow.Result);
                                // The result is decoded before comparing. An unchanged address, or
                                // one that differs only in letter case, changes nothing.
                                if (!string.Equals(updatedUrl, site.Url, StringComparison.OrdinalIgnoreCase))
                                {
                                    // The edit is done as an add of the new address followed by
                                    // removal of the old one; an empty result only removes the
                                    // site.
                                    if (!string.IsNullOrEmpty(updatedUrl))
                                    {
                                        _logger.Debug($"Adding website: {updatedUrl}, allowed: {site.Allowed}");
                                        BrowsingProtectionSettings.AddSite(updatedUrl, site.Allowed);
                                    }
                                    _logger.Debug($"Removing website: {site.Url}, allowed: {site.Allowed}");
                                    BrowsingProtectionSettings.RemoveSites(new List<BrowsingProtectionModel.Site>() { site });
                                    _mainWindow.Sort();
                                }
                            }
                        }
                    },
                (parameter) => parameter is ICollection && (parameter as ICollection)?.Count == 1 && !(parameter as ICollection).Cast<BrowsingProtectionModel.Site>().First().IsReadOnly);
                return _editItemCommand;
            }
        }

        public ICommand NewItemCommand
        {
            get
            {
                // The parameter must be a bool giving the target list; any other parameter is
                // ignored. The command stays enabled only while common sites are not read-only.
                _newItemCommand = _newItemCommand ??
                    new RelayCommand((parameter) =>
                    {                        
                        if (parameter is bool isAllowed)
                        {                            
                            ShowNewItemDialog(isAllowed);
                        }
                    },
                (parameter) => !BrowsingProtectionSettings.IsCommonSitesReadOnly);
                return _newItemCommand;
            }
        }
        
        /// <summary>
        /// Any dialog still held in _newItemWindow is closed first. The field is cleared afterwards
        /// whether or not the user confirmed.
        /// </summary>
        public void ShowNewItemDialog(bool allowed, string prefill = "")
        {
            _newItemWindow?.Close();
            _newItemWindow = new NewItemWindow(allowed, prefill)
            {
                Owner = _mainWindow,
                ShowInTaskbar = false
            };
            
            if (_newItemWindow.ShowDialog() == true)
            {
                var url = _newItemWindow.Result;
                if (!string.IsNullOrEmpty(url))
                {
                    // Stored in decoded Unicode form, the same form the edit command compares
                    // against.
                    url = Punycode.Decode(url);
                    _logger.Debug($"Adding website: {url}, allowed: {allowed}");                    
                    BrowsingProtectionSettings.AddSite(url, allowed);
                    _mainWindow.Sort();                    
                }
            }
            _newItemWindow = null;
        }

        public ICommand RemoveItemsCommand
        {
            get
            {
                // Read-only sites are filtered out of the selection. Confirmation is asked only
                // when more than one site remains, so a single site is removed at once.
                // Can-execute needs a non-empty selection with no read-only items.
                _removeItemsCommand = _removeItemsCommand ??
                    new RelayCommand((parameter) =>
                    {
                        if (parameter is ICollection && (parameter as ICollection)
                                                        .Cast<BrowsingProtectionModel.Site>()
                                                        .Where(x => !x.IsReadOnly)
                                                        .ToList() is List<BrowsingProtectionModel.Site> sites)
                        {
                            if (sites.Count > 1)
                            {
                                _removeItemsWindow = new RemoveItemsWindow(sites.Count)
                                {
                                    Owner = _mainWindow,
                                    ShowInTaskbar = false
                                };
                                var dialogresult = _removeItemsWindow.ShowDialog();
                                // The field is cleared before the result is checked, so it is
                                // reset even when the user cancels.
                                _removeItemsWindow = null;
                                if (dialogresult != true)
                                {
                                    return;
                                }
                            }
                            foreach (BrowsingProtectionModel.Site site in sites)
                            {
                                _logger.Debug($"Removing website: {site.Url}, allowed: {site.Allowed}");
                            }
                            BrowsingProtectionSettings.RemoveSites(sites);                            
                            _mainWindow.Sort();
                        }
                    },
                (parameter) => parameter is ICollection && (parameter as ICollection).Count > 0 &&
                               (parameter as ICollection).Cast<BrowsingProtectionModel.Site>().All(x => !x.IsReadOnly));
                return _removeItemsCommand;
            }
        }

        public ICommand CopyCommand
        {
            get
            {
                // Enabled for a single selected item only, and copies the stored URL, which is in
                // Unicode form.
                _copyCommand = _copyCommand ??
                    new RelayCommand((parameter) =>
                    {
                        if (parameter is ICollection && (parameter as ICollection)
                                                        .OfType<BrowsingProtectionModel.Site>()
                                                        .FirstOrDefault() is BrowsingProtectionModel.Site site)
                        {
                            Clipboard.SetText(site.Url);
                        }
                    },
                (parameter) =>
                {
                    if (parameter is ICollection && (parameter as ICollection).Count == 1)
                    {
                        return true;
                    }
                    return false;
                });
                return _copyCommand;
            }
        }

        /// <summary>
        /// One instance serves both the can-execute check and the execution, so both see the same
        /// encoded URL.
        /// </summary>
        private readonly OpenUrlCommand _openUrlCommand = new OpenUrlCommand();
        public ICommand OpenHostnameCommand
        {
            get
            {
                _openHostnameCommand = _openHostnameCommand ??
                    new RelayCommand((parameter) =>
                    {
                        if (parameter is ICollection && (parameter as ICollection)
                                                        .OfType<BrowsingProtectionModel.Site>()
                                                        .FirstOrDefault() is BrowsingProtectionModel.Site site)
                        {
                            _openUrlCommand.Execute("https://" + Punycode.Encode(site.Url));
                        }
                    },
                (parameter) =>
                {
                    if (parameter is ICollection && (parameter as ICollection).Count == 1 &&
                        (parameter as ICollection).OfType<BrowsingProtectionModel.Site>().FirstOrDefault() is BrowsingProtectionModel.Site site)
                    {
                        return _openUrlCommand.CanExecute("https://" + Punycode.Encode(site.Url));
                    }
                    return false;
                });
                return _openHostnameCommand;
            }
        }

        /// <summary>
        /// Holds the dialog only while it is open; ShowNewItemDialog closes it if it is still set.
        /// </summary>
        private NewItemWindow _newItemWindow;
        private RemoveItemsWindow _removeItemsWindow;
        private readonly MainWindow _mainWindow;
        private RelayCommand _editItemCommand;
        private RelayCommand _newItemCommand;
        private RelayCommand _removeItemsCommand;
        private RelayCommand _copyCommand;
        private RelayCommand _openHostnameCommand;
        
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    }

    /// <summary>
    /// NewItem view
    /// </summary>
    public partial class NewItemWindow : Window, IComponentConnector
    {
        /// <summary>
        /// Host plus optional path written by CloseCommand on confirmation; it is "" when an empty
        /// address was accepted.
        /// </summary>
        public string Result { get; set; }
    }

    /// <summary>
    /// NewItemWindow ViewModel
    /// </summary>
    public class NewItemWindowViewModel : NotifyPropertyChangedBase, IDataErrorInfo
    {
        const int AddressMaxLength = 2048;

        private Window _window;
        private string _address;
        /// <summary>
        /// Off until the first confirmation attempt, so IsValid is true and no error shows while
        /// the user first types.
        /// </summary>
        private bool _isValidationEnabled;
        private Uri _uri;

        public bool Allowed { get; private set; }
        /// <summary>
        /// The setter re-parses only once validation is on, and it raises IsValid but not Address
        /// itself.
        /// </summary>
        public string Address
        {
            get
            {
                return _address;
            }
            set
            {
                _address = value;
                if (_isValidationEnabled)
                {
                    Parse(value);
                    RaisePropertyChanged("IsValid");
                }
            }
        }
        /// <summary>
        /// Enabling re-parses the current text and raises Address, so the binding queries the error
        /// indexer again and can show the message.
        /// </summary>
        public bool IsValidationEnabled
        {
            get
            {
                return _isValidationEnabled;
            }
            set
            {
                _isValidationEnabled = value;
                Parse(Address);
                RaisePropertyChanged("Address");
                RaisePropertyChanged("IsValid");
            }
        }
        /// <summary>
        /// Returns true while validation is off or the text is empty, false above 2048 characters,
        /// and otherwise needs a parsed host with two or more labels. For example "example.com"
        /// passes while "localhost" fails.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (!_isValidationEnabled || string.IsNullOrEmpty(_address))
                    return true;
                if (_address.Length > AddressMaxLength)
                    return false;
                // Host names need at least two non-empty labels separated by a dot.
                if (_uri != null && _uri.Host.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Length >= 2)
                    return true;
                return false;
            }
        }

        public NewItemWindowViewModel(Window window, bool allowed, string address)
        {
            _window = window;
            Allowed = allowed;
            // Set through the property, but validation is still off, so no parsing happens here.
            Address = address;
        }

        public ICommand CloseCommand
        {
            get
            {
                return new RelayCommand(parameter =>
                {
                    if (!IsValidationEnabled)
                        IsValidationEnabled = true;
                    if (IsValid)
                    {
                        // Build URI
                        var url = "";
                        if (_uri != null)
                        {                            
                            url = _uri.Host;
                            if (_uri.AbsolutePath.Length > 1)
                                url += _uri.AbsolutePath;
                        }
                        // Result and DialogResult are set on the NewItemWindow before closing so
                        // that its ShowDialog returns true.
                        var wnd = _window as NewItemWindow;
                        wnd.Result = url;
                        wnd.DialogResult = true;
                        _window.Close();
                    }
                });
            }
        }


        // Error validation handling
        public string this[string propertyName]
        {
            get
            {
                // Returns the localized validation message only for Address when it is invalid;
                // every other property reports no error.
                if (propertyName == "Address" && !IsValid)
                    return Latebound.Resources.FindResource(null, "Websites.NewItem.ValidationError") as string;
                return string.Empty;
            }
        }
        public string Error
        {
            get
            {
                return string.Empty;
            }
        }

        private void Parse(string address)
        {
            Uri uri = null;

            if (!Uri.TryCreate(address, UriKind.Absolute, out uri))
                Uri.TryCreate("http://" + address, UriKind.Absolute, out uri);

            _uri = uri;
        }
    }
}
