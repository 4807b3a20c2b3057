/*
 * Adds an identifier, a sort position and a help topic to a settings view.
 */
namespace JalviBex.UI.Settings
{
	public interface ISettingsPlugin : ISettingsView
	{
		string Identifier { get; }
		int    SortingOrder { get; }
		string HelpTopic { get; }
	}
}
