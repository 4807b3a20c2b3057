/*
 * Defines an exception that carries a ScanApiError code, puts that code into its message, and
 * writes the code into runtime serialization data so that it survives a serialize and deserialize
 * round trip.
 */
using System;
using System.Runtime.Serialization;

namespace JalviBex.Api
{
    [Serializable]
    public class ScanApiException : Exception
    {
        private readonly ScanApiError _errorCode;

        public ScanApiError ErrorCode => _errorCode;

        public ScanApiException(ScanApiError error)
            : base(string.Format("Scan api error {0}", error))
        {
            this._errorCode = error;
        }

        public ScanApiException(ScanApiError error, Exception innerException)
            : base(string.Format("Scan api error {0}", error), innerException)
        {
            this._errorCode = error;
        }

        /// <summary>
        /// Restores the error code from the "ErrorCode" entry that GetObjectData writes.
        /// </summary>
        protected ScanApiException(SerializationInfo serializationInfo, StreamingContext streamingContext)
        {
            if (serializationInfo == null)
            {
                throw new ArgumentNullException("serializationInfo");
            }
            this._errorCode = (ScanApiError)serializationInfo.GetValue("ErrorCode", typeof(ScanApiError));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The key must stay identical to the one read in the serialization constructor, or
            // restoring the exception will fail.
            info.AddValue("ErrorCode", this._errorCode, typeof(ScanApiError));
        }
    }
}
