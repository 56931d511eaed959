/*
 * Turns the application's logging settings into a Serilog logger that writes compact JSON files.
 * Either the constructor or Logger(...) sets the name prefix, level and folder, but only when
 * logging is enabled. CreateLogger then deletes old files with that prefix, builds the file sink
 * and sets the minimum level. It returns null while logging stays disabled. LoggingFilename is
 * built on first read and cached, so its timestamp and tick count stay fixed for the life of the
 * instance.
 */
using Serilog;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Serilog.Events;
using Serilog.Formatting.Compact;
using Serilog.Core;
using RalsaZo.Atlas.Common.Config;

namespace RalsaZo.Atlas.Common.PCL
{
    public class AtlasLoggingConfig
    {
        private string _loggingFilename;

        private System.Configuration.Configuration configuration;

        private bool LoggingEnabled { get; set; }

        public string LoggingFilename
        {
            get
            {
                if (string.IsNullOrEmpty(_loggingFilename))
                {
                    // Example: prefix Client.V.user yields Client.V.user.<17-digit UTC
                    // timestamp>.<tick count>. under LoggingPath. Only read this when logging is
                    // enabled, because LoggingPath is null otherwise and Path.Combine throws. The
                    // directory is created here so the file sink has a folder to write to.
                    _loggingFilename = Path.Combine(LoggingPath, string.Format("{0}.{1:yyyyMMddHHmmssfff}.{2}.", LogAssemblyName, DateTime.UtcNow, Environment.TickCount));
                    Directory.CreateDirectory(Path.GetDirectoryName(_loggingFilename));
                }
                return _loggingFilename;
            }
        }

        private string LogAssemblyName { get; set; }

        public string LoggingLevel { get; private set; }

        private string LoggingPath { get; set; }

        /// <summary>
        /// TrimLogFiles and the sink's retainedFileCountLimit share this value, so both keep at
        /// most 100 files.
        /// </summary>
        private int RetainedFileCountLimit { get; } = 100;

        private string LoggingPathDefault { get; } = Path.Combine(Path.GetTempPath(), "JetUploader");

        private string AssemblyInfoAttributes { get; } = AtlasVersion.Current.FullVersionWithConfig + "." + Environment.UserName;

        public static string Template { get; } = "{MachineName} {ThreadId} {Timestamp:yyyy-MM-dd HH:mm:ss:fff} [{Level}] {Indent:l}{Message}{NewLine}{Exception}";

        protected internal static class AtlasAppSetting
        {
            public static string Logging { get; } = "AtlasLogging";
            public static string LoggingLevel { get; } = "AtlasLoggingLevel";
            public static string LoggingPath { get; } = "AtlasLoggingPath";
        }

        private int LeadTrim { get; } = "RalsaZo.Atlas.".Length;

        public AtlasLoggingConfig(string assemblyName, string additionalInfo = null)
        {
            // When logging is off or the Logging section is missing, nothing is set:
            // LoggingEnabled stays false and the name, level and path stay null.
            ApplicationConfig applicationConfig = ApplicationConfig.Load();
            if (applicationConfig.Logging != null && applicationConfig.Logging.Enabled)
            {
                LoggingEnabled = true;
                // Drops the leading "RalsaZo.Atlas." (15 characters), so the assembly name must
                // start with that prefix or Substring throws.
                LogAssemblyName = assemblyName.Substring(LeadTrim) + "." + AssemblyInfoAttributes + (!string.IsNullOrEmpty(additionalInfo) ? "."+ additionalInfo : null);
                LoggingLevel = applicationConfig.Logging.Level;
                LoggingPath = !string.IsNullOrEmpty(applicationConfig.Logging.Path) ? applicationConfig.Logging.Path : LoggingPathDefault;
            }
        }

        private void TrimLogFiles()
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(LoggingPath);
            // On a first run the folder may not exist yet, because LoggingFilename creates it only
            // after trimming. In that case nothing is trimmed.
            if (Directory.Exists(LoggingPath))
            {
                // The pattern matches every file starting with this prefix, whatever its
                // timestamp, tick count or rolled day.
                FileInfo[] allFiles = directoryInfo.GetFiles(LogAssemblyName + "*.json");

                var files = allFiles.OrderByDescending(f => f.LastWriteTimeUtc).ToList();
                // The list is sorted newest first, so indices from the limit upward are the
                // oldest. With 103 files the loop deletes indices 102, 101 and 100.
                for (var i = files.Count - 1; i >= RetainedFileCountLimit; i--)
                {
                    File.Delete(files[i].FullName);
                }
            }
        }

        public Logger CreateLogger()
        {
            if (LoggingEnabled)
            {
                TrimLogFiles();
                // Each file rolls daily or at 1,073,741,824 bytes. The sink accepts every level
                // from Verbose up, which leaves the MinimumLevel chosen below as the only filter.
                var configuration = new LoggerConfiguration()
                 .Enrich.WithAssemblyName()
                 .Enrich.WithAssemblyVersion(true)
                 .Enrich.WithMachineName()
                 .Enrich.WithThreadId()
                 .WriteTo.File(
                           formatter: new CompactJsonFormatter(),
                           path: LoggingFilename + ".json",
                           restrictedToMinimumLevel: LogEventLevel.Verbose,
                           fileSizeLimitBytes: 1 * 1024 * 1024 * 1024,
                           rollingInterval: RollingInterval.Day,
                           rollOnFileSizeLimit: true,
                           retainedFileCountLimit: RetainedFileCountLimit)
                 .ReadFrom.AppSettings();

                // LoggingLevel may be missing even when logging is enabled, in which case the default applies;
                // "profile" maps to Verbose so every event is written.
                switch ((LoggingLevel ?? string.Empty).ToLowerInvariant())
                {
                    case "debug":
                        configuration.MinimumLevel.Debug();
                        break;
                    case "profile":
                        configuration.MinimumLevel.Verbose();
                        break;
                    default:
                        configuration.MinimumLevel.Information();
                        break;
                }

                return configuration.CreateLogger();
            }
            return null;
        }

        /// <summary>
        /// Reconfigures this instance with the prefix AddIn.&lt;executable name without
        /// extension&gt;.&lt;version&gt;.&lt;user&gt; and returns a new logger, or null when
        /// disabled. If _loggingFilename was already built, it is not cleared, so the old filename
        /// stays.
        /// </summary>
        public Logger Logger(string executablePath, ApplicationConfig applicationConfig)
        {
            if (applicationConfig.Logging != null && applicationConfig.Logging.Enabled)
            {
                LoggingEnabled = true;
                LogAssemblyName = "AddIn." + Path.GetFileNameWithoutExtension(executablePath) + "." + AssemblyInfoAttributes;
                LoggingLevel = applicationConfig.Logging.Level;
                LoggingPath = !string.IsNullOrEmpty(applicationConfig.Logging.Path) ? applicationConfig.Logging.Path : LoggingPathDefault;
                return CreateLogger();
            }
            return null;
        }
    }
}
