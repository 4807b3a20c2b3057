/*
 * A wizard step that tells whether it can advance or be skipped, and exposes its commands.
 */
using System.Collections.Generic;

namespace JalviBex.Tools.OneClient.ConnectionChecker.ViewModel
{
    interface IWizardPage
    {
        bool CanGoNext { get; }
        bool CanSkip { get; }
        IEnumerable<NamedCommand> Commands { get; }
    }
}
