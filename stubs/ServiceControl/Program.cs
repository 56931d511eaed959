// Stand-in for the Windows service control manager as its client sc.exe offers it (create, start,
// stop, delete, query, qc), for Linux where there is none. The services it is asked to create are
// kept, with their state, in a tab-separated file: ATLAS_SERVICE_CONTROL_STORE, or services.txt
// beside this program. It runs no service program: start and stop change the recorded state.
// Output lines and exit codes follow sc.exe's (1056, 1060, 1062, 1073).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ServiceControl
{
    internal static class Program
    {
        private static string Store => Environment.GetEnvironmentVariable("ATLAS_SERVICE_CONTROL_STORE")
            ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "services.txt");

        // name -> { state, binary path, display name }
        private static Dictionary<string, string[]> Load() => File.Exists(Store)
            ? File.ReadAllLines(Store).Select(line => line.Split('\t')).ToDictionary(f => f[0], f => f.Skip(1).ToArray(), StringComparer.OrdinalIgnoreCase)
            : new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

        private static void Save(Dictionary<string, string[]> services)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(Store)));
            File.WriteAllLines(Store, services.Select(s => s.Key + "\t" + string.Join("\t", s.Value)));
        }

        // sc's "name= value" options
        private static string Option(string[] args, string name, string defaultValue = "")
        {
            var i = Array.FindIndex(args, a => a.Equals(name + "=", StringComparison.OrdinalIgnoreCase));
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : defaultValue;
        }

        private static int Fail(string operation, int code, string text)
        {
            Console.WriteLine($"[SC] {operation} FAILED {code}:\n\n{text}\n");
            return code;
        }

        private static void Query(string name, string[] service)
        {
            Console.WriteLine($"SERVICE_NAME: {name}\nDISPLAY_NAME: {service[2]}\n        TYPE               : 10  WIN32_OWN_PROCESS\n        STATE              : {(service[0] == "RUNNING" ? 4 : 1)}  {service[0]}\n");
        }

        private static int Main(string[] args)
        {
            // "sc \\server command …" (Mono's parsing leaves one backslash): this machine is the only server.
            if (args.Length > 0 && args[0].StartsWith(@"\")) args = args.Skip(1).ToArray();
            var services = Load();
            var command = args.FirstOrDefault()?.ToLowerInvariant();
            var name = args.Length > 1 && !args[1].EndsWith("=") ? args[1] : null;
            if (command == "query" && name == null)
            {
                // This lists every recorded service, stopped ones included, whereas sc.exe's query
                // without a name shows only active services unless state= is given.
                foreach (var service in services) Query(service.Key, service.Value);
                return 0;
            }
            if (name == null || !new[] { "create", "start", "stop", "delete", "query", "qc" }.Contains(command))
            {
                Console.WriteLine("DESCRIPTION:\n        SC is a command line program used for communicating with the\n        Service Control Manager and services.\nUSAGE:\n        sc <command> [service name] <option1> <option2>...\n        commands: create start stop delete query qc");
                return 1639;
            }
            if (command == "create")
            {
                if (services.ContainsKey(name)) return Fail("CreateService", 1073, "The specified service already exists.");
                services[name] = new[] { "STOPPED", Option(args, "binPath"), Option(args, "DisplayName", name) };
                Save(services);
                Console.WriteLine("[SC] CreateService SUCCESS");
                return 0;
            }
            if (!services.TryGetValue(name, out var entry))
                return Fail("OpenService", 1060, "The specified service does not exist as an installed service.");
            switch (command)
            {
                case "start":
                    if (entry[0] == "RUNNING") return Fail("StartService", 1056, "An instance of the service is already running.");
                    // The state changes at once, so the query printed below shows 4 RUNNING (or 1
                    // STOPPED) where sc.exe usually reports a pending state first.
                    entry[0] = "RUNNING";
                    break;
                case "stop":
                    if (entry[0] != "RUNNING") return Fail("ControlService", 1062, "The service has not been started.");
                    entry[0] = "STOPPED";
                    break;
                case "delete":
                    // The entry is removed at once, whereas sc.exe only marks a service for
                    // deletion while it runs or is held open.
                    services.Remove(name);
                    Console.WriteLine("[SC] DeleteService SUCCESS");
                    break;
                case "qc":
                    // Any start= option given to create is not stored, so this always reports
                    // AUTO_START, though sc.exe creates services as DEMAND_START by default.
                    Console.WriteLine($"[SC] QueryServiceConfig SUCCESS\n\nSERVICE_NAME: {name}\n        TYPE               : 10  WIN32_OWN_PROCESS\n        START_TYPE         : 2   AUTO_START\n        BINARY_PATH_NAME   : {entry[1]}\n        DISPLAY_NAME       : {entry[2]}");
                    return 0;
            }
            if (command != "delete") Query(name, entry);
            Save(services);
            return 0;
        }
    }
}
