/*
 * Holds a four-part version number plus a config suffix, all as strings, and can be serialized as
 * a data contract. It formats them into short, full and titled strings. Current builds one
 * instance lazily from the compiled-in constants and returns that cached instance on later reads.
 * AppTitle supplies the product-name prefix that VersionTitle places before the short version.
 */
using System;

namespace RalsaZo.Atlas.Common.PCL
{
    /// <summary>
    /// Purpose: This class reflects the client and server's version number.
    /// </summary>

    [System.Runtime.Serialization.DataContract(Namespace = "http://www.selviza.com/JetUploader10")]
    public class AtlasVersion
    {
        // To comply with .NET versioning (major.minor.hotfix.build)
        private const string MAJORVERSION = "22";
        private const string MINORVERSION = "2";
        private const string HOTFIXVERSION = "0";
        private const string BUILDNUMBER = "5342d629";
        private const string CONFIG = "";

        public readonly static DateTime BUILD_DATE = new DateTime(2022, 07, 12);

        /// <summary>
        /// Set on the first read of Current and returned on later reads.
        /// </summary>
        private static AtlasVersion _currentVersion;

        //********
        public AtlasVersion(string major, string minor, string hotfix, string build, string config)
        {
            Major = major;
            Minor = minor;
            HotFix = hotfix;
            Build = build;
            Config = config;
        }

        /// <summary>
        /// Setters are private, so values come only from the constructor or from deserialization.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string Major { get; private set; }

        [System.Runtime.Serialization.DataMember]
        public string Minor { get; private set; }

        [System.Runtime.Serialization.DataMember]
        public string HotFix { get; private set; }

        [System.Runtime.Serialization.DataMember]
        public string Build { get; private set; }

		[System.Runtime.Serialization.DataMember]		
        public string Config { get; private set; }

        //********
        public string ShortVersion { get { return Major + "." + Minor; } }

        //********
        public string FullVersionWithConfig { get { return Major + "." + Minor + "." + HotFix + "." + Build + Config; } }

        //********
        public string VersionTitle(string appName = null, bool includeAtlasPrefix = true)
        {
            // With appName "Tool", major "1", minor "2" and config "b", the result is "Jet
            // Uploader Tool 1.2b". The trailing space from Title separates the name from the
            // number.
            return AppTitle.Title(appName, includeAtlasPrefix) + ShortVersion + Config;
        }

        //********
        public static AtlasVersion Current
        {
            get
            {
                if (_currentVersion == null)
                {
                    _currentVersion = new AtlasVersion(MAJORVERSION, MINORVERSION, HOTFIXVERSION, BUILDNUMBER, CONFIG);
                }
                return _currentVersion;
            }
        }
    }

    //*********
    public static class AppTitle
    {
        //Purpose: Calculates product's app title.
        public static string Title(string appName = null, bool includeAtlasPrefix = true)
        {
            // With includeAtlasPrefix false and no appName, the result is an empty string.
            var title = includeAtlasPrefix ? "Jet Uploader " : string.Empty;
            // A null or empty appName adds nothing, leaving just the prefix.
            if (!string.IsNullOrEmpty(appName))
            {
                return title + appName + " ";
            }
            return title;
        }
    }
}
