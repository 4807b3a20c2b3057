using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using NLog;

namespace JalviBex.Latebound
{
    public class WindowIcon : IUriContext
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public ImageSource Icon { get; private set; }
        public Uri BaseUri { get; set; }

        private Uri _uriSource;

        public Uri UriSource
        {
            get => _uriSource;
            set
            {
                _uriSource = value;
                LoadIcon();
            }
        }
        public WindowIcon()
        {
        }

        public WindowIcon(Uri uriSource)
        {
            UriSource = uriSource;
        }

        private void LoadIcon()
        {
            // The Uri constructor is given BaseUri, which therefore must be set before UriSource,
            // as happens in XAML through IUriContext.
            var uri = new Uri(BaseUri, _uriSource);
            // A missing file leaves Icon at its earlier value instead of throwing.
            if (!File.Exists(uri.AbsolutePath))
            {
                _logger.Warn("File '" + uri.AbsolutePath + "' does not exist.");
                return;
            }
            // OnLoad reads the whole image now, so the file is not kept locked.
            Icon = BitmapFrame.Create(uri, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
        }
    }
}
