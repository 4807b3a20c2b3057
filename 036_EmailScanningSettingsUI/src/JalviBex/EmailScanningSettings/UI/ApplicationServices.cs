/*
 * Tells whether the process runs with administrator rights, and restarts it elevated on request
 * through ElevateCurrentApplicationCommand.
 */
using JalviBex.Tools;
using JalviBex.Wpf.Commands;
using JetBrains.Annotations;

namespace JalviBex.EmailScanningSettings.UI
{
    [UsedImplicitly]
    internal class ApplicationServices : IApplicationServices
    {
        private ElevateCurrentApplicationCommand _elevateCommand = new ElevateCurrentApplicationCommand();

        public ApplicationServices()
        {
            // Checked once at construction, so a later change in rights is not seen.
            IsElevated = GroupMembership.IsAdministrator();
        }

        public bool IsElevated { get; }

        public void RestartSelfWithElevation()
        {
            _elevateCommand.Execute(null);
        }
    }
}
