/*
 * Exception type that callers can catch separately, with the standard constructors, including the
 * protected serialization constructor that [Serializable] exceptions need.
 */
using System;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.ManagementServiceLibrary.Shared
{
    [Serializable]
    public class ServiceAliasViolationException : Exception
    {
        public ServiceAliasViolationException() { }

        public ServiceAliasViolationException(string errorMsg) : base(errorMsg) { }

        public ServiceAliasViolationException(string message, Exception innerException) : base(message, innerException) { }

        protected ServiceAliasViolationException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        { }
    }
}
