/*
 * Splits a "host:port" string into one part for display and joins edited parts back, choosing the
 * part by an AddressFilter converter parameter. Convert and ConvertBack share the _host and _port
 * fields, so the same converter instance must serve both the host and port bindings; rejoining
 * relies on the half not being edited having been stored earlier.
 */
using NLog;
using System;
using System.Globalization;
using System.Windows.Data;

namespace JalviBex.Settings.Gui.ViewModel
{
    public class ProxyAddressConverter : IValueConverter
    {
        /// <summary>
        /// Last seen host and port, written by Convert and ConvertBack alike.
        /// </summary>
        private string _host;
        private string _port;

        private static Logger _logger = LogManager.GetCurrentClassLogger();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value as string is string addr)
            {
                try
                {
                    // Splitting at the last colon, "h:8080" gives host "h", port "8080", and
                    // "a:b:80" gives host "a:b", port "80".
                    var i = addr.LastIndexOf(':');
                    // With no colon (i = -1) or a leading colon (i = 0), both parts become empty.
                    if (i > 0)
                    {
                        _host = addr.Substring(0, i);
                        _port = addr.Substring(i + 1);
                    }
                    else
                    {
                        _host = "";
                        _port = "";
                    }
                    // A parameter that is not an AddressFilter falls through to DoNothing, leaving
                    // the target unchanged.
                    switch (parameter)
                    {
                        case AddressFilter x:
                            switch (x)
                            {
                                case AddressFilter.Host:
                                    return _host;
                                case AddressFilter.Port:
                                    return _port;
                            }
                            break;
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Failed to split proxy address " + addr);
                }
            }
            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                switch (parameter)
                {
                    case AddressFilter x:
                        switch (x)
                        {
                            case AddressFilter.Host:
                                // A non-string value becomes null, which the join writes as empty.
                                _host = value as string;
                                break;
                            case AddressFilter.Port:
                                _port = value as string;
                                break;
                        }
                        break;
                }
                // With the stored host "h" and a port edited to "3128", this yields "h:3128"; two
                // empty parts yield ":".
                return string.Join(":", _host, _port);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to join proxy address");
            }

            return Binding.DoNothing;
        }
    }
}
