/*
 * Starts the support tool through its Start Menu shortcut. The shortcut's file name is stored
 * under StartMenuManager in the registry, which is checked in the 32-bit view first and then the
 * 64-bit view. The command is enabled only when the shortcut file exists in the common Start
 * Menu's Programs folder, and each failed check logs an error.
 */
using System;
using System.IO;
using JalviBex.OneClient;
using JalviBex.Tools;
using Microsoft.Win32;
using NLog;

namespace JalviBex.Wpf.Commands
{
    public class StartDiagnosticsToolCommand : RelayCommand
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private static string FSDiagStartMenuShortCut =>
        RegistryHelper.GetRegistryValue(Resolvers.RootRegistry + @"\StartMenuManager", "SupportToolShortcut", RegistryView.Registry32, RegistryView.Registry64);
        private static string FsDiagLinkPath
        {
            get
            {
                var shortCut = FSDiagStartMenuShortCut;

                // An empty or missing value yields an empty path, which File.Exists reports as
                // false; a value such as "Tool.lnk" becomes <common start menu>\Programs\Tool.lnk.
                return string.IsNullOrEmpty(shortCut) ? string.Empty :
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), @"Programs", FSDiagStartMenuShortCut);
            }  
        }

        private static bool CanExecuteFsDiag(object parameters)
        {
            var fsDiagShortCutFound = File.Exists(FsDiagLinkPath);

            if (!fsDiagShortCutFound)
            {
                _logger.Error($"FsDiag shortcut file '{FsDiagLinkPath}' not found");
            }

            return fsDiagShortCutFound;
        }

        private static void StartFsDiag(object parameters)
        {
            // Runs without elevation, and FsDiagLinkPath reads the registry again here.
            ProcessRunner.Run(FsDiagLinkPath);
        }

        public StartDiagnosticsToolCommand()
            : base(StartFsDiag, CanExecuteFsDiag)
        {
        }
    }
}
