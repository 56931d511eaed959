/*
 * Reads and changes one Windows registry location, given by a hive (the current user by default)
 * and a subkey path that callers set before calling any method. Each method opens its own key from
 * the hive, does one check, listing, read, write or delete, and disposes the key, so no handle
 * stays open between calls. Exceptions from the registry calls are caught and written to the Atlas
 * event log, using a text built by ModifyRegistryEventLogMessage. The caller sees only a false,
 * null or empty result.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;

namespace RalsaZo.Atlas.Common.Registry
{
    public class ModifyRegistry
    {
        /// <summary>
        /// Relative path under RegistryHive that every method except KeyCreate works on. It is also
        /// written into each error log entry.
        /// </summary>
        private string _subKey;

        public string SubKey
        {
            get { return _subKey;}
            set { _subKey = value; }
        }

        /// <summary>
        /// Any hive or open key can be assigned. Paths in SubKey are resolved relative to it.
        /// </summary>
        public RegistryKey RegistryHive { get; set; } = Microsoft.Win32.Registry.CurrentUser;

        public bool SubKeyExists()
        {
            // Stays false when the subkey is missing and when opening it throws, so callers can't
            // tell the two apart.
            bool subKeyExists = false;
            try
            {
                using (RegistryKey sk1 = RegistryHive.OpenSubKey(_subKey))
                if (sk1 != null)
                {
                    subKeyExists = true;
                }
            }
            catch (Exception exception)
            {
                var eventLog = new ModifyRegistryEventLogMessage
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    SubKey = _subKey
                };
                AtlasEventLog.Write(eventLog.ToString(), exception, AtlasEventLog.EventType.Error);
            }

            return subKeyExists;
        }

        /// <summary>
        /// Adds keyName as a child of SubKey. If SubKey doesn't exist, OpenSubKey returns null and
        /// nothing is created or logged.
        /// </summary>
        public void SubKeyCreate(string keyName)
        {
            try
            {
                // Opened writable because CreateSubKey on a read-only key throws. The new child is
                // disposed at once, since only its creation matters.
                using (RegistryKey sk1 = RegistryHive.OpenSubKey(_subKey, true))
                    sk1?.CreateSubKey(keyName)?.Dispose();
            }
            catch (Exception exception)
            {
                var eventLog = new ModifyRegistryEventLogMessage
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    SubKey = _subKey
                };
                AtlasEventLog.Write(eventLog.ToString(), exception, AtlasEventLog.EventType.Error);
            }
        }

        /// <summary>
        /// Looks only at the direct children of SubKey. Contains uses ordinal, case-sensitive
        /// string equality, so "foo" does not match a child stored as "Foo".
        /// </summary>
        public bool KeyExists(string keyName)
        {
            bool isExists = false;
            try
            {
                using (RegistryKey sk1 = RegistryHive.OpenSubKey(_subKey))
                if (sk1 != null)
                {
                    isExists = sk1.GetSubKeyNames().Contains(keyName);
                }
            }
            catch (Exception exception)
            {
                var eventLog = new ModifyRegistryEventLogMessage
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    SubKey = _subKey
                };
                AtlasEventLog.Write(eventLog.ToString(), exception, AtlasEventLog.EventType.Error);
            }
            return isExists;
        }

        public string[] SubKeyNames()
        {
            // Starts as an empty array, so a missing subkey or a failure returns no names rather
            // than null.
            var result = new string[] { };
            try
            {
                using (RegistryKey sk1 = RegistryHive.OpenSubKey(_subKey))
                if (sk1 != null)
                {
                    result = sk1.GetSubKeyNames();
                }
            }
            catch (Exception exception)
            {
                var eventLog = new ModifyRegistryEventLogMessage
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    SubKey = _subKey
                };
                AtlasEventLog.Write(eventLog.ToString(), exception, AtlasEventLog.EventType.Error);
            }
            return result;
        }

        public string[] ValueNames()
        {
            var result = new string[] { };
            try
            {
                using (RegistryKey sk1 = RegistryHive.OpenSubKey(_subKey))
                if (sk1 != null)
                {
                    result = sk1.GetValueNames();
                }
            }
            catch (Exception exception)
            {
                var eventLog = new ModifyRegistryEventLogMessage
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    SubKey = _subKey
                };
                AtlasEventLog.Write(eventLog.ToString(), exception, AtlasEventLog.EventType.Error);
            }
            return result;
        }

        /// <summary>
        /// Returns the value only when it is stored as a plain string. Any other kind, such as a
        /// DWord or ExpandString, gives null.
        /// </summary>
        public string Read(string keyName, AtlasEventLog.EventType eventType = AtlasEventLog.EventType.Error)
        {
            string result = null;
            try
            {
                using (RegistryKey sk1 = RegistryHive.OpenSubKey(_subKey))

                if (sk1 != null)
                {
                    // GetValueKind throws when keyName has no value, so a missing value lands in
                    // the catch block.
                    var registryValueKind = sk1.GetValueKind(keyName);
                    if (registryValueKind.Equals(RegistryValueKind.String))
                    {
                        result = (string)sk1.GetValue(keyName);
                    }
                }
            }
            catch (Exception exception)
            {
                // Passing Information tells the method not to log, for callers that expect the
                // value may be absent. Any other event type logs with that severity.
                if (!eventType.Equals(AtlasEventLog.EventType.Information))
                {
                    var eventLog = new ModifyRegistryEventLogMessage
                    {
                        MethodName = MethodBase.GetCurrentMethod().Name,
                        SubKey = _subKey,
                        KeyName = keyName
                    };
                    AtlasEventLog.Write(eventLog.ToString(), exception, eventType);
                }
            }
            return result;
        }

        /// <summary>
        /// SetValue picks the registry kind from the runtime type of value. For example, an int is
        /// stored as a DWord and a string as a String.
        /// </summary>
        public bool Write(string keyName, object value)
        {
            bool isWritten = false;
            try
            {
                RegistryKey rk = RegistryHive;
                // CreateSubKey opens the path for writing and creates any missing part of it, so
                // writing never depends on SubKeyExists being called first.
                using (RegistryKey sk1 = rk.CreateSubKey(_subKey))
                    sk1.SetValue(keyName, value);
                isWritten = true;
            }
            catch (Exception exception)
            {
                var eventLog = new ModifyRegistryEventLogMessage
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    SubKey = _subKey,
                    KeyName = keyName,
                    Value = value
                };
                AtlasEventLog.Write(eventLog.ToString(), exception, AtlasEventLog.EventType.Error);
            }

            return isWritten;
        }

        /// <summary>
        /// Stores the number as a DWord. A value the conversion can't fit into a DWord throws, is
        /// logged, and makes the method return false.
        /// </summary>
        public bool Write(string keyName, double value, bool upperCaseKeyName = true)
        {
            bool isWritten = false;
            try
            {
                RegistryKey rk = RegistryHive;
                // With the default upperCaseKeyName, "Width" is stored as "WIDTH". The log entry
                // still shows the name as it was passed in.
                using (RegistryKey sk1 = rk.CreateSubKey(_subKey))
                sk1.SetValue(upperCaseKeyName
                        ? keyName.ToUpper()
                        : keyName, value,
                    RegistryValueKind.DWord);
                isWritten = true;
            }
            catch (Exception exception)
            {
                var eventLog = new ModifyRegistryEventLogMessage
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    SubKey = _subKey,
                    KeyName = keyName,
                    Value = value
                };
                AtlasEventLog.Write(eventLog.ToString(), exception, AtlasEventLog.EventType.Error);
            }

            return isWritten;
        }

        /// <summary>
        /// Creates keyName directly under RegistryHive, not under SubKey. SubKey appears only in
        /// the log entry.
        /// </summary>
        public bool KeyCreate(string keyName)
        {
            var isSuccessful = false;
            try
            {
                RegistryHive.CreateSubKey(keyName)?.Dispose();

                isSuccessful = true;
            }
            catch (Exception exception)
            {
                var eventLog = new ModifyRegistryEventLogMessage
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    SubKey = _subKey,
                    KeyName = keyName,
                };
                AtlasEventLog.Write(eventLog.ToString(), exception, AtlasEventLog.EventType.Error);
            }

            return isSuccessful;
        }

        /// <summary>
        /// Removes the value named keyName from SubKey and leaves keys in place. Because
        /// CreateSubKey is used, a missing SubKey path is created first.
        /// </summary>
        public bool KeyDelete(string keyName)
        {
            bool isDeleted = false;
            try
            {
                using (RegistryKey rk = RegistryHive.CreateSubKey(_subKey))
                rk?.DeleteValue(keyName);
                isDeleted = true;
            }
            catch (Exception exception)
            {
                var eventLog = new ModifyRegistryEventLogMessage
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    SubKey = _subKey,
                    KeyName = keyName
                };
                AtlasEventLog.Write(eventLog.ToString(), exception, AtlasEventLog.EventType.Error);
            }

            return isDeleted;
        }

        public bool SubKeyTreeDelete()
        {
            bool isDeleted = false;
            try
            {
                // Opening writable serves only as an existence check. The handle is disposed
                // before DeleteSubKeyTree runs.
                RegistryKey sk1 = RegistryHive.OpenSubKey(_subKey, true);
                if (sk1 != null)
                {
                    sk1.Dispose();
                    RegistryHive.DeleteSubKeyTree(_subKey);
                }
                // Also reached when SubKey was already absent, so a missing subkey counts as
                // deleted.
                isDeleted = true;
            }
            catch (Exception exception)
            {
                var eventLog = new ModifyRegistryEventLogMessage
                {
                    MethodName = MethodBase.GetCurrentMethod().Name,
                    SubKey = _subKey
                };
                AtlasEventLog.Write(eventLog.ToString(), exception, AtlasEventLog.EventType.Error);
            }

            return isDeleted;
        }
    }

    /// <summary>
    /// Builds the one-line text for registry error log entries. Properties left null are left out
    /// of the text.
    /// </summary>
    public class ModifyRegistryEventLogMessage
    {
        private readonly string _classname = "ModifyRegistry.{0}";

        public string MethodName { get; set; }
        public string SubKey { get; set; }
        public string KeyName { get; set; }
        public object Value { get; set; }

        public override string ToString()
        {
            // For example, MethodName "Read", SubKey "Software\App" and KeyName "Mode" give
            // "ModifyRegistry.Read, SubKey:'Software\App', KeyName:'Mode'".
            return String.Format(_classname, MethodName) +
            PropertyFormat("SubKey", SubKey) +
            PropertyFormat("KeyName", KeyName) +
            PropertyFormat("Value", Value);
        }

        public string PropertyFormat(string property, object value)
        {
            // Only null is skipped. An empty string still yields a part such as ", KeyName:''".
            if (value == null)
                return string.Empty;

            return string.Format(", {0}:'{1}'", property, value);
        }
    }
}
