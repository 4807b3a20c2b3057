/*
 * Shows a localized, non-cancellable error dialog when the scanning platform cannot be loaded.
 */
namespace JalviBex.UI.AppFileControl
{
	class AppDialogServices
	{
		public AppDialogServices( IConfirmationRequester confirmationRequester, IResourceLoader resourceLoader )
		{
			_confirmationRequester = confirmationRequester;
			_resourceLoader = resourceLoader;
		}

		public void ReportScanningPlatformError()
		{
			var title = _resourceLoader.LoadString( "AppFileControl.WindowTitle" );
			var message = _resourceLoader.LoadString( "AppFileControl.Error.CannotLoadScanPlatform" );
			// Arguments map to RequestConfirmation: not cancellable, error severity, empty item
			// and lower text, and usePassword set to true.
			_confirmationRequester.RequestConfirmation( false, ConfirmationSeverity.Error, title, message, "", "", true );
		}

		private readonly IConfirmationRequester _confirmationRequester;
		private readonly IResourceLoader _resourceLoader;
	}
}
