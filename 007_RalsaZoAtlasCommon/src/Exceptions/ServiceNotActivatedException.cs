/*
 * Defines an exception for a failed login, an exception for a server that is not activated, and a
 * fault detail type that carries the not-activated case across the service boundary. Each
 * exception has the usual set of constructors. The constructors that take only an inner exception
 * put that exception's message in front of the default text.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace RalsaZo.Atlas.Common.Exceptions
{
    [DataContract(Namespace = "http://www.uploader-vendor.example/JetUploader10")]
    public class LoginFailedException : ApplicationException
    {
        public const string DEFAULT_MESSAGE = "Username/password cannot be authenticated. Please ensure the Microsoft Dynamics AX Windows Service has started and try again.";
        public const string AX2012_DEFAULT_MESSAGE = "The server is unavailable. Microsoft Dynamics will try to connect to other servers in your configuration.";

        public LoginFailedException()
            : base(DEFAULT_MESSAGE)
        { }
        public LoginFailedException(string message)
            : base(message)
        { }
        public LoginFailedException(string message, Exception inner)
            : base(message, inner)
        { }
        /// <summary>
        /// Reads inner.Message, so inner must not be null; for an inner message "Timeout." the
        /// message becomes "Timeout. Username/password cannot be authenticated..." with one space
        /// between the two parts.
        /// </summary>
        public LoginFailedException(Exception inner)
            : base(inner.Message + " " + DEFAULT_MESSAGE, inner)
        { }
        protected LoginFailedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    public class ServiceNotActivatedException : ApplicationException
    {
        public const string DEFAULT_MESSAGE = "Please activate your Atlas server.";

        public ServiceNotActivatedException()
            : base(DEFAULT_MESSAGE)
        { }

        public ServiceNotActivatedException(string message)
            : base(message)
        { }

        public ServiceNotActivatedException(string message, Exception inner)
            : base(message, inner)
        { }

        /// <summary>
        /// Joins the text the same way as LoginFailedException: the inner message, one space, then
        /// the default text.
        /// </summary>
        public ServiceNotActivatedException(Exception inner)
            : base(inner.Message + " " + DEFAULT_MESSAGE, inner)
        { }

        protected ServiceNotActivatedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    [DataContract(Namespace = "http://www.uploader-vendor.example/JetUploader10")]
    public class ServiceNotActivatedFault : ExceptionDetail
    {
        /// <summary>
        /// Wraps the exception as an ExceptionDetail, so it serializes like the generic fault
        /// detail but can be caught and passed on as its own fault type.
        /// </summary>
        public ServiceNotActivatedFault(Exception exception) : base(exception) { }
    }
}
