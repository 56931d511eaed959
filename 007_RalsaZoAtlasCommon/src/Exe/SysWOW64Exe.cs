/*
 * Builds the full path of a Windows system program, preferring the copy under System32 and falling
 * back to SysWOW64 when that file does not exist. The last path built for each folder is cached
 * and reused while the requested name matches its file name, ignoring case.
 */
using System;
using System.IO;

namespace RalsaZo.Atlas.Common.Exe
{
    public static class SysWOW64Exe
    {
        private static string SystemRoot { get; } = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
        private static string _exe64;
        private static string _exe32;

        public static string ExeFilename(string exeName)
        {
            if (File.Exists(Exe64(exeName)) == false)
            {
                // Returned without checking that the file exists, so a name found in neither
                // folder yields the SysWOW64 path.
                return Exe32(exeName);
            }
            return Exe64(exeName);
        }

        private static string Exe64(string exeName)
        {
            if (string.IsNullOrEmpty(_exe64) || !string.Equals(Path.GetFileName(_exe64), exeName, StringComparison.OrdinalIgnoreCase))
            {
                return _exe64 = Path.Combine(SystemRoot, @"System32", exeName);
            }
            return _exe64;
        }

        private static string Exe32(string exeName)
        {
            if (string.IsNullOrEmpty(_exe32) || !string.Equals(Path.GetFileName(_exe32), exeName, StringComparison.OrdinalIgnoreCase))
            {
                return _exe32 = Path.Combine(SystemRoot, @"SysWOW64", exeName);
            }
            return _exe32;
        }
    }
}
