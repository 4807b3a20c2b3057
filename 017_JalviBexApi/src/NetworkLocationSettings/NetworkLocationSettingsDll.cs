/*
 * Loads a native network location settings library through DllLoader, which is given both a 32-bit
 * and a 64-bit library name. The constructor resolves four exported functions into delegate
 * fields, so callers invoke native code through Create, Destroy and
 * IsSettingManagedByNetworkLocationSettings. ErrorAsString wraps the fourth export. Dispose
 * releases the loader once.
 */
using JalviBex.Utils;
using System;
using System.Runtime.InteropServices;

namespace JalviBex.Api.NetworkLocationSettings
{
    internal sealed class NetworkLocationSettingsDll : IDisposable
    {
        /// <summary>
        /// Both names go to DllLoader in the constructor.
        /// </summary>
        const String DllName32 = "fs_network_location_settings_api_32.dll";
        const String DllName64 = "fs_network_location_settings_api_64.dll";

        #region Callback Signature Delegates

        /// <summary>
        /// The callback is marshaled as a raw function pointer, so the delegate passed in must stay
        /// referenced for as long as native code may call it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.SysInt)]
        public delegate IntPtr CreatePtr([MarshalAs(UnmanagedType.LPWStr), In]String nameSpace,
            [MarshalAs(UnmanagedType.FunctionPtr)] NetworkLocationSettingsListChangedPtr onManagedSettingsListChanged,
            out NetworkLocationSettingsErrorCode error);
        public readonly CreatePtr Create;

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate NetworkLocationSettingsErrorCode DestroyPtr([MarshalAs(UnmanagedType.SysInt), In]IntPtr handle);
        public readonly DestroyPtr Destroy;

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate NetworkLocationSettingsErrorCode IsSettingManagedByNetworkLocationSettingsPtr(IntPtr handle, String settingName, out bool result);
        public readonly IsSettingManagedByNetworkLocationSettingsPtr IsSettingManagedByNetworkLocationSettings;

        /// <summary>
        /// Returning IntPtr rather than string keeps the marshaler from taking ownership of the
        /// native text; ErrorAsString copies it instead.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.SysInt)]
        private delegate IntPtr ErrorAsStringPtr(NetworkLocationSettingsErrorCode error);
        private ErrorAsStringPtr ErrorAsStringInternal;

        /// <summary>
        /// SizeParamIndex = 1 tells the marshaler that count gives the length of settingNames.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate void NetworkLocationSettingsListChangedPtr([MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1)] String[] settingNames, int count);

        #endregion Callback Signature Delegates

        readonly DllLoader _loader;

        /// <summary>
        /// Later calls to Dispose return early.
        /// </summary>
        volatile bool _isDisposed = false;
        public void Dispose()
        {
            if (_isDisposed) { return; }
            _isDisposed = true;
            _loader.Dispose();
        }

        public NetworkLocationSettingsDll()
        {
            _loader = new DllLoader(DllName32, DllName64, true);
            // Each export is looked up by the name given in its array.
            Create = _loader.ResolveFunction<CreatePtr>(new string[] { "FsNetLocSetApi_Create" });
            Destroy = _loader.ResolveFunction<DestroyPtr>(new string[] { "FsNetLocSetApi_Destroy" });
            IsSettingManagedByNetworkLocationSettings = _loader.ResolveFunction<IsSettingManagedByNetworkLocationSettingsPtr>(new string[] { "FsNetLocSetApi_IsSettingManagedByNetworkLocationSettings" });
            ErrorAsStringInternal = _loader.ResolveFunction<ErrorAsStringPtr>(new string[] { "FsNetLocSetApi_ErrorAsString" });
        }

        public string ErrorAsString(NetworkLocationSettingsErrorCode error)
        {
            // Copies UTF-16 characters up to the terminator; a zero pointer yields null.
            return Marshal.PtrToStringUni(ErrorAsStringInternal(error));
        }
    }
}
