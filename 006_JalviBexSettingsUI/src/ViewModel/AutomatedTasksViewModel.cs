/*
 * Thin wrapper that builds one AutomatedTasksSettingsModel from the system settings and
 * localization helper, and exposes it for binding.
 */
using JalviBex.Api;

namespace JalviBex.Settings.UI.ViewModel
{
    internal sealed class AutomatedTasksViewModel
    {
        public AutomatedTasksViewModel(ISettings systemSettings, LocalizationHelper localizationHelper)
        {
            this.AutomatedTasksSettings = new AutomatedTasksSettingsModel(systemSettings, localizationHelper);
        }

        public AutomatedTasksSettingsModel AutomatedTasksSettings { get; private set; }

    }
}
