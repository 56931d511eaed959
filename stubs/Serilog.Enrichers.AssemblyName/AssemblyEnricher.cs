// Stand-in for Serilog.Enrichers.AssemblyName (package not served): adds the entry assembly's
// name and version to every log event.
using System.Reflection;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Serilog
{
    public static class AssemblyNameLoggerConfigurationExtensions
    {
        public static LoggerConfiguration WithAssemblyName(this LoggerEnrichmentConfiguration enrich)
        {
            return enrich.With(new AssemblyEnricher("AssemblyName", a => a.GetName().Name));
        }

        /// <param name="useSemVer">the informational version (if the assembly has one) instead of the four-part version</param>
        public static LoggerConfiguration WithAssemblyVersion(this LoggerEnrichmentConfiguration enrich, bool useSemVer = false)
        {
            return enrich.With(new AssemblyEnricher("AssemblyVersion", a =>
                (useSemVer ? a.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion : null)
                ?? a.GetName().Version.ToString()));
        }
    }

    internal class AssemblyEnricher : ILogEventEnricher
    {
        private readonly LogEventProperty _property;

        public AssemblyEnricher(string name, System.Func<Assembly, string> value)
        {
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            _property = new LogEventProperty(name, new ScalarValue(value(assembly)));
        }

        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            logEvent.AddPropertyIfAbsent(_property);
        }
    }
}
