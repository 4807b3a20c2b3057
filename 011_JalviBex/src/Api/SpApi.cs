/*
 * Wraps a native scanning-platform library behind typed getters and setters for named settings,
 * plus connection events and change subscriptions. Connect creates a native context and registers
 * callbacks; the library later reports connect, disconnect and setting changes on its own threads.
 * Those reports are handed to the thread pool, where the changed-settings JSON is flattened into
 * dotted names and matched against subscriptions. Getters and setters move strings across the
 * boundary as pinned, zero-terminated UTF-8 buffers. Subscriptions are kept locally, and the full
 * set of names is resent to the native side whenever a name gains its first subscriber or loses
 * its last.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace JalviBex.Api
{
    public class SpApi : ISettingsProvider, IDisposable
    {
        # region PrivateImplementation
        /// <summary>
        /// Every native call in this class goes through this wrapper; Dispose disposes it last
        /// because Disconnect still needs it.
        /// </summary>
        internal readonly SpApiDll _dll;
        /// <summary>
        /// Volatile because it is written on thread-pool threads by the connect and disconnect
        /// handlers and read on caller threads.
        /// </summary>
        private volatile bool _isConnected;
        /// <summary>
        /// Native context handle, filled by Connect and set to zero by Disconnect; SettingsChanged
        /// compares against it to drop reports for any other context.
        /// </summary>
        internal IntPtr _handle;

        /// <summary>
        /// Guards _subscriptions, which caller threads change in Subscribe and Unsubscribe and
        /// thread-pool work reads in OnSettingsChanged.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Keyed by the subscribed setting name, with one entry per Subscribe call; a key exists
        /// only while its list has at least one subscription.
        /// </summary>
        private readonly Dictionary<string, List<SubscriptionInfo>> _subscriptions = new Dictionary<string, List<SubscriptionInfo>>();
        /// <summary>
        /// Created once in the constructor and kept in a field, so the delegate given to native
        /// code in Connect stays reachable while that code can call it.
        /// </summary>
        private readonly SpApiDll.OnSettingChangedHandler _changeHandler;
        // Holds the connect and disconnect delegates handed to native code in Connect, so they
        // stay reachable while the service can still call them.
        private SpApiDll.InitCallbacks _initCallbacks;

        /// <summary>
        /// Owns a pinned UTF-8 copy of a managed string, so its address can be handed to native
        /// code for the duration of a using block.
        /// </summary>
        internal sealed class Utf8String : IDisposable
        {
            private volatile bool _disposed;
            private GCHandle _handle;

            /// <summary>
            /// The bytes end with a terminating zero, as native code reads them as a
            /// zero-terminated string. A null value throws ArgumentNullException from GetBytes.
            /// </summary>
            public Utf8String(string value)
            {
                var encoding = Encoding.UTF8.GetBytes(value);
                // Growing the array by one adds a zero byte at the end, since new bytes are
                // zero-initialised.
                Array.Resize(ref encoding, encoding.Length + 1);
                _handle = GCHandle.Alloc(encoding, GCHandleType.Pinned);
                _disposed = false;
            }

            ~Utf8String()
            {
                // The finalizer reuses Dispose so the pinned buffer is released even when a caller
                // forgets to dispose.
                Dispose();
            }

            public void Dispose()
            {
                // The flag makes Dispose safe to call twice, for example explicitly and then again
                // from the finalizer.
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
                if (_handle.IsAllocated)
                {
                    _handle.Free();
                }
            }

            public IntPtr Handle => _handle.AddrOfPinnedObject();

            /// <summary>
            /// Lets a Utf8String be passed straight to native methods that take an IntPtr, as the
            /// setting getters and setters do.
            /// </summary>
            public static implicit operator IntPtr (Utf8String value)
            {
                return value.Handle;
            }
        }

        /// <summary>
        /// Scans bytes until the first zero to find the length, copies that many bytes and decodes
        /// them as UTF-8; for bytes 41 42 00 it reads length 2 and returns "AB". Any exception
        /// while reading yields null.
        /// </summary>
        internal static string StringFromUtf8(IntPtr nativeUtf8)
        {
            try
            {
                int len = 0;
                while (Marshal.ReadByte(nativeUtf8, len) != 0)
                {
                    ++len;
                }

                byte[] buffer = new byte[len];
                Marshal.Copy(nativeUtf8, buffer, 0, buffer.Length);
                return Encoding.UTF8.GetString(buffer);
            }
            catch (Exception x)
            {
                return null;
            }
        }

        public SpApi()
        {
            _dll = new SpApiDll();
            _changeHandler = new SpApiDll.OnSettingChangedHandler(SettingsChanged);
        }

        /// <summary>
        /// Disconnect runs first because it calls into the native library, which is disposed
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
            _dll.Dispose();
        }

        #endregion PrivateImplementation

        /// <summary>
        /// Asks the native library for its version each time the property is read.
        /// </summary>
        public uint Version => _dll.QueryApiVersion();

        internal void CheckStatus(SpApiStatus status, string settingName = "")
        {
            if (status == SpApiStatus.Ok)
            {
                return;
            }
            // Any status other than Ok becomes an SpApiException, so a failed native call stops
            // the calling method at that point.
            throw new SpApiException(status);
        }

        // connection

        private class SubscriptionInfo
        {
            /// <summary>
            /// A fresh id per subscription, so one handler subscribed twice to the same name can
            /// still be removed one registration at a time.
            /// </summary>
            public SubscriptionId Id { get; private set; }
            public string SettingName { get; private set; }
            public SettingChangedHandler ChangeHandler { get; private set; }

            public SubscriptionInfo(string settingName, SettingChangedHandler changeHandler)
            {
                this.Id = SubscriptionId.NewId();
                this.SettingName = settingName;
                this.ChangeHandler = changeHandler;
            }
        }

        // wire protocoll
        [DataContract]
        private struct SubscriptionList
        {
            /// <summary>
            /// Serialized by ChangeSubscriptions as {"sub":[...]}, the list of every subscribed
            /// name.
            /// </summary>
            [DataMember(Name = "sub")]
            public string[] Subscriptions;
        }

        /// <summary>
        /// Carries a name and a handler together through the single object state argument of
        /// ThreadPool.QueueUserWorkItem.
        /// </summary>
        private struct SettingChangedInvokeData
        {
            public string SettingName;
            public SettingChangedHandler Handler;
        }

        public void Connect()
        {
            // The "ASYNC=1" option buffer is pinned only for this block, so the native code has to
            // read it during the two calls made here.
            using (var asyncOption = new Utf8String("ASYNC=1"))
            {
                var init_params = new SpApiDll.InitParams()
                {
                    StructSize = (uint)Marshal.SizeOf(typeof(SpApiDll.InitParams)),
                    ApiVersion = 2u,
                    Params = asyncOption,
                    UserData = IntPtr.Zero,
                    Callbacks = _initCallbacks = new SpApiDll.InitCallbacks()
                    {
                        OnConnect = (spApi) => { ThreadPool.QueueUserWorkItem(OnConnectedHandler, spApi); },
                        OnDisconnect = (spApi) => { ThreadPool.QueueUserWorkItem(OnDisconnectedHandler, spApi); },
                    }
                };

                // If initialisation fails, CheckStatus throws and the change callback below is
                // never registered.
                CheckStatus(_dll.InitializeScanningPlatformContext(ref init_params, out _handle));

                // Registers _changeHandler with the new context; from here on, setting changes
                // arrive in SettingsChanged.
                var scb = new SpApiDll.SettingsChangedCallbacksCommand()
                {
                    StructSize = (uint)Marshal.SizeOf(typeof(SpApiDll.SettingsChangedCallbacksCommand)),
                    OnSettingChanged = _changeHandler,
                    UserData = IntPtr.Zero,
                };

                CheckStatus(_dll.ExecuteCommandSettingCallback(_handle, SpApiDll.ControlId.SetSettingsChangedCallback, ref scb, (uint)Marshal.SizeOf(scb)));
            }
        }

        public void Disconnect()
        {
            // _isConnected is changed only by the disconnect callback, so IsConnected may still
            // read true for a short time after this returns.
            _dll.UninitializeScanningPlatformContext(_handle);
            _handle = IntPtr.Zero;
        }

        /// <summary>
        /// Becomes true only after the native connect callback has run on the thread pool, so it
        /// can still be false right after Connect returns.
        /// </summary>
        public bool IsConnected => _isConnected;

        /// <summary>
        /// Runs on a thread-pool thread queued by the native connect callback, so OnConnected
        /// subscribers are not called on the native thread.
        /// </summary>
        private void OnConnectedHandler(object state)
        {
            _isConnected = true;
            OnConnected?.Invoke(this, EventArgs.Empty);
        }

        // message handling. called in a context different from over scanning framework
        private void OnDisconnectedHandler(object state)
        {
            _isConnected = false;
            OnDisconnected?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler OnConnected;
        public event EventHandler OnDisconnected;

        /// <summary>
        /// Called by native code on its own thread. The JSON is copied into a managed string here,
        /// so the queued work never reads the native pointer after this method returns.
        /// </summary>
        private void SettingsChanged(IntPtr handle, IntPtr userData, IntPtr jsonData)
        {
            try
            {
                if (handle != _handle)
                {
                    return;
                }

                if (jsonData == IntPtr.Zero)
                {
                    return;
                }

                string json = StringFromUtf8(jsonData);
                ThreadPool.QueueUserWorkItem(OnSettingsChanged, json);
            }
            catch (Exception x)
            {
            }
        }

        /// <summary>
        /// Flattens nested objects into dotted paths of the leaves: {"a":{"b":1,"c":{"d":2}},"e":3}
        /// gives "a.b", "a.c.d" and "e". An empty child object adds no name, and nesting 100 levels
        /// deep throws.
        /// </summary>
        private static List<string> GetNameList(JObject obj, string baseName = "", uint depth = 0)
        {
            if (depth >= 100)
            {
                throw new Exception("Too deep json structure");
            }

            List<string> names = new List<string>();
            foreach (var entry in obj)
            {
                string name = baseName;
                // At the top level there is no prefix, so the key is used on its own without a
                // leading dot.
                if (name == null || name == "")
                {
                    name = entry.Key;
                }
                else
                {
                    name = name + "." + entry.Key;
                }

                if (entry.Value is JObject child)
                {
                    names.AddRange(GetNameList(child, name, depth + 1));
                }
                else
                {
                    names.Add(name);
                }
            }

            return names;
        }

        /// <summary>
        /// Runs on the thread pool. It finds every subscriber for each changed name while holding
        /// the lock, then queues one call per name and handler after the lock is released.
        /// </summary>
        private void OnSettingsChanged(object state)
        {
            if (!(state is string json))
            {
                return;
            }

            try
            {
                // Parse failures and the depth limit in GetNameList throw here and end the
                // handling of the whole report in the catch below.
                JObject jsonObject = JObject.Parse(json);

                // calculate all changed setting names
                List<string> names = GetNameList(jsonObject);

                // calculate all changed setting names with handlers
                var changed = new Dictionary<string, HashSet<SettingChangedHandler>>();
                lock (_lock)
                {
                    foreach (var name in names)
                    {
                        // A HashSet, so a handler reached through several matching subscriptions
                        // is called once per changed name.
                        var handlers = new HashSet<SettingChangedHandler>();
                        foreach (var entry in _subscriptions)
                        {
                            var subscriptionName = entry.Key;
                            // A plain string prefix test: a subscription to "camera" matches a
                            // changed name "camera.gain" as well as "camera".
                            if (name.StartsWith(subscriptionName))
                            {
                                foreach (var subscription in entry.Value)
                                {
                                    handlers.Add(subscription.ChangeHandler);
                                }
                            }
                        }
                        // Names that no subscription matches get an empty set, so no calls are
                        // queued for them.
                        changed[name] = handlers;
                    }
                }

                // iterate them asynchronously
                foreach (var entry in changed)
                {
                    foreach (var handler in entry.Value)
                    {
                        var data = new SettingChangedInvokeData()
                        {
                            SettingName = entry.Key,
                            Handler = handler
                        };
                        // Each handler call is a separate thread-pool item, so handlers may run in
                        // parallel and in any order.
                        ThreadPool.QueueUserWorkItem(InvokeSettingChangedHandler, data);
                    }
                }
            }
            catch (Exception x)
            {
            }
        }

        /// <summary>
        /// An exception thrown by a subscriber's handler is caught here and does not affect the
        /// other queued calls.
        /// </summary>
        private void InvokeSettingChangedHandler(object state)
        {
            try
            {
                var data = (SettingChangedInvokeData)state;
                data.Handler(data.SettingName);
            }
            catch(Exception x)
            {
            }
        }

        public ScanningSession CreateScanningSession()
        {
            CheckConnectedStatus();
            // The session is given this instance, so it shares this connection and its native
            // handle.
            return new ScanningSession(this);
        }

        // session handling

        // <summary>
        // If not connected, makes an exception
        // </summary>
        internal void CheckConnectedStatus()
        {
            if (!IsConnected)
            {
                throw new Exception("SP API is not connected");
            }
        }

        // accessing data

        public bool GetBool(string settingName)
        {
            // The setting is read as a native integer, and any nonzero value counts as true.
            using (var name = new Utf8String(settingName))
            {
                CheckStatus(_dll.GetSettingInt(name, out int value));
                return value != 0;
            }
        }

        public double GetDouble(string settingName)
        {
            // Reads the setting as JSON text and parses it with the invariant culture, so the
            // decimal separator is always ".".
            return double.Parse(GetJson(settingName), CultureInfo.InvariantCulture);
        }

        public int GetInt32(string settingName)
        {
            using (var name = new Utf8String(settingName))
            {
                CheckStatus(_dll.GetSettingInt(name, out int value));
                return value;
            }
        }

        public long GetInt64(string settingName)
        {
            return long.Parse(GetJson(settingName));
        }

        public string GetJson(string settingName)
        {
            using (var name = new Utf8String(settingName))
            {
                // The native call gives back a buffer that is copied into a managed string and
                // then released with FreeMemory on this context.
                CheckStatus(_dll.QuerySettingValue(name, out IntPtr value));
                var json = StringFromUtf8(value);
                _dll.FreeMemory(_handle, value);
                value = IntPtr.Zero;

                return json;
            }
        }

        public string GetString(string settingName)
        {
            using (var name = new Utf8String(settingName))
            {
                CheckStatus(_dll.GetSettingString(name, out IntPtr value));
                var json = StringFromUtf8(value);
                _dll.FreeMemory(_handle, value);
                value = IntPtr.Zero;

                return json;
            }
        }

        public void SetBool(string settingName, bool value)
        {
            using (var name = new Utf8String(settingName))
            {
                int int_value = value ? 1 : 0;
                CheckStatus(_dll.SetSettingInt(name, ref int_value));
            }
        }

        public void SetDouble(string settingName, double value)
        {
            // Doubles are written as invariant-culture JSON text, for example 1.5 becomes "1.5",
            // through the JSON setter.
            SetJson(settingName, value.ToString(CultureInfo.InvariantCulture));
        }

        public void SetInt32(string settingName, int value)
        {
            using (var name = new Utf8String(settingName))
            {
                CheckStatus(_dll.SetSettingInt(name, ref value));
            }
        }

        public void SetInt64(string settingName, long value)
        {
            // Values beyond the 32-bit range are written as JSON text, since SetInt32 is the only
            // integer path here.
            SetJson(settingName, value.ToString());
        }

        public void SetJson(string settingName, string value)
        {
            using (var name = new Utf8String(settingName))
            using (var utfValue = new Utf8String(value))
            {
                // Both pinned buffers live until the end of this block, so they remain valid while
                // the native call runs.
                CheckStatus(_dll.SetSettingValue(name, utfValue));
            }
        }

        public void SetString(string settingName, string value)
        {
            using (var name = new Utf8String(settingName))
            {
                CheckStatus(_dll.SetSettingString(name, value));
            }
        }

        public void SetMultiString(string settingName, string[] strings)
        {
            // The MultiString is disposed together with the name once the native call returns.
            using (var name = new Utf8String(settingName))
            using (var mfs = new MultiString(strings))
            {
                CheckStatus(_dll.SetSettingMultiString(name, mfs.GetAddress()));
            }
        }

        // subscription handling

        public SubscriptionId Subscribe(string settingName, SettingChangedHandler handler)
        {
            // The id is created before the lock is taken and is returned to the caller as the
            // handle for Unsubscribe.
            var info = new SubscriptionInfo(settingName, handler);

            lock (_lock)
            {
                // A name that is already known only gets a local addition; the native side already
                // receives changes for it.
                if (_subscriptions.ContainsKey(settingName))
                {
                    _subscriptions[settingName].Add(info);
                    return info.Id;
                }

                // prepare new list
                var newList = new List<SubscriptionInfo>();
                newList.Add(info);

                // The native side is told the full new list first, so if that call throws, the
                // dictionary stays unchanged and the name is not added.
                ChangeSubscriptions(_subscriptions.Keys.Concat(new[] { settingName }).ToArray());

                _subscriptions.Add(settingName, newList);

                return info.Id;
            }
        }

        /// <summary>
        /// Searches every list for the id; an unknown id does nothing.
        /// </summary>
        public void Unsubscribe(SubscriptionId id)
        {
            lock (_lock)
            {
                foreach (var entry in _subscriptions)
                {
                    foreach (var info in entry.Value)
                    {
                        if (info.Id == id)
                        {
                            // Returning right after Remove stops the enumeration, so the changed
                            // list is never enumerated again.
                            entry.Value.Remove(info);
                            if (entry.Value.Count > 0)
                            {
                                return;
                            }

                            // the list is empty, need to update the subscriptions and erase it
                            try
                            {
                                // The remaining names are sent without this key. The finally block
                                // removes the key even if the native call throws, so no empty list
                                // is left behind.
                                ChangeSubscriptions(_subscriptions.Keys.Where(key => key != entry.Key).ToArray());
                            }
                            finally
                            {
                                _subscriptions.Remove(entry.Key);
                            }
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends the full list of subscribed names to native code, replacing what it had. For names
        /// "a" and "b" the payload is {"sub":["a","b"]} followed by a zero byte.
        /// </summary>
        private void ChangeSubscriptions(string[] subscriptions)
        {
            // wire object
            var serializer = new DataContractJsonSerializer(typeof(SubscriptionList));
            var serializedSubscription = new SubscriptionList() { Subscriptions = subscriptions };

            // serialize
            byte[] bytes;
            using (MemoryStream ms = new MemoryStream())
            {
                serializer.WriteObject(ms, serializedSubscription);
                bytes = ms.ToArray();
            }
            // this is UTF8 string, need one more zero at the end to make it properly null terminated string
            bytes = bytes.Concat(new byte[] { 0 }).ToArray();
            // Pinned so the JSON bytes cannot move while native code holds their address through
            // the command struct.
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            string str = Encoding.UTF8.GetString(bytes);

            // call native API
            var spp = new SpApiDll.ChangeSettingsSubscriptionCommand()
            {
                StructSize = (uint)Marshal.SizeOf(typeof(SpApiDll.ChangeSettingsSubscriptionCommand)),
                JsonString = handle.AddrOfPinnedObject()
            };

            var len = (uint)Marshal.SizeOf(spp);
            // The command struct is pinned too, because ExecuteCommand takes a raw pointer to it.
            GCHandle h = GCHandle.Alloc(spp, GCHandleType.Pinned);
            try
            {
                CheckStatus(_dll.ExecuteCommand(_handle, SpApiDll.ControlId.ChangeSettingsSubscription, h.AddrOfPinnedObject(), (uint)Marshal.SizeOf(spp)));
            }
            finally
            {
                h.Free();
                // Both pins are released after the native call, whether it succeeded or threw, so
                // the native side must not keep either address.
                handle.Free();
            }
        }

        public SettingFlag GetFlags(string settingName)
        {
            return 0;
        }
    }
}
