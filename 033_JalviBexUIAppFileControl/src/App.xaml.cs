/*
 * Runs the WPF application. The static constructor logs unhandled exceptions and failed assembly
 * loads for the whole process. Startup then checks for administrator rights and uses a
 * single-instance guard: a second copy sends the tab index from its command line to the running
 * copy and exits. The first copy opens the API connection and shows the main window. Activation
 * requests that reach the first copy select the tab and bring the window forward. Dispose releases
 * the window, then the guard, then the API.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows;

using JalviBex.Api;
using JalviBex.Latebound;
using JalviBex.Tools;
using NLog;
using JalviBex.UI.AppFileControl.Helpers;
using JalviBex.UI.AppFileControl.View;
using JalviBex.UI.AppFileControl.ViewModel;

namespace JalviBex.UI.AppFileControl
{
	public sealed partial class App : IDisposable
	{
		/// <summary>
		/// Static, so both handlers are registered once, before any App instance exists.
		/// </summary>
		static App()
		{
			AppDomain.CurrentDomain.UnhandledException += UnhandledException;
			AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
		}

		public App()
		{
			InitializeComponent();
		}

		private static Assembly CurrentDomain_AssemblyResolve( object sender, ResolveEventArgs args )
		{
			_logger.Info( $"Failed to load {args.Name}, requesting assembly {args.RequestingAssembly}" );
			// Returning null lets the load fail as it would without the handler, which only logs
			// the attempt.
			return null;
		}

		private static void UnhandledException( object sender, UnhandledExceptionEventArgs e )
		{
			_logger.Fatal( e.ExceptionObject as Exception, "Unhandled exception dispatched to domain handler" );
		}

		private void ApplicationStartup( object sender, StartupEventArgs e )
		{
			if( !GroupMembership.IsAdministrator() )
			{
				var messageText = new LocalizationExtension( "Error.NoAdminRights" ).ProvideValue( null ).ToString();
				MessageBox.Show( messageText, JalviBex.Latebound.Resources.FindResource( null, "Product.Name" ) as string, MessageBoxButton.OK, MessageBoxImage.Error );
				_logger.Error( "Can't run application, administrator rights are required." );

				Shutdown();
				return;
			}

			// Passes the startup thread's synchronization context to the guard.
			_guard = new SingleApplicationGuard( "2EC90F45-AAEC-4F99-81E6-DAD7CF555D82", 4, SynchronizationContext.Current );
			if( !_guard.IsFirstInstance )
			{
				_logger.Debug( "An instance of this application is already running" );
				// The running copy receives this index through ActivatedWithIndex and handles it
				// in ActivatedRequestHandler.
				_guard.SendActivateRequest( ProgramOptions.GetSelectedTabIndex( Environment.GetCommandLineArgs() ) );
				Shutdown();
				return;
			}
			_logger.Debug( "First instance created" );
			_guard.ActivatedWithIndex += ActivatedRequestHandler;

			// If the API cannot be created, the error is logged and the application shuts down
			// before any window is shown.
			try
			{
				_cosmosApi = new CosmosApi( CosmosScope.System, "AppFileControlUI" );
			}
			catch( Exception ex )
			{
				_logger.Fatal( ex );
				Shutdown();
				return;
			}

			_mainWindow = new MainWindow( _cosmosApi );
			MainWindow = _mainWindow;
			_mainWindow.Show();
			_mainWindow.Activate();
		}

		public void Dispose()
		{
			// Each field is set to null after disposal, so calling Dispose again skips what has
			// already been released.
			if ( _mainWindow != null )
			{
				_mainWindow.Dispose();
				_mainWindow = null;
			}

			if ( _guard != null )
			{
				_guard.Dispose();
				_guard = null;
			}

			if ( _cosmosApi != null )
			{
				_cosmosApi.Dispose();
				_cosmosApi = null;
			}
		}

		private void ActivatedRequestHandler( object sender, ActivationEventArgs args )
		{
			_logger.Debug( $"Window activation requested: {args.EventIndex}" );

			// Only sets the tab if the window's DataContext is the main view model, and does
			// nothing if no window has been created yet.
			var mainWindowViewModel = _mainWindow?.DataContext as MainWindowViewModel;
			if ( mainWindowViewModel != null )
				mainWindowViewModel.SelectedTabIndex = args.EventIndex;

			_mainWindow?.SetForeground();
		}

		private static NLog.Logger _logger = LogManager.GetCurrentClassLogger();

		private SingleApplicationGuard _guard;
		private CosmosApi _cosmosApi;
		private MainWindow _mainWindow;
	}
}
