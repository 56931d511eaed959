using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.ServiceConfig;

namespace RalsaZo.Atlas.ServerServiceLibrary.Resources
{
    /// <summary>
    /// The product's Windows services, through the service control program sc.exe (the
    /// environment variable ATLAS_SERVICE_CONTROL may name another program taking its commands).
    /// </summary>
    public static class ServiceUtils
    {
        private const string ServiceNamePrefix = "RalsaZo.Atlas$";
        private const int ErrorServiceAlreadyRunning = 1056;
        private const int ErrorServiceDoesNotExist = 1060;
        private const int ErrorServiceNotActive = 1062;

        public static string CurrentPath()
        {
            return AtlasCommon.CurrentPath();
        }

        public static string ServiceName(IServiceConfig serviceConfig)
        {
            return ServiceNamePrefix + serviceConfig.InstanceName;
        }

        /// <summary>
        /// The configs of the registered services of the product, each loaded from the folder of
        /// its service program.
        /// </summary>
        public static IEnumerable<IServiceConfig> ServiceConfigs =>
            Values(ServiceControl("query", "type=", "service", "state=", "all"), "SERVICE_NAME")
                .Where(name => name.StartsWith(ServiceNamePrefix, StringComparison.OrdinalIgnoreCase))
                .Select(name => Config.Load(Path.GetDirectoryName(Values(ServiceControl("qc", name), "BINARY_PATH_NAME").First().Trim('"'))))
                .ToList();

        public static bool ServiceExists(IServiceConfig serviceConfig)
        {
            return !ServiceControl(new[] { ErrorServiceDoesNotExist }, "query", ServiceName(serviceConfig)).Item1.Equals(ErrorServiceDoesNotExist);
        }

        public static void ServiceCreate(IServiceConfig serviceConfig, string serviceFilename)
        {
            ServiceControl("create", ServiceName(serviceConfig), "binPath=", serviceFilename, "start=", "auto", "DisplayName=", "RalsaZo Atlas " + serviceConfig.InstanceName);
        }

        public static void ServiceStart(IServiceConfig serviceConfig)
        {
            ServiceControl(new[] { ErrorServiceAlreadyRunning }, "start", ServiceName(serviceConfig));
        }

        /// <summary>
        /// Stops the service when it runs, then deletes it.
        /// </summary>
        public static void ServiceDelete(IServiceConfig serviceConfig)
        {
            ServiceControl(new[] { ErrorServiceNotActive }, "stop", ServiceName(serviceConfig));
            ServiceControl("delete", ServiceName(serviceConfig));
        }

        /// <summary>
        /// Deletes the service's metadata cache (ServiceName.cache in the data directory).
        /// </summary>
        public static void CacheDelete(IServiceConfig serviceConfig)
        {
            AtlasFile.Delete(ServiceName(serviceConfig) + ".cache", AtlasFile.AtlasIOLocation.DataDirectory);
        }

        /// <summary>
        /// The state of the controller's service as it reports it, or, where ATLAS_SERVICE_CONTROL
        /// is set (Mono's ServiceController answers nothing), from that program's "query" of it.
        /// </summary>
        public static ServiceControllerStatus Status(ServiceController controller, string serviceName, string machineName)
        {
            if (Environment.GetEnvironmentVariable("ATLAS_SERVICE_CONTROL") == null)
                return controller.Status;
            var state = Values(ServiceControl(@"\\" + machineName, "query", serviceName), "STATE").First();
            return (ServiceControllerStatus)int.Parse(state.Split(' ')[0]);
        }

        private static string ServiceControl(params string[] arguments)
        {
            return ServiceControl(new int[0], arguments).Item2;
        }

        /// <summary>
        /// Runs the service control program; an error other than the accepted ones throws
        /// InvalidOperationException with its output.
        /// </summary>
        private static Tuple<int, string> ServiceControl(int[] acceptedErrors, params string[] arguments)
        {
            var startInfo = new ProcessStartInfo(Environment.GetEnvironmentVariable("ATLAS_SERVICE_CONTROL") ?? "sc.exe",
                string.Join(" ", arguments.Select(argument => argument.Length.Equals(0) || argument.Contains(" ") ? "\"" + argument + "\"" : argument)))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            using (var process = System.Diagnostics.Process.Start(startInfo))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // The error number as sc prints it ("[SC] OpenService FAILED 1060:"), else the exit code.
                var failed = Regex.Match(output, @"FAILED (\d+):");
                var error = failed.Success ? int.Parse(failed.Groups[1].Value) : process.ExitCode;
                if (!error.Equals(0) && !acceptedErrors.Contains(error))
                    throw new InvalidOperationException(output.Trim());
                return Tuple.Create(error, output);
            }
        }

        /// <summary>
        /// The values of the "NAME : value" lines of the program's output.
        /// </summary>
        private static IEnumerable<string> Values(string output, string name)
        {
            return output.Split('\n').Select(line => line.Trim())
                .Where(line => line.StartsWith(name + " ") || line.StartsWith(name + ":"))
                .Select(line => line.Substring(line.IndexOf(':') + 1).Trim());
        }
    }
}
