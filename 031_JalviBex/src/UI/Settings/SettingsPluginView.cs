/*
 * Base class for settings pages. The data context is created lazily on the first View access, a
 * failed creation shows FailedToLoadView instead, and the vertical scroll position is kept across
 * unload and reload.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using NLog;

namespace JalviBex.UI.Settings
{
	[TemplatePart(Name = "PART_ScrollViewer", Type = typeof(ScrollViewer))]
	[ComVisible(false)]
	public class SettingsPluginView : ContentControl, ISettingsView, IDisposable
	{
		static SettingsPluginView()
		{
			_logger = LogManager.GetCurrentClassLogger();
			DefaultStyleKeyProperty.OverrideMetadata(typeof(SettingsPluginView), new FrameworkPropertyMetadata(typeof(SettingsPluginView)));
		}

		public SettingsPluginView()
		{
			Loaded += LoadedHandler;
			Unloaded += UnloadedHandler;
			_failedToLoadView = CreateFailedToLoadView();
		}

		~SettingsPluginView()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes the data context when it is IDisposable; a finalizer call, with disposing
		/// false, does nothing here.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				(DataContext as IDisposable)?.Dispose();
				DataContext = null;
			}
		}

		public virtual bool IsVisible
		{
			get
			{
				return true;
			}
		}

		public virtual FrameworkElement Icon
		{
			get
			{
				return null;
			}
		}

		public FrameworkElement View
		{
			get
			{
				// Load retries on every access until CreateDataContext succeeds, so a page that
				// failed once can still load later.
				if (Load() == false)
				{
					return _failedToLoadView;
				}

				return this;
			}
		}

		public virtual string Title
		{
			get
			{
				return "";
			}
		}

		public virtual object Parameters { get; set; }

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			_scrollViewer = GetTemplateChild("PART_ScrollViewer") as ScrollViewer;
		}

		protected virtual object CreateDataContext()
		{
			return null;
		}

		private void LoadedHandler(object sender, RoutedEventArgs e)
		{
			_scrollViewer?.ScrollToVerticalOffset(_scrollOffset);
		}

		private void UnloadedHandler(object sender, RoutedEventArgs e)
		{
			// Falls back to 0 when no template ScrollViewer was found; LoadedHandler scrolls back
			// to this offset.
			_scrollOffset = _scrollViewer?.VerticalOffset ?? 0.0;
		}

		public virtual void DoAction()
		{
		}

		/// <summary>
		/// Only the first successful call sets DataContext; after that it returns true without
		/// calling CreateDataContext again.
		/// </summary>
		bool Load()
		{
			if (_loaded == false)
			{
				try
				{
					DataContext = CreateDataContext();
					_loaded = true;
				}
				catch (Exception ex)
				{
					_loaded = false;
					_logger.Error(ex, "Failed to create data context");
				}
			}

			return _loaded;
		}

		static FrameworkElement CreateFailedToLoadView()
		{
			return new FailedToLoadView();
		}

		readonly FrameworkElement _failedToLoadView;
		static readonly Logger _logger;
		double _scrollOffset;
		ScrollViewer _scrollViewer;
		bool _loaded;
	}
}
