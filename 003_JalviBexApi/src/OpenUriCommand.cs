/*
 * Opens the link carried by an event's action. CanExecute and Execute both read
 * UIEvent.Action.Context and turn it into an absolute Uri through GetUri. Execute then passes that
 * Uri to an OpenUrlCommand created in the constructor.
 */
using System;
using System.Windows.Input;
using NLog;
using JalviBex.Wpf.Commands;

namespace JalviBex.Api
{
    public class OpenUriCommand : ICommand
    {
        public OpenUriCommand()
        {
            _openUrlCommand = new OpenUrlCommand();
        }

        #region ICommand members

        public bool CanExecute(object parameter)
        {
            // True only for a UIEvent with an Action whose Context yields a Uri. Because GetUri
            // logs, an invalid Context produces a warning on every CanExecute query.
            var uiEvent = parameter as UIEvent;
            return null != uiEvent && null != uiEvent.Action && IsValidUri(uiEvent.Action.Context);
        }

        public void Execute(object parameter)
        {
            var uiEvent = parameter as UIEvent;

            if (null == uiEvent || null == uiEvent.Action)
            {
                _logger.Warn("Invalid parameter");
                return;
            }

            // GetUri has already logged why the Context was rejected, so nothing more is logged
            // before returning.
            var uri = GetUri(uiEvent.Action.Context);
            if (null == uri)
            {
                return;
            }

            _openUrlCommand.Execute(uri);
        }

        private static bool IsValidUri(object parameter)
        {
            return null != GetUri(parameter);
        }

        /// <summary>
        /// A Uri passes through unchanged, and a string must parse as absolute. For example,
        /// "docs/page" has no scheme, so new Uri throws and null is returned. A null parameter
        /// falls to the else branch and logs an empty type name.
        /// </summary>
        private static Uri GetUri(object parameter)
        {
            var uri = parameter as Uri;
            if (null != uri)
            {
                return uri;
            }

            var str = parameter as string;
            if (null != str)
            {
                try
                {
                    return new Uri(str, UriKind.Absolute);
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, "Invalid Url string: " + str);
                }
            }
            else
            {
                _logger.Warn("Invalid parameter type: " + parameter?.GetType().FullName);
            }
            return null;
        }

        /// <summary>
        /// Forwards to CommandManager.RequerySuggested, so WPF re-queries CanExecute whenever it
        /// suggests a requery, not on any change made by this class.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
        #endregion

        private OpenUrlCommand _openUrlCommand;
        private static Logger _logger = LogManager.GetCurrentClassLogger();
    }
}
