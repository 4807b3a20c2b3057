/*
 * Defines the contract the About window binds to. It has a runtime implementation and a static
 * design-time implementation.
 */
using System.Collections.ObjectModel;
using System.Windows.Documents;
using System.Windows.Input;

namespace JalviBex.About
{
    public interface IAboutDataContext
    {
        string ProductSubscription { get; }

        string ProductVersion { get; }

        string ComponentVersion { get; }

        string CopyrightYears { get; }

        ObservableCollection<Inline> Portions { get; }

        ICommand ShowUrl { get; }
    }
}
