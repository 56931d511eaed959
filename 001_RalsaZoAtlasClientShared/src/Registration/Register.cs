/*
 * Writes or removes per-user registry entries under HKEY_CURRENT_USER that make Office load the
 * client's VSTO add-ins. Each public entry point finds the installation folder and reads which
 * add-ins the ClientConfig enables. For each name in AddInNames it then either registers or
 * unregisters the add-in, or only sets its LoadBehavior value. Registration happens only when the
 * manifest file exists in the installation folder, while unregistering and disabling skip that
 * check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RalsaZo.Atlas.Common.Config;
using RalsaZo.Atlas.Common.Registry;
using Microsoft.Win32;

namespace RalsaZo.Atlas.Client.Shared.Registration
{
    public static class Register
    {
        private const string RegKeyLoadBehavior = "LoadBehavior";
        private static readonly int[] Officeversions = { 16, 15, 14, 12 };
        /// <summary>
        /// Only Excel is listed, so every loop below touches just that add-in. A name added here
        /// also needs an entry in AddInEnabled, or the lookup enabled[e] throws
        /// KeyNotFoundException.
        /// </summary>
        private static readonly string[] AddInNames = { "Excel"};
        private static int OutlookAddInNameIndex = 1;

        public static void AddInsAndAutomation(bool register)
        {
            AddInsAndAutomation(register, new ClientConfig());
        }

        public static void AddInsAndAutomation(ClientConfig clientConfig)
        {
            AddInsAndAutomation(true, clientConfig);
        }

        public static void AddInsAndAutomation(bool register, ClientConfig clientConfig)
        {
            var path = ClientServiceIO.GetClientInstallationFolder();
            var enabled = AddInEnabled(clientConfig);
            // An add-in is registered only when register is true and clientConfig enables it; in
            // every other case its key is removed.
            foreach (var e in AddInNames) {RegisterAddIn(e, path, register && enabled[e]);}
        }

        private static Dictionary<string, bool> AddInEnabled(ClientConfig clientConfig)
        {
            // The list is indexed by the ApplicationNames.Excel value, so that enum value must be
            // a valid position in AddInNames.
            return new Dictionary<string, bool>{
                {AddInNames[(int)ApplicationNames.Excel], clientConfig.AddInExcel }
            };
        }

        public static void AddInsLoadBehaviour(bool register, ClientConfig clientConfig)
        {
            var path = ClientServiceIO.GetClientInstallationFolder();
            var enabled = AddInEnabled(clientConfig);
            // Changes only LoadBehavior and leaves the Manifest and the other values as they are.
            foreach (var e in AddInNames) { LoadBehaviourSet(e, path, register && enabled[e]); }
        }

        private static void LoadBehaviourSet(string officeApp, string clientPath, bool register)
        {
            var modReg = OfficeAddInRegistry(officeApp);
            if (register)
            {
                if (File.Exists(VstoFile(officeApp, clientPath)))
                {
                    // Value 3 asks Office to load the add-in at startup; nothing is written when
                    // the manifest is missing.
                    modReg.Write(RegKeyLoadBehavior, Convert.ToInt16(3), true);
                }
            }
            else
            {
                // Writes 2 even when the manifest file is absent, and this happens every time
                // register is false.
                modReg.Write(RegKeyLoadBehavior, Convert.ToInt16(2), true);
            }
        }

        private static void RegisterAddIn(string officeApp, string clientPath, bool register)
        {
            var modReg = OfficeAddInRegistry(officeApp);
            if (register)
            {
                var vsto = VstoFile(officeApp, clientPath);
                if (File.Exists(vsto))
                {
                    // The |vstolocal suffix tells the VSTO runtime to run the add-in from its
                    // installed folder instead of the ClickOnce cache.
                    modReg.Write("Manifest", vsto + "|vstolocal");
                    modReg.Write("FriendlyName", "Jet Uploader Microsoft Office " + officeApp + " AddIn");
                    modReg.Write(RegKeyLoadBehavior, Convert.ToInt16(3), true);
                    modReg.Write("Description", "selviza - Jet Uploader Addin for Microsoft Office " + officeApp);
                }
            }
            else
            {
                // Unregistering removes the whole RalsaZo.Atlas add-in key for this application
                // under the current user.
                modReg.SubKeyTreeDelete();
            }
        }

        private static string VstoFile(string officeApp, string clientPath)
        {
            // With an installation folder of C:\App and Excel, this gives
            // C:\App\AddIns\Excel\RalsaZo.Atlas.AddIn.Excel.vsto.
            return clientPath + "\\AddIns\\" + officeApp + "\\RalsaZo.Atlas.AddIn." + officeApp + ".vsto";
        }

        private static ModifyRegistry OfficeAddInRegistry(string officeApp)
        {
            // Each call returns a new ModifyRegistry; for Excel it points at
            // Software\Microsoft\Office\Excel\AddIns\RalsaZo.Atlas\ under the current user.
            return new ModifyRegistry {
                RegistryHive = Registry.CurrentUser,
                SubKey = "Software\\Microsoft\\Office\\" + officeApp + "\\AddIns\\RalsaZo.Atlas\\"
            };
        }

        private static ModifyRegistry OutlookResiliencyRegistry(int officeVersion)
        {
            // For version 16 this gives Software\Microsoft\Office\16.0\Outlook\Resiliency.
            return new ModifyRegistry{
                RegistryHive = Registry.CurrentUser,
                SubKey = string.Format("Software\\Microsoft\\Office\\{0}.0\\Outlook\\Resiliency",officeVersion) 
                };
        }

        private static ModifyRegistry OutlookResiliencyDoNotDisableAddinListRegistry(int officeVersion)
        {
            // For version 16 this gives
            // Software\Microsoft\Office\16.0\Outlook\Resiliency\DoNotDisableAddinList, taking the
            // last part from DoNotDisableAddinListKeyName.
            return new ModifyRegistry{
                RegistryHive = Registry.CurrentUser,
                SubKey = string.Format("Software\\Microsoft\\Office\\{0}.0\\Outlook\\Resiliency\\{1}", officeVersion,DoNotDisableAddinListKeyName) };
        }

        public static string DoNotDisableAddinListKeyName { get; } = "DoNotDisableAddinList";

    }
}
