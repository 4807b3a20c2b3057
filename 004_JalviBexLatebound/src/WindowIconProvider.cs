/*
 * Supplies a window's icon image from XAML: ProvideValue gets the target object from the service
 * provider and looks up a WindowIcon resource under a fixed key, first through the target Window,
 * then at application level. It returns that resource's Icon, or DependencyProperty.UnsetValue
 * when the target is missing, is not a Window, or no resource matches.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

namespace JalviBex.Latebound
{
	[MarkupExtensionReturnType(typeof(ImageSource))]
	public class WindowIconProvider : MarkupExtension
	{
		private readonly String WindowIconId = "Image.ProductIcon";

		private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

		public WindowIconProvider()
		{
		}

		private Object TryFindIconResource(IProvideValueTarget valueTargetProvider)
		{
			if (valueTargetProvider == null)
			{
				return DependencyProperty.UnsetValue;
			}
			Window window = valueTargetProvider.TargetObject as Window;
			if (window == null)
			{
				_logger.Error("Invalid value target object");
				return DependencyProperty.UnsetValue;
			}
			WindowIcon windowIcon = window.TryFindResource(this.WindowIconId) as WindowIcon;
			if (windowIcon != null)
			{
				return windowIcon.Icon;
			}
			windowIcon = Application.Current.TryFindResource(this.WindowIconId) as WindowIcon;
			if (windowIcon != null)
			{
				return windowIcon.Icon;
			}
			_logger.Warn("Window icon not found");
			return DependencyProperty.UnsetValue;
		}

		public override Object ProvideValue(IServiceProvider serviceProvider)
		{
			// If the provider offers no such service, the cast passes null through, and
			// TryFindIconResource returns UnsetValue without logging.
			IProvideValueTarget valueTargetProvider = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
			return this.TryFindIconResource(valueTargetProvider);
		}
	}
}
