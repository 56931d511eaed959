using System;
using RalsaZo.Atlas.Common;

namespace RalsaZo.Atlas.Common.Exceptions
{
    /// <summary>
    /// Every instance writes its message to the event log as Information as soon as it is
    /// constructed, even if it is never thrown. The internal constructor keeps subclasses inside
    /// this assembly.
    /// </summary>
    public abstract class ServerServiceControllerException : ApplicationException
    {
        internal ServerServiceControllerException(string message)
            : base(message)
        {
            AtlasEventLog.Write(message, AtlasEventLog.EventType.Information, AtlasEventLog.EventSource.JetUploader);
        }
    }

    /// <summary>
    /// The Jet AX service failed to stop execution within the timespan allocated.
    /// </summary>
    public class ServiceFailedToStopException : ServerServiceControllerException
    {
        public ServiceFailedToStopException(string message) : base(message) { }
    }

    /// <summary>
    /// The Jet servie failed to start execution within the timespan allocated.
    /// </summary>
    public class ServiceFailedToStartException : ServerServiceControllerException
    {
        public ServiceFailedToStartException(string message) : base(message) { }
    }
}
