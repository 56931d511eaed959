/*
 * Reads, writes, checks and deletes registry data under one subkey of a chosen hive, always
 * through the 64-bit registry view. Callers set RegistryHive (the current user unless changed) and
 * SubKey, then call any method. Each method opens its own base key and disposes it before
 * returning. No exception leaves these methods: each one catches it, logs the method name and key
 * details, and returns false or null.
 */
using System;
using System.Reflection;
using Microsoft.Win32;

namespace RalsaZo.Atlas.Common.Registry
{
    public class ModifyRegistry64
    {
        public RegistryHive RegistryHive { get; set; } = RegistryHive.CurrentUser;

        /// <summary>
        /// Path below the hive root that every method works on.
        /// </summary>
        public string SubKey { get; set; }

        public bool SubKeyExists()
        {
            var result = false;
            try
            {
                // The opened keys are disposed after the check. A missing subkey gives null, which counts
                // as "does not exist".
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive, RegistryView.Registry64))
                using (var key = baseKey.OpenSubKey(SubKey))
                {
                    if (key != null)
                    {
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(new ModifyRegistryEventLogMessage
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    SubKey = SubKey
                }.ToString(), ex);
            }
            return result;
        }

        public string Read(string keyName, AtlasEventLog.EventType eventType = AtlasEventLog.EventType.Error)
        {
            string result = null;
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive, RegistryView.Registry64))
                using (var key = baseKey.OpenSubKey(SubKey))
                {
                    if (key != null)
                    {
                        // Only plain String values are returned; expandable strings, DWORDs and
                        // other kinds leave the result null. A value name that does not exist
                        // makes GetValueKind throw, so that case ends in the catch block.
                        if (key.GetValueKind(keyName).Equals(RegistryValueKind.String))
                        {
                            result = (string)key.GetValue(keyName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Passing Information acts as a quiet mode: a failed read returns null with
                // nothing logged, while any other level is logged at that level.
                if (!eventType.Equals(AtlasEventLog.EventType.Information))
                {
                    AtlasEventLog.Write(new ModifyRegistryEventLogMessage
                    {
                        MethodName = MethodBase.GetCurrentMethod().Name,
                        SubKey = SubKey,
                        KeyName = keyName
                    }.ToString(), ex, eventType);
                }
            }
            return result;
        }

        public bool SubKeyTreeDelete()
        {
            var result = false;
            try
            {
                // This using has no braces, so it covers only the next statement, and the base key
                // is disposed right after the delete.
                using (var key = RegistryKey.OpenBaseKey(RegistryHive, RegistryView.Registry64))

                key?.DeleteSubKeyTree(SubKey, false);
                // Passing false to DeleteSubKeyTree makes a missing subkey no error, so this also
                // returns true when there was nothing to delete.
                result = true;
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(new ModifyRegistryEventLogMessage
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    SubKey = SubKey
                }.ToString(), ex);
            }
            return result;
        }

        public bool Write(string keyName, object value)
        {
            var result = false;
            try
            {
                // CreateSubKey opens the subkey for writing and creates it and any missing
                // parents, so Write also works on a new path. SetValue picks the registry kind
                // from the value's runtime type; for example, an int becomes a DWORD.
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive, RegistryView.Registry64))
                using (var key = baseKey.CreateSubKey(SubKey))
                {
                    key.SetValue(keyName, value);
                }
                result = true;
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(new ModifyRegistryEventLogMessage
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    SubKey = SubKey,
                    KeyName = keyName,
                    Value = value
                }.ToString(), ex);
            }
            return result;
        }
    }
}
