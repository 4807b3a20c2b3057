using JalviBex.Api.NetworkLocationSettings;
using JalviBex.OneClient;
using System;
using System.Collections.Generic;

namespace JalviBex.Api
{
    public enum NetworkLocationSettingsErrorCode
    {
        /// <summary>
        /// The operation returned success.
        /// </summary>
        Success = 0,

        /// <summary>
        /// The status of the network location settings has been updated.
        /// </summary>
        Updated = 1,

        /// <summary>
        /// The setting name is not recognized.
        /// </summary>
        UnknownTask = 2,

        /// <summary>
        /// There was an error in the provided parameters.
        /// </summary>
        InvalidParameter = 3,

        /// <summary>
        /// The server is offline.
        /// </summary>
        ServerUnreachable = 4,

        /// <summary>
        /// Access denied.
        /// </summary>
        AccessDenied = 5,

        /// <summary>
        /// Error is not listed.
        /// </summary>
        Failed = 255
    }

    public sealed class NetworkLocationSettingsApi : IDisposable
    {
        NetworkLocationSettingsDll _dll;
        IntPtr _apiHandle = IntPtr.Zero;

        /// <summary>
        /// The delegate stays referenced in this field for the object's lifetime, because native
        /// code holds only a function pointer and the delegate must not be collected while the
        /// handle can still call it.
        /// </summary>
        NetworkLocationSettingsDll.NetworkLocationSettingsListChangedPtr _onManagedSettingsListChangedHandler;

        /// <summary>
        /// Success, Updated and UnknownTask return without throwing, so an unknown setting name
        /// reads as a normal result rather than an error.
        /// </summary>
        static void CheckSuccess(NetworkLocationSettingsErrorCode errorCode)
        {
            switch (errorCode)
            {
                case NetworkLocationSettingsErrorCode.InvalidParameter:
                case NetworkLocationSettingsErrorCode.ServerUnreachable:
                case NetworkLocationSettingsErrorCode.AccessDenied:
                case NetworkLocationSettingsErrorCode.Failed:
                    throw new NetworkLocationSettingsException(errorCode);
            }
        }

        public NetworkLocationSettingsApi(Action<IReadOnlyList<string>> managedSettingsListChangedHandler = null)
        {
            if (null != managedSettingsListChangedHandler)
            {
                // The native count argument is dropped because the marshaled array already carries
                // its length.
                _onManagedSettingsListChangedHandler = (names, count) => managedSettingsListChangedHandler(names);
            }
            _dll = new NetworkLocationSettingsDll();
            NetworkLocationSettingsErrorCode error;
            // With no handler, the null field is passed and native code receives a null callback
            // pointer.
            _apiHandle = _dll.Create(Resolvers.CurrentNamespace, _onManagedSettingsListChangedHandler, out error);
            // If this throws, the loaded library stays loaded because the constructor never
            // finishes and Dispose has no instance to run on.
            CheckSuccess(error);
        }

        /// <summary>
        /// Queries whether the given setting name is managed by the network location settings.
        /// </summary>
        /// <param name="settingName">Name of the setting to check</param>
        /// <returns>True if the network location settings manages the setting; false otherwise.</returns>
        public bool IsSettingManagedByNetworkLocationSettings(String settingName)
        {
            bool result;
            // The result is returned only after CheckSuccess passes; on UnknownTask it holds
            // whatever native code wrote.
            CheckSuccess(_dll.IsSettingManagedByNetworkLocationSettings(_apiHandle, settingName, out result));
            return result;
        }

        public void Dispose()
        {
            // A null loader marks an already disposed instance, so repeated Dispose calls do
            // nothing.
            if (null == _dll)
            {
                return;
            }

            if (IntPtr.Zero != _apiHandle)
            {
                // The handle is destroyed before the library is unloaded, since Destroy lives in
                // that library. The returned error code is ignored.
                _dll.Destroy(_apiHandle);
                _apiHandle = IntPtr.Zero;
            }

            _dll.Dispose();
            _dll = null;
        }
    }

    /// <summary>
    /// Exception for error situations coming from network location settings api
    /// </summary>
    [Serializable]
    public class NetworkLocationSettingsException : Exception
    {
        /// <summary>
        /// Cause of the exception as a NetworkLocationSettingsErrorCode.
        /// </summary>
        public NetworkLocationSettingsErrorCode ErrorCode { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="code">Error code with which to constructor.</param>
        public NetworkLocationSettingsException(NetworkLocationSettingsErrorCode code) : base(string.Format("Network location settings error: {0}", code))
        {
            ErrorCode = code;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="code">Error code with which to constructor.</param>
        /// <param name="inner">Inner exception</param>
        public NetworkLocationSettingsException(NetworkLocationSettingsErrorCode code, Exception inner) : base(string.Format("Network location settings error: {0}", code), inner)
        {
            ErrorCode = code;
        }

        /// <summary>
        /// Constructor used for serialization purposes.
        /// </summary>
        /// <param name="info">SerializationInfo</param>
        /// <param name="context">StreamingContext</param>
        protected NetworkLocationSettingsException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            // Reads back the value that GetObjectData stores under the same key, so both names
            // must stay equal.
            ErrorCode = (NetworkLocationSettingsErrorCode)info.GetValue("ErrorCode", typeof(NetworkLocationSettingsErrorCode));
        }

        /// <summary>
        /// Method used for serialization purposes.
        /// </summary>
        /// <param name="info">SerializationInfo</param>
        /// <param name="context">StreamingContext</param>
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            if (null != info)
            {
                info.AddValue("ErrorCode", ErrorCode);
            }
            base.GetObjectData(info, context);
        }
    }
}
