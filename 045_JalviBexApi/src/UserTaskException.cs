/*
 * Defines a serializable exception that carries a UserTaskError code, thrown when a native
 * user-task call returns something other than NoError; the code appears both in the message text
 * and in ErrorCode.
 */
using System;
using System.Runtime.Serialization;


namespace JalviBex.Api
{
    [Serializable]
    public class UserTaskException : Exception
    {
        public UserTaskError ErrorCode
        {
            get;
            set;
        }

        public UserTaskException(UserTaskError error)
            : base(String.Format("Error: {0}", error))
        {
            ErrorCode = error;
        }

        public UserTaskException(UserTaskError error, String message)
            : base(String.Format("Error: {0}, {1}", error, message))
        {
            ErrorCode = error;
        }

        /// <summary>
        /// ErrorCode is left at its default value here, since this overload takes no error code.
        /// </summary>
        public UserTaskException(String message, Exception innerException)
            : base("Error " + message, innerException)
        { }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
