using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace RalsaZo.Atlas.Common
{
    public abstract class IniFile
    {
        /// <summary>
        /// Uses the given .ini file for the current application, creating its directory if it does not exist.
        /// </summary>
        /// <param name="iniFileName">The filename that will be used for this ini, C:\\test.ini will also work</param>
        protected IniFile(string iniFileName)
        {
            _iniFileName = iniFileName;
            var iniDirectory = Path.GetDirectoryName(iniFileName);
            // A bare file name gives an empty directory, which is skipped because CreateDirectory
            // throws ArgumentException for it.
            if(!string.IsNullOrEmpty(iniDirectory) && !Directory.Exists(iniDirectory))
                Directory.CreateDirectory(iniDirectory);

        }

        private string _iniFileName;
        public string Filename { get { return _iniFileName; } set { _iniFileName = value; } }

        /// <summary>
        /// Write a value to a specific header, that will be located inside the .ini file, if the "section" isn't present it will be created.
        /// </summary>
        public void IniWriteValue(string section, string key, string value)
        {
            WritePrivateProfileString(section, key, value, _iniFileName);
        }

        public void IniWriteValue(string section, string key, DateTime? value)
        {
            // A null value is written as an empty string, which the nullable readers treat as the
            // default.
            IniWriteValue(section, key, value?.ToString() ?? string.Empty);
        }

        public void IniWriteValue(string section, string key, int? value)
        {
            IniWriteValue(section, key, value?.ToString() ?? string.Empty);
        }

        public void IniWriteValue(string section, string key, bool value)
        {
            IniWriteValue(section, key, value.ToString());
        }

        public void IniWriteValue(string section, string key, TimeSpan value)
        {
            // Stored as ticks so IniReadTimeSpanValue can parse it back as a long.
            IniWriteValue(section, key, value.Ticks.ToString());
        }

        public void IniWriteValue(string section, string key, long value)
        {
            IniWriteValue(section, key, value.ToString());
        }

        public void IniWriteValue(string section, string key, int value)
        {
            IniWriteValue(section, key, value.ToString());
        }

        /// <summary>
        /// Read a value from the header passed in the "Key" ddl, if the key isn'T present the value passed in the default will get returned.  If nothing is passed for the default blank is returned.
        /// </summary>
        public string IniReadValue(string section, string key, string defaultValue = null)
        {
            // Values longer than 254 characters are truncated by the 255-character buffer.
            var retVal = new StringBuilder(255);
            GetPrivateProfileString(section, key, defaultValue, retVal, 255, _iniFileName);
            return retVal.ToString();
        }

        public int IniReadIntValue(string section, string key, int defaultValue = 0)
        {
            var value = defaultValue;
            // The default is passed as text so a missing key still parses; unparsable text also
            // falls back to the default.
            var valueString = IniReadValue(section, key, value.ToString());
            if(string.IsNullOrEmpty(valueString) || !int.TryParse(valueString, out value))
                value = defaultValue;
            return value;
        }

        public int? IniReadIntNullableValue(string section, string key, int? defaultValue = null)
        {
            int? value = defaultValue;
            // A null default converts to an empty string, which leaves the result at the null
            // default.
            var valueString = IniReadValue(section, key, value.ToString());
            int intValue;
            if(!string.IsNullOrEmpty(valueString) && int.TryParse(valueString, out intValue))
                value = intValue;
            return value;
        }

        public DateTime? IniReadDateTimeNullableValue(string section, string key, DateTime? defaultValue = null)
        {
            DateTime? value = defaultValue;
            // DateTime text is written and read with the current culture, so a culture change can
            // make stored values unparsable and return the default.
            var valueString = IniReadValue(section, key, value.ToString());
            DateTime dateTimeValue;
            if (!string.IsNullOrEmpty(valueString) && DateTime.TryParse(valueString, out dateTimeValue))
                value = dateTimeValue;
            return value;
        }

        public bool IniReadBoolValue(string section, string key, bool defaultValue = false)
        {
            bool value;
            if (!bool.TryParse(IniReadValue(section, key, defaultValue.ToString()), out value))
                value = defaultValue;
            return value;
        }

        public TimeSpan IniReadTimeSpanValue(string section, string key, TimeSpan defaultValue = new TimeSpan())
        {
            var value = defaultValue;
            long valueLong;
            // Ticks only: a missing key yields the default's "hh:mm:ss" text, which fails long
            // parsing and so also returns the default.
            if (long.TryParse(IniReadValue(section, key, defaultValue.ToString()), out valueLong))
                value = new TimeSpan(valueLong);
            return value;
        }

        public long IniReadLongValue(string section, string key, long defaultValue = default(long))
        {
            var value = defaultValue;
            var valueString = IniReadValue(section, key, value.ToString());
            if (string.IsNullOrEmpty(valueString) || !long.TryParse(valueString, out value))
                value = defaultValue;
            return value;
        }

        #region Wrapped Methods

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section,
            string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section,
            string key, string def, StringBuilder retVal,
            int size, string filePath);

        #endregion
    }
}
