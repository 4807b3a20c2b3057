/*
 * Shows a modal confirmation view owned by the parent window. The view model's Confirmed and
 * Cancelled events set the dialog result and close the view, and that result is returned.
 */
using System.Windows;

using JalviBex.UI.AppFileControl.View;
using JalviBex.UI.AppFileControl.ViewModel;

namespace JalviBex.UI.AppFileControl
{
	internal class ConfirmationDialog : IConfirmationRequester
	{
		public ConfirmationDialog( IResourceLoader resourceLoader, Window parentWindow = null, IConfirmationPassword password = null )
		{
			_resourceLoader = resourceLoader;
			_parentWindow = parentWindow;
			_password = password;
		}

		public bool RequestConfirmation( bool isCancellable, ConfirmationSeverity severity, string title, string upperText, string itemText, string lowerText, bool usePassword )
		{
			var view = new ConfirmationDialogView()
			{
				Owner = _parentWindow,
				ShowInTaskbar = false,
				ResizeMode = ResizeMode.NoResize
			};

			// The password object reaches the view model only when usePassword is set, and null is
			// passed otherwise.
			var viewModel = new ConfirmationDialogViewModel( _resourceLoader, isCancellable, severity, title, upperText, itemText, lowerText, usePassword ? _password : null );
			viewModel.Confirmed += () => SetDialogResult( view, true );
			viewModel.Cancelled += () => SetDialogResult( view, false );
			view.DataContext = viewModel;
			var result = view.ShowDialog();
			// A dialog closed without Confirmed or Cancelled returns null, which counts as not
			// confirmed.
			return result.HasValue && result.Value;
		}

		private void SetDialogResult( ConfirmationDialogView confirmationDialogView, bool result )
		{
			confirmationDialogView.DialogResult = result;
			confirmationDialogView.Close();
		}

		readonly private IResourceLoader _resourceLoader;
		private readonly Window _parentWindow;
		private readonly IConfirmationPassword _password;
	}
}
