/*
 * Writes messages and formatted exceptions to the Windows Application event log. Each overload
 * fills in defaults (Information type, JetUploader source, Error type for exceptions) before all
 * reach one private writer. That writer registers the event source on first use, maps the event
 * type to an entry type and swallows any failure. Profiling values take a separate path: they are
 * serialized to JSON and sent to the caller's logger, only when it has a backend and profile
 * logging is on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;
using RalsaZo.Atlas.Common.Logging;
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.Common
{
    /// <summary>
    /// Writes to the Windows Application event log, one event source per <see cref="EventSource"/>.
    /// Profiling values go to the caller's Serilog logger instead.
    /// </summary>
    public static class AtlasEventLog
    {
        public enum EventType
        {
            Information,
            Warning,
            Error,
            Failure,
            /// <summary>
            /// Meant for the logger path; passed to the event log, it falls to Information in
            /// EntryType.
            /// </summary>
            Profiling
        }

        public enum EventSource
        {
            JetUploader,
            Application,
            UploadEngine,
            Client,
            Framework
        }

        /// <summary>
        /// The log every source is registered under.
        /// </summary>
        private const string LOG_NAME = "Application";

        public static void Write(string message)
        {
            Write(message, EventType.Information);
        }

        public static void Write(string message, EventType eventType)
        {
            Write(message, eventType, EventSource.JetUploader);
        }

        public static void Write(string message, EventType eventType, EventSource eventSource)
        {
            WriteEntry(message, eventType, eventSource);
        }

        public static void Write(string message, Exception exception)
        {
            Write(message, exception, EventType.Error);
        }

        public static void Write(string message, Exception exception, EventType eventType)
        {
            WriteEntry(ExceptionMessageFormatter.FormatExceptionLog(exception, message), eventType, EventSource.JetUploader);
        }

        public static void Write(AtlasLogger logger, List<ProfileValue> values, EventType eventType)
        {
            // Nothing is written when the logger or its backend is null or profile logging is off;
            // the event log is never touched here.
            if (logger?.Backend != null && logger.IsProfileLogging)
            {
                logger.Backend.Information("{EventType} {Values}", eventType, JsonConvert.SerializeObject(values));
            }
        }

        public static void Exception(string method, Exception exception)
        {
            Exception(method, exception, EventSource.JetUploader);
        }

        public static void Exception(string method, Exception exception, EventSource eventSource)
        {
            Exception(method, exception, eventSource, EventType.Error);
        }

        public static void Exception(string method, Exception exception, EventSource eventSource, EventType eventType)
        {
            WriteEntry(ExceptionMessageFormatter.FormatExceptionLog(exception, method), eventType, eventSource);
        }

        private static void WriteEntry(string message, EventType eventType, EventSource eventSource)
        {
            try
            {
                string source = eventSource.ToString();
                // Creating a source usually needs administrative rights; when that fails, the
                // catch below drops the entry.
                if (!EventLog.SourceExists(source))
                {
                    EventLog.CreateEventSource(source, LOG_NAME);
                }
                // A null message is written as an empty entry.
                EventLog.WriteEntry(source, message ?? string.Empty, EntryType(eventType));
            }
            catch (Exception)
            {
                // Logging is called from error paths; a log that cannot be written must not add a failure.
            }
        }

        private static EventLogEntryType EntryType(EventType eventType)
        {
            switch (eventType)
            {
                case EventType.Warning:
                    return EventLogEntryType.Warning;
                case EventType.Error:
                    return EventLogEntryType.Error;
                case EventType.Failure:
                    // Failure maps to a failure audit entry; Information and Profiling fall to the
                    // default.
                    return EventLogEntryType.FailureAudit;
                default:
                    return EventLogEntryType.Information;
            }
        }
    }
}
