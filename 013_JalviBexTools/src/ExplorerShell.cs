using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Shell32;
using NLog;

namespace JalviBex.Tools
{
    public static class ExplorerShell
    {
        /// <summary>
        /// This is the global logger for ExplorerShell class for both, failures and traces.
        /// </summary>
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Finds <see cref="NativeMethods.IShellView"/> that represents top-level desktop view.
        /// </summary>
        private static NativeMethods.IShellView FindDesktopFolderView()
        {
            // Creates the ShellWindows COM object by its CLSID to reach the running desktop shell.
            var shellWindows = (SHDocVw.ShellWindows)Activator.CreateInstance(
                Marshal.GetTypeFromCLSID(new Guid("9BA05972-F6A8-11CF-A442-00A0C90A8F39")));

            // A location of 0 together with SWC_DESKTOP selects the desktop window instead of a
            // browser window.
            object location = 0;
            object rootLocation = null;
            NativeMethods.IServiceProvider serviceProvider =
                shellWindows.FindWindowSW(ref location, ref rootLocation, NativeMethods.SWC_DESKTOP, out _, NativeMethods.SWFO_NEEDDISPATCH) as NativeMethods.IServiceProvider;

            if (serviceProvider == null)
            {
                _logger.Error("Failed to find window");
                return null;
            }

            // Asks the desktop for its top-level browser, which exposes the active shell view.
            int hr = serviceProvider.QueryService(NativeMethods.SID_STopLevelBrowser,
                                                  NativeMethods.IID_IShellBrowser,
                                                  out var ppvObject);

            if (hr != (int) NativeMethods.Hr.Ok)
            {
                _logger.Error($"QueryService failed with {hr}");
                return null;
            }

            var shellBrowser = ppvObject as NativeMethods.IShellBrowser;
            if (shellBrowser == null)
            {
                _logger.Error("Failed to get IShellBrowser");
                return null;
            }

            // Every failure along this chain is logged and turned into null, so callers only need
            // a null check.
            NativeMethods.IShellView shellViewOut = null;
            hr = shellBrowser.QueryActiveShellView(ref shellViewOut);
            if (hr != (int)NativeMethods.Hr.Ok)
            {
                _logger.Error($"Failed get active shell view {hr}");
                return null;
            }

            return shellViewOut;
        }

        /// <summary>
        /// Walks from the desktop view to its Shell.Application dispatch object, which runs in the
        /// shell's process.
        /// </summary>
        private static NativeMethods.IDispatch GetDesktopAutomationObject()
        {
            var shellView = FindDesktopFolderView();
            if (shellView == null)
            {
                return null;
            }

            var iid = NativeMethods.IID_IDispatch;
            int hr = shellView.GetItemObject(NativeMethods.SVGIO_BACKGROUND, ref iid, out object folderApp);
            if (hr != (int) NativeMethods.Hr.Ok)
            {
                _logger.Error($"GetItemObject failed: {hr}");
                return null;
            }

            // The shell view background is re-queried as IShellFolderDual so it can be wrapped as
            // ShellFolderView.
            hr = Marshal.QueryInterface(
                    Marshal.GetIDispatchForObject(folderApp),
                    ref NativeMethods.IID_IShellFolderDual,
                    out IntPtr shellFolder);
            if (hr != (int) NativeMethods.Hr.Ok)
            {
                _logger.Error($"Failed to get interface: {hr}");
                return null;
            }

            if (!(Marshal.GetTypedObjectForIUnknown(shellFolder, typeof(ShellFolderView)) is ShellFolderView folder))
            {
                _logger.Error("Failed to get ShellFolderView");
                return null;
            }

            var application = folder.Application as NativeMethods.IDispatch;
            return application;
        }

        /// <summary>
        /// Launches any executable with Explorer.exe the automation so that not elevated user interface process will
        /// start it.
        /// </summary>
        /// <param name="file">Path to the executable or registered object</param>
        /// <param name="args">Command line arguments to pass flat string, i.e. quotations not allowed</param>
        /// <param name="directory">Working directory</param>
        /// <param name="operation">Operation to take</param>
        /// <param name="showCommand">Show command passed to the shell.</param>
        /// <returns>If it succeed to start process or not.</returns>
        private static bool RunFromExplorer(string file, string args, string directory, string operation, int showCommand)
        {
            try
            {
                // Allow Explorer.exe to steal the foreground window so that the launched window gets on top.
                if (!NativeMethods.AllowSetForegroundWindow(-1))
                {
                    _logger.Error("Could not allow setting foreground window");
                }

                var application = GetDesktopAutomationObject();

                if (application == null)
                {
                    _logger.Error("Failed to launch " + file);
                    return false;
                }

                var dispatch = application as IShellDispatch2;

                dispatch.ShellExecute(file, args, directory, operation, showCommand);

                return true;
            }
            catch (COMException ex)
            {
                _logger.Error(ex, "Something went wrong while launching " + file);
            }

            return false;
        }

        /// <summary>
        /// Launches <see cref="System.Uri"/> with Explorer.exe the automation so that not elevated user interface
        /// process will start it.
        /// </summary>
        /// <param name="url">Uri to launch, either web or local one</param>
        public static bool LaunchUrl(string url)
        {
            // A null or malformed string throws from the Uri constructor instead of returning
            // false.
            return LaunchUrl(new Uri(url));
        }

        /// <summary>
        /// Launches <see cref="System.Uri"/> with Explorer.exe the automation so that not elevated user interface
        /// process will start it.
        /// </summary>
        /// <param name="url">Uri to launch, either web or local one</param>
        public static bool LaunchUrl(Uri url)
        {
            if (url == null)
            {
                _logger.Warn("Url is null");
                return false;
            }

            // File URIs are passed as local paths; all other URIs are passed in absolute form.
            var link = url.IsFile ? url.LocalPath : url.AbsoluteUri;

            _logger.Info("Launching " + link);
            // A show command of 1 shows the window normally.
            return RunFromExplorer(link, "", "", "open", 1);
        }

        public static bool LaunchExecutable(string path, string args, string directory, string operation, int showCommand = 1)
        {
            _logger.Info("Launching " + path);
            _logger.Debug("Params: " + args);
            return RunFromExplorer(path, args, directory, operation, showCommand);
        }
    }
}
