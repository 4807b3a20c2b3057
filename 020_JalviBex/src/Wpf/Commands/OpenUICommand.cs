/*
 * Opens a client UI identified by a string id through OneclientUI, and is enabled only when
 * OneclientUI reports that the id exists.
 */
using System;
using JalviBex.Tools;
using NLog;

namespace JalviBex.Wpf.Commands
{
    public class OpenUICommand : RelayCommand
    {
        private static bool CanOpenUi(object parameter)
        {
            return OneclientUI.Exists(parameter as string);
        }

        private static void OpenUi(object parameter)
        {
            if (parameter is not string uiId)
            {
                return;
            }

            OpenUI(uiId);
        }

        public OpenUICommand() : base(OpenUi, CanOpenUi)
        {
        }

        /// <summary>
        /// Discards the launch result and passes no completion callback.
        /// </summary>
        public static void OpenUI(string uiId, string args = "")
        {
            OpenUI(uiId, args, null);
        }

        /// <summary>
        /// Returns OneclientUI.Launch's result and hands the callback through unchanged.
        /// </summary>
        public static bool OpenUI(string uiId, string args, Action<int> callback)
        {
            return OneclientUI.Launch(uiId, args, callback);
        }
    }
}
