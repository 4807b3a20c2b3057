/*
 * Supplies a folder path as user input by opening an OpenFolderDialog owned by the given window;
 * the dialog's return value and chosen path are passed straight through.
 */
using System.Windows;
using JalviBex.UI.AppFileControl.Helpers;

namespace JalviBex.UI.AppFileControl
{
    internal class FolderPathRequester : IUserInputStringRequester
    {
        private readonly Window _parentWindow;

        public FolderPathRequester(Window parentWindow)
        {
            _parentWindow = parentWindow;
        }

        public bool RequestString(out string inputString)
        {
            var folderBrowserDialog = new OpenFolderDialog(_parentWindow);
            return folderBrowserDialog.RequestFolderPath(out inputString);
        }
    }
} 
