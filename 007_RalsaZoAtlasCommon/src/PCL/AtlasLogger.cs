/*
 * Builds a Serilog logger named after the assembly that constructs it. Init creates Backend, which
 * is null when logging is disabled, and then parses the configured level.
 */
using System;
using System.Reflection;
using Serilog;
using Serilog.Core;
using Serilog.Formatting.Compact;

namespace RalsaZo.Atlas.Common.PCL
{
    public class AtlasLogger
    {
        public enum LoggingLevel
        {
            Debug,
            Information,
            Profile
        };

        public AtlasLoggingConfig Config { get; }

        public Logger Backend { get; set; }

        public LoggingLevel Level { get; set; }

        public AtlasLogger(string additionalInfo = null)
        {
            Config = new AtlasLoggingConfig(Assembly.GetCallingAssembly().GetName().Name, additionalInfo);
            Init();
        }

        private void Init()
        {
            Backend = Config.CreateLogger();
            // The parse ignores case. A missing or unknown level leaves Level at its default,
            // Debug, so IsProfileLogging is true only for an explicit "profile".
            if (Enum.TryParse(Config.LoggingLevel, true, out LoggingLevel level))
            {
                Level = level;
            }

            IsProfileLogging = Level.Equals(LoggingLevel.Profile);
        }

        public bool IsProfileLogging { get; set; }
    }
}
