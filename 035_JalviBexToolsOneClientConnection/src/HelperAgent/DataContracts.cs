/*
 * Shapes of the data that crosses the named pipe to the helper service: a ConnectionRequest goes
 * in, and a ConnectionResult comes back with the outcome, error codes and optional certificate
 * details. All classes are data contracts, so only members marked DataMember are carried across.
 */
using System;
using System.Runtime.Serialization;

namespace JalviBex.Tools.OneClient.ConnectionChecker.HelperAgent
{
    /// <summary>
    /// One GET request; a null Proxy means a direct connection.
    /// </summary>
    [DataContract]
    public class ConnectionRequest
    {
        [DataMember]
        public Uri Uri { get; set; }

        [DataMember]
        public Uri Proxy { get; set; }

        [DataMember]
        public bool IgnoreCertificateErrors { get; set; }
    }

    /// <summary>
    /// Success means an HTTP response came back, whatever its status code.
    /// </summary>
    [DataContract]
    public class ConnectionResult
    {
        [DataMember]
        public ConnectionStatus Status { get; set; }

        /// <summary>
        /// A ushort is wide enough for every three-digit HTTP status code.
        /// </summary>
        [DataMember]
        public ushort HttpStatusCode { get; set; }

        [DataMember]
        public uint Win32ErrorCode { get; set; }

        [DataMember]
        public SslErrorFlags SslErrorFlags { get; set; }

        /// <summary>
        /// Null when the server showed no certificate.
        /// </summary>
        [DataMember]
        public CertificateInfo ServerCert { get; set; }

        [DataMember]
        public string Error { get; set; }
    }

    [DataContract]
    public class CertificateInfo
    {
        [DataMember]
        public string Subject { get; set; }

        [DataMember]
        public string Issuer { get; set; }

        [DataMember]
        public DateTime Starts { get; set; }

        [DataMember]
        public DateTime Expires { get; set; }

        [DataMember]
        public int KeySize { get; set; }
    }

    /// <summary>
    /// Without a DataContract attribute, this enum is serialized by member name, so renaming a
    /// member changes what goes over the pipe.
    /// </summary>
    public enum ConnectionStatus
    {
        Success,
        Canceled,
        Failed
    }

    /// <summary>
    /// Each value is a single bit, so several errors combine, e.g. InvalidCa | CertDateInvalid =
    /// 0x28.
    /// </summary>
    [Flags]
    public enum SslErrorFlags
    {
        None = 0,
        CertRevFailed = 0x1,
        InvalidCert = 0x2,
        CertRevoked = 0x4,
        InvalidCa = 0x8,
        CertCnInvalid = 0x10,
        CertDateInvalid = 0x20
    }
}
