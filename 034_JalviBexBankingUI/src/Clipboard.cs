using System;
using System.Reflection;
using System.Runtime.InteropServices;
using JalviBex.Api;
using NLog;

namespace JalviBex.BankingUI
{
    /// <summary>
    /// Clears the clipboard at the end of a banking session when the banking-protection setting
    /// asks for it. Runs from Window_Closed, so failures are logged and never thrown.
    /// </summary>
    internal static class Clipboard
    {
        private const string ClearClipboardSettingName = "windows.browsing_protection.banking_protection.clear_clipboard_after_banking_session";

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        internal static void ClearIfEnabled()
        {
            bool enabled;
            try
            {
                using (CosmosApi settings = new CosmosApi(CosmosScope.System, Assembly.GetEntryAssembly().GetName().Name))
                {
                    enabled = settings.GetValue(ClearClipboardSettingName, false);
                }
            }
            catch (Exception ex)
            {
                // A missing settings library, store error or unreadable value all end here.
                _logger.Warn(ex, "Failed to read the clear clipboard setting");
                return;
            }

            if (!enabled)
            {
                return;
            }

            try
            {
                // The clipboard can be locked by another process, which shows up as COMException.
                System.Windows.Clipboard.Clear();
                _logger.Debug("Clipboard cleared");
            }
            catch (COMException ex)
            {
                _logger.Warn("Failed to clear clipboard: " + ex.Message);
            }
        }
    }
}
