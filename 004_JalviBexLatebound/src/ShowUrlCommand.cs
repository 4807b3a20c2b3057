/*
 * Exposes a WPF command that accepts a Uri, or an absolute, well-formed URL string, and passes it
 * to ExplorerShell.LaunchUrl. CanExecute and Execute apply the same acceptance test, and Execute
 * logs bad input or launch failures instead of throwing.
 */
#region

using JalviBex.Tools;
using NLog;
using System;
using System.Windows.Input;

#endregion

namespace JalviBex.Latebound
{
	/// <summary>
	/// Will be removed
	/// </summary>
	/// <remarks>Use JalviBex.Wpf.Commands.OpenUrlCommand from JalviBex.Wpf.Commands instead</remarks>
	[Obsolete("This class is obsolete. It will be removed soon. Use JalviBex.Wpf.Commands.OpenUrlCommand from JalviBex.Wpf.Commands instead")]
	public class ShowUrlCommand : ICommand
	{
		public ShowUrlCommand()
		{
		}

		/// <summary>
		/// Occurs when changes occur that affect whether or not the command should execute.
		/// This is pure boiler plate or agreement pattern.
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			add
			{
				// Forwarding to RequerySuggested lets WPF re-query CanExecute whenever the
				// CommandManager suggests it, with no state kept in this class.
				CommandManager.RequerySuggested += value;
			}
			remove
			{
				CommandManager.RequerySuggested -= value;
			}
		}

		public virtual bool CanExecute(object parameter)
		{
			if (parameter is Uri)
			{
				return true;
			}
			string stringParam = parameter as string;
			if (stringParam != null)
			{
				// Relative strings such as "docs/a.html" return false, so only absolute URIs
				// enable the command.
				return Uri.IsWellFormedUriString (stringParam, UriKind.Absolute);
			}
			return false;
		}

		public virtual void Execute(object parameter)
		{
			try
			{
				Uri uriParam = parameter as Uri;
				if (uriParam != null)
				{
					ShowUrl(uriParam);
				}
				else if (parameter is string stringParam && Uri.IsWellFormedUriString (stringParam, UriKind.Absolute))
				{
					ShowUrl(new Uri(stringParam, UriKind.Absolute));
				}
				else
				{
					// A null or non-URL parameter ends up here and is logged as a warning.
					_logger.Warn($"Invalid parameter: {parameter}");
				}
			}
			catch (Exception e)
			{
				// Exceptions from building the Uri or launching it are logged here and do not
				// reach the caller.
				_logger.Error(e, $"Failed to show Url '{parameter}'");
			}
		}

		protected virtual void ShowUrl(Uri uri)
		{
			if (uri == null)
			{
				throw new ArgumentNullException("uri", "Uri cannot be null");
			}

			ExplorerShell.LaunchUrl(uri.ToString());
		}

		private static Logger _logger = LogManager.GetCurrentClassLogger();
	}
}
