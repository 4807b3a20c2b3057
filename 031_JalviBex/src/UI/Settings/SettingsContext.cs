/*
 * Bundles the system and user settings handed to each settings view that has a SettingsContext
 * constructor.
 */
using JalviBex.Api;

namespace JalviBex.UI.Settings
{
	public class SettingsContext
	{
		public SettingsContext(ISettings systemSettings, ISettings userSettings)
		{
			SystemSettings = systemSettings;
			UserSettings = userSettings;
		}

		public ISettings SystemSettings { get; private set; }
		public ISettings UserSettings  { get; private set; }
	}
}
