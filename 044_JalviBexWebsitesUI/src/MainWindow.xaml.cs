/*
 * Backs the main window, which lists allowed and blocked entries in two grids bound to a
 * MainWindowViewModel built from system and user settings. It takes the latebound manager from the
 * application's merged resources for help, and listens for copy-data messages from a second
 * instance. On such a message it comes forward and may open the allow dialog. Sorting is handled
 * here rather than by the grids: read-only entries always come first, then entries are ordered by
 * Url in a direction that each grid keeps and flips on every header click.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using JalviBex.Api;
using JalviBex.Latebound;
using JalviBex.Tools;
using NLog;

namespace JalviBex.WebsitesUI
{
	public partial class MainWindow : IComponentConnector, IDisposable
	{
		/// <summary>
		/// Null when no merged dictionary is exactly of type Latebound.Resources; help then does
		/// nothing.
		/// </summary>
		private LateboundManager _lateboundManager;
		/// <summary>
		/// Created once the window handle exists and released in Dispose.
		/// </summary>
		private IDisposable _windowMessageHook;
		/// <summary>
		/// Both directions start as Ascending, the enum's default value.
		/// </summary>
		private ListSortDirection _allowedSortDirection;
		private ListSortDirection _blockedSortDirection;

		public MainWindow(ISettings systemSettings, ISettings userSettings)
		{
			InitializeComponent();

			foreach (var resource in Application.Current.Resources.MergedDictionaries)
			{
				// Exact type comparison, so a subclass would not match; the first match ends the
				// search.
				if (resource.GetType() == typeof(Latebound.Resources))
				{
					var resourceDictionary = resource as Latebound.Resources;
					_lateboundManager = null != resourceDictionary ? resourceDictionary.Manager : null;

					break;
				}
			}

			DataContext = new MainWindowViewModel(systemSettings, userSettings, this);
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);

			// The hook needs the window handle, which exists only from this point, not in the
			// constructor.
			_windowMessageHook = this.AddWindowMessageCopyDataHook(App.BrileTroUserDataId, OnActivationRequest);
		}

		/// <summary>
		/// Empty data only brings the window forward without opening a dialog.
		/// </summary>
		private void OnActivationRequest(string data)
		{
			this.BringToForeground();

			if (!string.IsNullOrEmpty(data))
			{
				// BeginInvoke defers the dialog until after this message handler has returned.
				Application.Current.Dispatcher.BeginInvoke((Action) (() => ShowAllowDialog(data)));
			}
		}

		/// <summary>
		/// Does nothing unless DataContext is a MainWindowViewModel; otherwise it switches to the
		/// first tab and passes the Punycode-decoded prefill to the view model.
		/// </summary>
		public void ShowAllowDialog(string prefill)
		{
			var viewModel = DataContext as MainWindowViewModel;
			if (viewModel != null)
			{
				TabControl_Lists.SelectedIndex = 0;
				viewModel.ShowNewItemDialog(true, Punycode.Decode(prefill));
			}
		}

		private void CommandBinding_Help_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (null != _lateboundManager)
				_lateboundManager.ShowHelp("IDHELP_ADV_PC_CHILD_AP2");
		}

		private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectionChanged also bubbles up from the data grids, so only a change raised by a
			// TabControl clears the selections.
			var source = e.OriginalSource as TabControl;

			if (source != null)
			{
				DataGrid_Allowed.SelectedItem = null;
				DataGrid_Blocked.SelectedItem = null;
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			DataGrid_Allowed.SelectedItem = null;
			DataGrid_Blocked.SelectedItem = null;

			Sort();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (null != _windowMessageHook)
			{
				_windowMessageHook.Dispose();
				_windowMessageHook = null;
			}

			if (null != _lateboundManager)
			{
				_lateboundManager.Dispose();
				_lateboundManager = null;
			}
		}

		private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Setting Handled stops the grid's own sort, so the clicked column is ignored. Example:
		/// the first click on the allowed grid turns Ascending into Descending and re-sorts only
		/// that grid.
		/// </summary>
		private void DataGrid_Sorting(object sender, DataGridSortingEventArgs e)
		{
			var dataGrid = sender as DataGrid;

			if (null == dataGrid)
				return;

			if (dataGrid == DataGrid_Allowed)
			{               
				_allowedSortDirection = InverseSortDirection(_allowedSortDirection);
				SortAllowedItems();
			}
			else if (dataGrid == DataGrid_Blocked)
			{
				_blockedSortDirection = InverseSortDirection(_blockedSortDirection);
				SortBlockedItems();
			}

			e.Handled = true;
		}

		private static ListSortDirection InverseSortDirection(ListSortDirection sortDirection)
		{
			return sortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
		}

		public void Sort()
		{
		    SortAllowedItems();

		    SortBlockedItems();
		}

		private void SortAllowedItems()
		{
			// Clearing first stops repeated calls from stacking descriptions; IsReadOnly
			// Descending puts read-only rows first whatever the Url direction.
			var collectionViewSource = CollectionViewSource.GetDefaultView(DataGrid_Allowed.ItemsSource);

			collectionViewSource.SortDescriptions.Clear();
			collectionViewSource.SortDescriptions.Add(new SortDescription("IsReadOnly", ListSortDirection.Descending));
			collectionViewSource.SortDescriptions.Add(new SortDescription("Url", _allowedSortDirection));

			// Only the first column shows the sort arrow.
			var column = DataGrid_Allowed.Columns.First();
			column.SortDirection = _allowedSortDirection;
		}

		private void SortBlockedItems()
		{
			// Same scheme as SortAllowedItems, but driven by the blocked grid's own direction.
			var collectionViewSource = CollectionViewSource.GetDefaultView(DataGrid_Blocked.ItemsSource);

			collectionViewSource.SortDescriptions.Clear();
			collectionViewSource.SortDescriptions.Add(new SortDescription("IsReadOnly", ListSortDirection.Descending));
			collectionViewSource.SortDescriptions.Add(new SortDescription("Url", _blockedSortDirection));

			var column = DataGrid_Blocked.Columns.First();
			column.SortDirection = _blockedSortDirection;
		}
	}
}
