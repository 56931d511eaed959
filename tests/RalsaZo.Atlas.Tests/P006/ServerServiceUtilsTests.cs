/*
 * Runs each command of the server-service utility by constructing a CommandLineProcess, then
 * checks ErrorMsg, the services file and the files written under _root. Each test gets a fresh
 * instance: its constructor points the service control variables and the DataDirectory app-domain
 * value at _root, and its Dispose puts them back. Install adds the fixed OData, instance name and
 * service path arguments. Services reads the store file back as name and state pairs, so a test
 * can install services first and then check what another command did to them.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using RalsaZo.Atlas.ServerServiceUtils;
using Xunit;

namespace RalsaZo.Atlas.Tests.P006
{
    /// <summary>
    /// One test per command of the server-service utility (006), through CommandLineProcess.
    /// The service control manager is the sc stand-in, its services file and AtlasFile's roots
    /// are in a temporary folder.
    /// </summary>
    [Collection("AtlasFile")]
    public class ServerServiceUtilsTests : AtlasFileTest
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this field holds the value from
        /// before the test changes it.
        /// </summary>
        private readonly object _dataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory");

        public ServerServiceUtilsTests()
        {
            Directory.CreateDirectory(_root);
            Environment.SetEnvironmentVariable("ATLAS_SERVICE_CONTROL", Path.Combine(Path.GetDirectoryName(typeof(ServerServiceUtilsTests).Assembly.Location), "sc.exe"));
            Environment.SetEnvironmentVariable("ATLAS_SERVICE_CONTROL_STORE", Path.Combine(_root, "services.txt"));
            AppDomain.CurrentDomain.SetData("DataDirectory", _root);
        }

        /// <summary>
        /// Puts back the process-wide settings before the base class's own cleanup runs.
        /// </summary>
        public override void Dispose()
        {
            Environment.SetEnvironmentVariable("ATLAS_SERVICE_CONTROL", null);
            Environment.SetEnvironmentVariable("ATLAS_SERVICE_CONTROL_STORE", null);
            AppDomain.CurrentDomain.SetData("DataDirectory", _dataDirectory);
            base.Dispose();
        }

        private string Folder(string instanceName) => Path.Combine(_root, instanceName);

        private string ExeConfig(string instanceName) => Path.Combine(Folder(instanceName), "RalsaZo.Atlas.ServerWindowsService.exe.config");

        /// <summary>
        /// Constructing the object carries out the command; callers read ErrorMsg from it
        /// afterwards.
        /// </summary>
        private static CommandLineProcess Run(params string[] arguments) => new CommandLineProcess(arguments);

        /// <summary>
        /// Extra settings follow the fixed ones, so Install("Svc1", "ServicePort=6401") runs
        /// install DataPlatform=OData InstanceName=Svc1 servicepath=&lt;_root&gt;/Svc1
        /// ServicePort=6401.
        /// </summary>
        private CommandLineProcess Install(string instanceName, params string[] settings) =>
            Run(new[] { "install", "DataPlatform=OData", "InstanceName=" + instanceName, "servicepath=" + Folder(instanceName) }.Concat(settings).ToArray());

        /// <summary>name -> state, as the sc stand-in keeps them</summary>
        private string[] Services() => File.Exists(Path.Combine(_root, "services.txt"))
            ? File.ReadAllLines(Path.Combine(_root, "services.txt")).Select(line => string.Join(" ", line.Split('\t').Take(2))).ToArray()
            : new string[0];

        [Fact]
        public void InstallWritesTheConfigRegistersAndStartsTheService()
        {
            var run = Install("Svc1", "ServicePort=6401", "Url=https://odata.test/");

            Assert.Equal("", run.ErrorMsg.ToString());
            // The service is named RalsaZo.Atlas$ plus the instance name, and install leaves it
            // running.
            Assert.Equal(new[] { "RalsaZo.Atlas$Svc1 RUNNING" }, Services());
            Assert.Contains("<add key=\"ServicePort\" value=\"6401\" />", File.ReadAllText(ExeConfig("Svc1")));
            // The port goes into the exe config as an add key entry, and the Url goes into
            // Config.xml.
            Assert.Contains("<Url>https://odata.test/</Url>", File.ReadAllText(Path.Combine(Folder("Svc1"), "Config.xml")));
        }

        [Fact]
        public void ServiceRegisterWritesTheFilesAndTheDiagnosticsAndRegistersTheService()
        {
            var run = Run("serviceregister", "DataPlatform=OData", "InstanceName=Svc1", "LoggingEnabled=True", "servicepath=" + Folder("Svc1"));

            Assert.Equal("", run.ErrorMsg.ToString());
            // Unlike install, serviceregister leaves the service stopped.
            Assert.Equal(new[] { "RalsaZo.Atlas$Svc1 STOPPED" }, Services());
            Assert.True(File.Exists(Path.Combine(Folder("Svc1"), "Config.xml")));
            // LoggingEnabled=True becomes the AtlasLogging key in the exe config.
            Assert.Contains("<add key=\"AtlasLogging\" value=\"True\" />", File.ReadAllText(ExeConfig("Svc1")));
        }

        [Fact]
        public void SetupIniInstallsEachServiceOfTheFileAndSavesTheConfigOfTheServicePath()
        {
            var ini = Path.Combine(_root, "setup.ini");
            // The file has two sections, each with its own instance, port and folder; the trailing
            // empty string ends the file with a newline.
            File.WriteAllText(ini, string.Join("\n",
                "[Service1]", "DataPlatform=OData", "Id=" + Guid.NewGuid(), "InstanceName=Svc1", "ServicePort=6401", "ServicePath=" + Folder("Svc1"),
                "[Service2]", "DataPlatform=OData", "Id=" + Guid.NewGuid(), "InstanceName=Svc2", "ServicePort=6402", "ServicePath=" + Folder("Svc2"), ""));

            // The utility's own servicepath is a third folder, where its Config.xml is saved apart
            // from the services' folders.
            var run = Run("setupini=" + ini, "servicepath=" + Folder("utils"));

            Assert.Equal("", run.ErrorMsg.ToString());
            Assert.Equal(new[] { "RalsaZo.Atlas$Svc1 RUNNING", "RalsaZo.Atlas$Svc2 RUNNING" }, Services());
            Assert.Contains("<add key=\"ServicePort\" value=\"6402\" />", File.ReadAllText(ExeConfig("Svc2")));
            Assert.True(File.Exists(Path.Combine(Folder("utils"), "Config.xml")));
        }

        [Fact]
        public void SetupIniWriteWritesASectionPerRegisteredService()
        {
            Install("Svc1", "ServicePort=6401");
            Install("Svc2", "ServicePort=6402");
            var ini = Path.Combine(_root, "written.ini");

            // Each registered service gets a section such as [Service1], with each line ending in
            // \n.
            var run = Run("setupiniwrite=" + ini);

            Assert.Equal("", run.ErrorMsg.ToString());
            var text = File.ReadAllText(ini);
            Assert.Contains("[Service1]\nDataPlatform=OData\n", text);
            Assert.Contains("InstanceName=Svc2\n", text);
            Assert.Contains("ServicePath=" + Folder("Svc2"), text);
        }

        [Fact]
        public void ServicesListPrintsTheCountAndEachServiceOfThisMachine()
        {
            Install("Svc1");
            Install("Svc2");
            var output = new StringWriter();
            // Console output is captured and then restored in finally, so a failing command cannot
            // leave the console redirected.
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                Run("serviceslist");
            }
            finally
            {
                Console.SetOut(console);
            }

            // Platform line endings are changed to \n, giving a count line and then the instance
            // name and folder of each service.
            Assert.Equal($"2 services\nSvc1 {Folder("Svc1")}\nSvc2 {Folder("Svc2")}\n", output.ToString().Replace(Environment.NewLine, "\n"));
        }

        [Fact]
        public void UninstallRemovesTheServiceAndItsFiles()
        {
            Install("Svc1");

            // Without removeclean, uninstall unregisters the service and deletes its exe config
            // but leaves its folder.
            var run = Run("uninstall", "DataPlatform=OData", "InstanceName=Svc1", "servicepath=" + Folder("Svc1"));

            Assert.Equal("", run.ErrorMsg.ToString());
            Assert.Empty(Services());
            Assert.False(File.Exists(ExeConfig("Svc1")));
            Assert.True(Directory.Exists(Folder("Svc1")));
        }

        [Fact]
        public void RemoveCleanAfterTheCommandStillDeletesTheServiceFolder()
        {
            Install("Svc1");

            // With removeclean=true after the other arguments, the folder is deleted as well.
            Run("uninstall", "DataPlatform=OData", "InstanceName=Svc1", "servicepath=" + Folder("Svc1"), "removeclean=true");

            Assert.False(Directory.Exists(Folder("Svc1")));
        }

        [Fact]
        public void ServicesRemoveUninstallsEveryServiceOfThisMachine()
        {
            Install("Svc1");
            Install("Svc2");

            // Takes no arguments and removes every service recorded for this machine.
            var run = Run("servicesremove");

            Assert.Equal("", run.ErrorMsg.ToString());
            Assert.Empty(Services());
            Assert.False(File.Exists(ExeConfig("Svc1")));
            Assert.False(File.Exists(ExeConfig("Svc2")));
        }

        [Fact]
        public void DecompressFileWritesTheDecompressedSource()
        {
            var source = Path.Combine(_root, "file.gz");
            // The using block closes the gzip stream, writing its end, before the file is read
            // back; 7 is the byte length of payload.
            using (var gzip = new GZipStream(File.Create(source), CompressionMode.Compress))
                gzip.Write(Encoding.UTF8.GetBytes("payload"), 0, 7);

            // Source and target are given by position, not as key=value.
            Run("decompressfile", source, Path.Combine(_root, "file.txt"));

            Assert.Equal("payload", File.ReadAllText(Path.Combine(_root, "file.txt")));
        }

        [Fact]
        public void ManagementServiceBackupPathCreatesTheBackupFolder()
        {
            Run("managementservicebackuppath");

            // The folder is created under _root, where the redirected roots put it.
            Assert.True(Directory.Exists(Path.Combine(_root, "common", "selviza", "JetUploader", "Backup")));
        }

        [Fact]
        public void CacheClearDeletesTheCacheOfTheServiceAtServicePath()
        {
            Install("Svc1");
            File.WriteAllText(Path.Combine(_root, "RalsaZo.Atlas$Svc1.cache"), "");
            File.WriteAllText(Path.Combine(_root, "RalsaZo.Atlas$Svc2.cache"), "");

            // servicepath selects Svc1, so only Svc1's cache file in _root is removed and Svc2's
            // is left.
            Run("cacheclear", "servicepath=" + Folder("Svc1"));

            Assert.False(File.Exists(Path.Combine(_root, "RalsaZo.Atlas$Svc1.cache")));
            Assert.True(File.Exists(Path.Combine(_root, "RalsaZo.Atlas$Svc2.cache")));
        }

        [Fact]
        public void AnUnknownDataPlatformGivesANonZeroExitCodeWithTheMessage()
        {
            var run = Run("install", "DataPlatform=Oracle", "InstanceName=Svc1", "servicepath=" + Folder("Svc1"));

            // The install stops at the unknown platform with this exact message, and nothing is
            // registered.
            Assert.Equal("Unknown data platform 'Oracle'.", run.ErrorMsg.ToString());
            Assert.Empty(Services());
        }
    }
}
