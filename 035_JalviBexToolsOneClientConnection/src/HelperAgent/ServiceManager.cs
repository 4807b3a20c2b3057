using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace JalviBex.Tools.OneClient.ConnectionChecker.HelperAgent
{
    /// <summary>
    /// Installs the helper executable as two services, one running as LocalSystem and one as
    /// NetworkService. Every service is tried; the failures come back as one AggregateException.
    /// </summary>
    public static class ServiceManager
    {
        internal const string LocalSystemServiceName = "JalviBexConnectivityHelper";
        internal const string NetworkServiceServiceName = "JalviBexConnectivityHelperNetworkService";
        internal const string NetworkServiceArgument = "/NetworkService";

        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        public static void InstallServices(string executablePath, bool reinstall)
        {
            ForEachService(
                () => Install(LocalSystemServiceName, $"\"{executablePath}\"", null, reinstall),
                () => Install(NetworkServiceServiceName, $"\"{executablePath}\" {NetworkServiceArgument}", @"NT AUTHORITY\NetworkService", reinstall));
        }

        public static void UninstallServices()
        {
            ForEachService(
                () => Uninstall(LocalSystemServiceName),
                () => Uninstall(NetworkServiceServiceName));
        }

        private static void ForEachService(params Action[] actions)
        {
            var errors = new List<Exception>();

            foreach (var action in actions)
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    errors.Add(ex);
                }
            }

            if (errors.Count > 0)
            {
                throw new AggregateException(errors);
            }
        }

        /// <summary>
        /// A null account runs the service as LocalSystem.
        /// </summary>
        private static void Install(string serviceName, string commandLine, string account, bool reinstall)
        {
            if (reinstall)
            {
                Uninstall(serviceName);
            }

            var scm = OpenSCManagerW(null, null, SC_MANAGER_CONNECT | SC_MANAGER_CREATE_SERVICE);
            if (scm == IntPtr.Zero)
            {
                throw new Win32Exception();
            }

            try
            {
                var service = CreateServiceW(scm, serviceName, serviceName, SERVICE_ALL_ACCESS, SERVICE_WIN32_OWN_PROCESS,
                    SERVICE_DEMAND_START, SERVICE_ERROR_NORMAL, commandLine, null, IntPtr.Zero, null, account, null);

                if (service == IntPtr.Zero)
                {
                    var error = Marshal.GetLastWin32Error();
                    if (error != ERROR_SERVICE_EXISTS)
                    {
                        throw new Win32Exception(error);
                    }
                }
                else
                {
                    CloseServiceHandle(service);
                }
            }
            finally
            {
                CloseServiceHandle(scm);
            }

            using (var controller = new ServiceController(serviceName))
            {
                if (controller.Status != ServiceControllerStatus.Running)
                {
                    controller.Start();
                    controller.WaitForStatus(ServiceControllerStatus.Running, Timeout);
                }
            }
        }

        /// <summary>
        /// A service that does not exist counts as removed.
        /// </summary>
        private static void Uninstall(string serviceName)
        {
            var scm = OpenSCManagerW(null, null, SC_MANAGER_CONNECT);
            if (scm == IntPtr.Zero)
            {
                throw new Win32Exception();
            }

            try
            {
                var service = OpenServiceW(scm, serviceName, SERVICE_QUERY_STATUS | SERVICE_STOP | DELETE);
                if (service == IntPtr.Zero)
                {
                    var error = Marshal.GetLastWin32Error();
                    if (error == ERROR_SERVICE_DOES_NOT_EXIST)
                    {
                        return;
                    }
                    throw new Win32Exception(error);
                }

                try
                {
                    using (var controller = new ServiceController(serviceName))
                    {
                        if (controller.Status != ServiceControllerStatus.Stopped)
                        {
                            controller.Stop();
                            controller.WaitForStatus(ServiceControllerStatus.Stopped, Timeout);
                        }
                    }

                    if (!DeleteService(service))
                    {
                        throw new Win32Exception();
                    }
                }
                finally
                {
                    CloseServiceHandle(service);
                }
            }
            finally
            {
                CloseServiceHandle(scm);
            }
        }

        private const uint SC_MANAGER_CONNECT = 0x0001;
        private const uint SC_MANAGER_CREATE_SERVICE = 0x0002;
        private const uint SERVICE_QUERY_STATUS = 0x0004;
        private const uint SERVICE_STOP = 0x0020;
        private const uint DELETE = 0x10000;
        private const uint SERVICE_ALL_ACCESS = 0xF01FF;
        private const uint SERVICE_WIN32_OWN_PROCESS = 0x00000010;
        private const uint SERVICE_DEMAND_START = 0x00000003;
        private const uint SERVICE_ERROR_NORMAL = 0x00000001;
        private const int ERROR_SERVICE_DOES_NOT_EXIST = 1060;
        private const int ERROR_SERVICE_EXISTS = 1073;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr OpenSCManagerW(string machineName, string databaseName, uint desiredAccess);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateServiceW(IntPtr scManager, string serviceName, string displayName, uint desiredAccess,
            uint serviceType, uint startType, uint errorControl, string binaryPathName, string loadOrderGroup, IntPtr tagId,
            string dependencies, string serviceStartName, string password);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr OpenServiceW(IntPtr scManager, string serviceName, uint desiredAccess);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeleteService(IntPtr service);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool CloseServiceHandle(IntPtr handle);
    }
}
