using System.Windows;

namespace JalviBex.TurnOff
{
    /// <summary>
    /// Started by EntryPoint with the dialog; it shuts down when the last window closes, so the AV
    /// progress window keeps the process alive after the dialog.
    /// </summary>
    public partial class App : Application
    {
    }
}
