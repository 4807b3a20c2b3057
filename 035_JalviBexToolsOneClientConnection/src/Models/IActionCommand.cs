/*
 * A WPF command that also exposes a display name for its action.
 */
using System.Windows.Input;

namespace JalviBex.Tools.OneClient.ConnectionChecker.Models
{
    public interface IActionCommand : ICommand
    {
        string Name { get; }
    }
}
