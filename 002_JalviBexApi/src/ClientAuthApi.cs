/*
 * Wraps the native client-auth library in a managed API tied to one namespace. Each call passes
 * that stored namespace first, then the caller's arguments, to a delegate on the ClientAuthDll it
 * owns. Profile-name and child-check failures are logged and become empty or false results, while
 * Login returns the raw error code.
 */
using System;
using System.Runtime.InteropServices;
using NLog;

namespace JalviBex.Api
{
    public class ClientAuthApi : IDisposable
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private ClientAuthDll _dll;
        /// <summary>
        /// Passed as the first argument to every native call and fixed at construction.
        /// </summary>
        private readonly string CurrentNamespace;

        public ClientAuthApi()
        {
            _dll = new ClientAuthDll();
            CurrentNamespace = OneClient.Resolvers.CurrentNamespace;
        }

        public ClientAuthApi(string ns)
        {
            _dll = new ClientAuthDll();
            CurrentNamespace = ns;
        }

        public void Dispose()
        {
            if (_dll == null)
            {
                return;
            }

            _dll.Dispose();
            _dll = null;
        }

        public string GetProfileName(string sid)
        {
            var ptr = IntPtr.Zero;
            var result = _dll.GetProfileName(CurrentNamespace, sid, ref ptr);
            if (result != ClientAuthError.Success)
            {
                _logger.Error("Failed to get profile name : " + _dll.ErrorAsString(result));
                return string.Empty;
            }

            var name = string.Empty;
            try
            {
                // Copies the UTF-16 text out of the native buffer, then hands the pointer back to
                // the library's FreeString to release it.
                name = Marshal.PtrToStringUni(ptr);
                _dll.FreeString(ptr);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to marshal name");
            }

            return name;
        }

        public ClientAuthError Login(string sid, string uuid, string password, bool isChild = false)
        {
            // The native side takes an I4 flag, so true becomes 1 and false becomes 0.
            return _dll.Login(CurrentNamespace, sid, uuid, password, isChild ? 1 : 0);
        }

        public bool IsChild(string sid)
        {
            int isChild = 0;
            ClientAuthError result = _dll.IsChild(CurrentNamespace, sid, ref isChild);

            switch (result)
            {
                case ClientAuthError.Success:
                // An unknown account is an expected outcome, so it is not logged, and with isChild
                // still 0 it yields false.
                case ClientAuthError.AccountNotFound:
                    break;
                default:
                    _logger.Error("Failed to check if user is child " + _dll.ErrorAsString(result));
                    break;
            }

            return isChild != 0;
        }
    }
}
