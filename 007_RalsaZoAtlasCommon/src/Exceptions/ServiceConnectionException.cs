/*
 * Exception for a failed connection to the service, with a default message asking the user to have
 * an administrator check the Windows service and settings; the data contract attribute puts it in
 * the same contract namespace as the other exceptions here.
 */
using System;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.Exceptions
{
    [DataContract(Namespace = "http://www.uploader-vendor.example/JetUploader10")]
    public class ServiceConnectionException : ApplicationException
    {
        public const string DEFAULT_MESSAGE = "Contact your Administrator to ensure:\n\r\t- The Windows Service is running\n\r\t- Your settings are correct";

        public ServiceConnectionException()
            : base(DEFAULT_MESSAGE)
        { }

        public ServiceConnectionException(string message)
            : base(message)
        { }

        public ServiceConnectionException(string message, Exception inner)
            : base(message, inner)
        { }

        /// <summary>
        /// Keeps the default text as the message while carrying the underlying error as the inner
        /// exception.
        /// </summary>
        public ServiceConnectionException(Exception inner)
            : base(DEFAULT_MESSAGE, inner)
        { }

        protected ServiceConnectionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
