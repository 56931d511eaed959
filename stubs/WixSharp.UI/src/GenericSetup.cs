// STAND-IN: replaces WixSharp.UI's GenericSetup (MsiSession) and the Windows Installer engine (msi.dll)
// behind it, which Mono lacks. The "MSI" is a folder: Property.txt (the Property table: ProductCode,
// ProductName, ProductVersion, Manufacturer) and Files/ (the payload). Installing copies the payload into
// INSTALLDIR and records the product under the registry's Uninstall key as Windows Installer does
// (Mono's file-backed registry here); IsCurrentlyInstalled and StartUninstall read that record.
// Only the members the setup model calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace WixSharp.UI
{
    public class GenericSetup
    {
        const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        readonly string _msiFile;
        readonly Dictionary<string, string> _properties;

        public GenericSetup(string msiFile)
        {
            _msiFile = msiFile;
            _properties = File.ReadAllLines(Path.Combine(msiFile, "Property.txt"))
                .Select(l => l.Split(new[] { '=' }, 2)).Where(p => p.Length == 2)
                .ToDictionary(p => p[0].Trim(), p => p[1].Trim());
            LogFile = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(msiFile) + ".log");
        }

        public event EventHandler ProgressChanged;
        public event Action SetupComplete;

        public int ProgressTotal { get; private set; } = 100;
        public int ProgressCurrentPosition { get; private set; }
        public string LogFile { get; }
        string ProductCode => _properties["ProductCode"];

        /// <summary>Bytes the payload needs on the target drive (the installer's costing).</summary>
        public long RequiredSpace => PayloadFiles.Sum(f => new FileInfo(f).Length);

        public bool IsCurrentlyInstalled
        {
            get
            {
                using (var key = Registry.LocalMachine.OpenSubKey(UninstallKey + ProductCode))
                    return key != null;
            }
        }

        string PayloadRoot => Path.Combine(_msiFile, "Files");
        string[] PayloadFiles => Directory.GetFiles(PayloadRoot, "*", SearchOption.AllDirectories);

        /// <summary>Runs the install to its end: progress per file, then SetupComplete.</summary>
        public void StartInstall(string msiParams)
        {
            var parameters = ParseParams(msiParams);
            var installDir = parameters["INSTALLDIR"];
            var files = PayloadFiles;
            Begin(files.Length + 1, $"Install {_properties["ProductName"]} {_properties["ProductVersion"]} into '{installDir}' ({msiParams})");
            var installed = new List<string>();
            foreach (var source in files)
            {
                var target = Path.Combine(installDir, source.Substring(PayloadRoot.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(source, target, true);
                installed.Add(target);
                Step("Copied " + target);
            }
            using (var key = Registry.LocalMachine.CreateSubKey(UninstallKey + ProductCode))
            {
                key.SetValue("DisplayName", _properties["ProductName"]);
                key.SetValue("DisplayVersion", _properties["ProductVersion"]);
                key.SetValue("Publisher", _properties["Manufacturer"]);
                key.SetValue("InstallLocation", installDir);
                key.SetValue("Files", installed.ToArray(), RegistryValueKind.MultiString);
                foreach (var p in parameters) key.SetValue(p.Key, p.Value);
            }
            Step("Registered product " + ProductCode);
            Complete();
        }

        /// <summary>Removes the recorded files, the install folder when it is left empty, and the record.</summary>
        public void StartUninstall()
        {
            string[] files;
            string installDir;
            using (var key = Registry.LocalMachine.OpenSubKey(UninstallKey + ProductCode))
            {
                if (key == null) { Log("Product " + ProductCode + " is not installed"); Complete(); return; }
                files = (string[])key.GetValue("Files", new string[0]);
                installDir = (string)key.GetValue("InstallLocation");
            }
            Begin(files.Length + 1, $"Uninstall {ProductCode} from '{installDir}'");
            foreach (var file in files)
            {
                if (File.Exists(file)) File.Delete(file);
                Step("Removed " + file);
            }
            foreach (var folder in Directory.Exists(installDir)
                         ? Directory.GetDirectories(installDir, "*", SearchOption.AllDirectories).Reverse().Concat(new[] { installDir })
                         : new string[0])
                if (!Directory.EnumerateFileSystemEntries(folder).Any()) Directory.Delete(folder);
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey + ProductCode);
            Step("Unregistered product " + ProductCode);
            Complete();
        }

        /// <summary>msiexec property syntax: NAME=value or NAME="value with spaces".</summary>
        static Dictionary<string, string> ParseParams(string msiParams) =>
            Regex.Matches(msiParams, "([A-Za-z_][A-Za-z0-9_.]*)=(\"[^\"]*\"|\\S*)").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value.ToUpperInvariant(), m => m.Groups[2].Value.Trim('"'));

        void Begin(int total, string message)
        {
            ProgressTotal = total;
            ProgressCurrentPosition = 0;
            Log(message);
        }

        void Step(string message)
        {
            ProgressCurrentPosition++;
            Log(message);
            ProgressChanged?.Invoke(this, EventArgs.Empty);
        }

        void Complete()
        {
            Log("Complete");
            SetupComplete?.Invoke();
        }

        void Log(string message)
        {
            File.AppendAllText(LogFile, $"{DateTime.Now:O} {message}{Environment.NewLine}");
        }
    }
}
