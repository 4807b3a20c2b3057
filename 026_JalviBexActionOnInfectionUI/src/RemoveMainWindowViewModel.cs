/*
 * Backs the remove window: Location joins the infection's folder and file name, and each of the
 * two choices exits with Delete or Cancel.
 */
using System.IO;

namespace JalviBex.ActionOnInfectionUI
{
    internal class RemoveMainWindowViewModel
    {
        public string Location { get; }

        public RemoveMainWindowViewModel(ProgramOptions options) =>
            Location = Path.Combine(options.Infection.Location + "\\", options.Infection.FileName);

        public void SelectRemove() => ReturnCodeSetter.ExitWithReturnCode(ReturnCode.Delete);

        public void CancelSelection() => ReturnCodeSetter.ExitWithReturnCode(ReturnCode.Cancel);
    }
}
