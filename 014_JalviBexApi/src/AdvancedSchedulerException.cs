/*
 * Exception carrying the scheduler result code that caused it, with the code's enum name in the
 * message. The code survives serialization because GetObjectData stores it and the protected
 * constructor reads it back under the same name.
 */
using System;
using System.Runtime.Serialization;

namespace JalviBex.Api
{
    [Serializable]
    public class AdvancedSchedulerException : Exception
    {
        public AdvancedSchedulerErrorCode ErrorCode { get; private set; }

        public AdvancedSchedulerException(AdvancedSchedulerErrorCode code) : base($"Advanced scheduler error: {code}")
        {
            ErrorCode = code;
        }

        public AdvancedSchedulerException(AdvancedSchedulerErrorCode code, Exception inner) : base($"Advanced scheduler error: {code}", inner)
        {
            ErrorCode = code;
        }

        protected AdvancedSchedulerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            ErrorCode = (AdvancedSchedulerErrorCode)info.GetValue(nameof(ErrorCode), typeof(AdvancedSchedulerErrorCode));
        }
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The code is added before the base data so the serialization constructor can restore
            // it by name.
            info?.AddValue(nameof(ErrorCode), ErrorCode);
            base.GetObjectData(info, context);
        }

    }
}
