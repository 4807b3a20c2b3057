/*
 * Hosts the checker window, whose data context is a MainWindowModel built from the given settings;
 * closing the window stops the model's background worker, and Dispose detaches and disposes the
 * model.
 */
using NLog;
using System;
using System.Windows;
using JalviBex.Tools.OneClient.ConnectionChecker.Models;

namespace JalviBex.Tools.OneClient.ConnectionChecker
{
	public sealed partial class MainWindow : Window, IDisposable
	{
		private static Logger _logger = LogManager.GetCurrentClassLogger();

		public MainWindow(JalviBex.Api.ISettings settings)
		{
			InitializeComponent();
			this.Closed += this.MainWindow_Closed;
			this.DataContext = new MainWindowModel(new LocalizationHelper(this), settings);
		}

		private void MainWindow_Closed(object sender, EventArgs e)
		{
			(this.DataContext as MainWindowModel).StopBackgroundWorkerThread();
		}


		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (!disposing)
				return;

			// Clear current view model, and dispose it too if it's IDisposable.
			if (DataContext is IDisposable viewModel)
			{
				// Detaching first unhooks the window's bindings, so the view stops reading the
				// model before it is disposed.
				DataContext = null;
				viewModel.Dispose();
			}
		}
	}
}
