/*
 * Exception type carrying an SDK error code alongside its message. When built from an SDKEnum
 * value, the code is the value's name and the message is its Description text from
 * SDKExceptionEnums.GetEnumDescription. ToString appends both as <code:message>.
 */
using System;
using System.Runtime.Serialization;
using log4net;

namespace Brariza.Cobp.SDK
{
    public class SDKException : Exception
    {
        private static ILog log = LogManager.GetLogger("SDKException");

        private String errorCode;
        private String message;

        /// <summary>
        /// Hides Exception.Message with new. A catch typed as Exception reads the base message
        /// instead, which is the default one for constructors that pass no message to base, such as
        /// the SDKEnum and single-string ones.
        /// </summary>
        public new String Message
        {
            set { message = value; }
            get { return message; }
        }
        public String ErrorCode
        {
            set { errorCode = value; }
            get { return errorCode; }
        }

        /// <summary>
        /// The code is the member's name, for example SDK0100004; the message is its Description,
        /// or the name again when there is none.
        /// </summary>
        public SDKException(SDKEnum sdkEnum)
        {

            ErrorCode = sdkEnum.ToString();
            Message = SDKExceptionEnums.GetEnumDescription(sdkEnum);
        }

        /// <summary>
        /// Sets only the code and leaves Message null; getFileUploadRequest passes descriptive text
        /// here, which becomes ErrorCode.
        /// </summary>
        public SDKException(String errorCode)
        {

            ErrorCode = errorCode;
        }

        public SDKException(String errorCode, String message)
            : base(message)
        {
            ErrorCode = errorCode;
            Message = message;
        }

        public SDKException(String errorCode, String message, Exception innerException)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
            Message = message;
        }

        public SDKException(String errorCode, SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

            ErrorCode = errorCode;
        }

        public SDKException(SDKExceptionEnums sdkExceptionEnums)
        {
        }

        /// <summary>
        /// For code SDK0100004 and message m, this gives the base text followed by
        /// &lt;SDK0100004:m&gt;.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + "<" + ErrorCode + ":" + Message + ">";
        }
    }
}
