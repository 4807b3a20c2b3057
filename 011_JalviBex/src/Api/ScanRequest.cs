/*
 * Serializes a scan request to UTF-8 JSON holding only the session, method name and a parameter
 * object. Derived classes supply the parameters by overriding PrepareParams, which ToJson calls on
 * every serialization before writing the object by its runtime type.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Text;

namespace JalviBex.Api
{
    [DataContract]
    public class ScanRequest<T> : IScanRequest where T : new()
    {
        protected ScanRequest(String method)
        {
            _method = method;
            // Starts as empty so the "sess" member is written as an empty string rather than null
            // before a session is set.
            Session = "";
            RequestId = IntPtr.Zero;
        }

        protected virtual T PrepareParams()
        {
            return new T();
        }

        [DataMember(Name = "sess")]
        string _session;
        public string Session
        {
            get
            {
                return _session;
            }
            set
            {
                _session = value;
            }
        }

        protected uint _taskId;

        [DataMember(Name = "methd")]
        private readonly string _method;

        public IntPtr RequestId { get; set; }

        [DataMember(Name = "par")]
        private T _params;

        public String ToJson()
        {
            // Parameters are rebuilt on every call, so each JSON reflects state changed since the
            // previous call.
            _params = PrepareParams();
            DataContractJsonSerializer ser = new DataContractJsonSerializer(this.GetType());

            {
                using (MemoryStream stream = new MemoryStream())
                {
                    ser.WriteObject(stream, this);
                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }
        }

        /// <summary>
        /// Scan task Id
        /// </summary>
        public uint TaskId
        {
            get
            {
                return _taskId;
            }
            set
            {
                _taskId = value;
            }
        }
    }
}
