/*
 * Members a settings page exposes: visibility, icon, content, title, parameters and an action
 * hook.
 */
using System.Windows;

namespace JalviBex.UI.Settings
{
	public interface ISettingsView
	{
		bool IsVisible { get; }
		FrameworkElement Icon { get; }
		FrameworkElement View { get; }
		string Title { get; }
		object Parameters { get; set; }
		void DoAction();
	}
}
