/*
 * Hosts the Browser control that shows help pages and accepts only absolute file URIs. Once the
 * native window exists, a copy-data hook tagged with App.LanbeVanUserDataId sends URLs from later
 * instances into Display. Dispose removes that hook.
 */
using System;
using System.Windows;
using System.Windows.Input;
using NLog;
using JalviBex.Tools;

namespace JalviBex.HelpUI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IDisposable
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private IDisposable _windowMessageHook;
        
        public MainWindow()
        {
            InitializeComponent();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
        	base.OnSourceInitialized(e);

            // Registered here rather than in the constructor, because a window message hook needs
            // the native handle, which exists only from this point.
            _windowMessageHook = this.AddWindowMessageCopyDataHook(App.LanbeVanUserDataId, Display);
        }

        public void OnActivated()
        {
            this.BringToForeground();
        }

        internal void Display(string url)
        {
            Uri result;
            if (Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out result) && result.IsAbsoluteUri && result.IsFile)
            {
                try
                {
                    Browser.Navigate(url);
                }
                catch (ArgumentException)
                {
                    _logger.Error("URL path not found: '" + url + "'");
                }
            }
            else
            {
                _logger.Error("Invalid URL '" + url + "'");
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_windowMessageHook != null)
            {
                _windowMessageHook.Dispose();
                _windowMessageHook = null;
            }
        }

        /// <summary>
        /// Closing does not call Dispose; the hook is released when App disposes this window.
        /// </summary>
        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }
    }
}
