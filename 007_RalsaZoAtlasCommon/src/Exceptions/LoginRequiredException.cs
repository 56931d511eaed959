using System;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.Exceptions
{
    /// <summary>
    /// A logon must be done to act on an object.
    /// <para>
    /// While this information is alreadya available in the code at compile time, it is good practice to not assume and code defensively with respect to future changes.
    /// </para>
    /// </summary>
    [DataContract(Namespace = "http://www.uploader-vendor.example/JetUploader10")]
    public class LoginRequiredException : ApplicationException
    {
        public const string DEFAULT_MESSAGE = "A login is required.";

        public LoginRequiredException()
            : base(DEFAULT_MESSAGE)
        { }

        public LoginRequiredException(string message)
            : base(message)
        { }

        public LoginRequiredException(string message, Exception inner)
            : base(message, inner)
        { }

        /// <summary>
        /// Unlike the message-only constructor, this one ignores the inner exception's text and
        /// uses only the default message.
        /// </summary>
        public LoginRequiredException(Exception inner)
            : base(DEFAULT_MESSAGE, inner)
        { }

        protected LoginRequiredException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
