/*
 * Opens a web address through ExplorerShell. The command accepts either a Uri instance of any
 * scheme or a string that parses as an absolute https address; any other parameter disables it.
 * OpenUrl converts the parameter again with GetUri and logs an error instead of launching when the
 * result is null.
 */
using System;
using JalviBex.Tools;
using NLog;

namespace JalviBex.Wpf.Commands
{
    public class OpenUrlCommand : RelayCommand
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private static bool ParameterIsValidUri(object parameter)
        {
            // A Uri object is accepted as is, without the https scheme check that strings must
            // pass.
            if (parameter is Uri)
            {
                return true;
            }

            if (!(parameter is string))
            {
                return false;
            }

            try
            {
                var checkUri = new Uri(parameter as string);
                return checkUri.Scheme == Uri.UriSchemeHttps;
            }
            catch (UriFormatException)
            {
                _logger.Warn($"Invalid Uri format : {parameter}");
                return false;
            }
        }

        /// <summary>
        /// Returns the Uri for a parameter that passes ParameterIsValidUri, or null after logging a
        /// warning.
        /// </summary>
        private static Uri GetUri(object parameter)
        {
            if (ParameterIsValidUri(parameter))
            {
                if (parameter is Uri uri)
                {
                    return uri;
                }
                if (parameter is string s)
                {
                    try
                    {
                        // Strings reaching this point already parsed as https, so this conversion
                        // repeats the earlier parse with UriKind.Absolute.
                        return new Uri(s, UriKind.Absolute);
                    }
                    catch (Exception e)
                    {
                        _logger.Warn(e, $"Invalid Url string: {s}");
                    }
                }
                else
                {
                    _logger.Warn($"Invalid parameter type: {parameter.GetType().FullName}");
                }
                return null;
            }

            _logger.Warn($"Invalid parameter: {parameter}");
            return null;
        }

        private static bool CanOpenUrl(object parameter)
        {
            return ParameterIsValidUri(parameter);
        }

        private static void OpenUrl(object parameter)
        {
            var uri = GetUri(parameter);
            if (uri == null)
            {
                _logger.Error("Uri cannot be null");
                return;
            }
            ExplorerShell.LaunchUrl(uri);
        }

        public OpenUrlCommand() : base(OpenUrl, CanOpenUrl)
        {
        }
    }
}
