using System;
using System.IO;
using System.Reflection;

namespace RalsaZo.Atlas.Common
{
    /// <summary>
    /// Tokens of the filter syntax and the installation folder.
    /// </summary>
    public static class AtlasCommon
    {
        /// <summary>
        /// Filters meaning "empty value"; the first is the one a user types.
        /// </summary>
        public static readonly string[] EmptyStringFilters = { "''", string.Empty };

        public const string NotCharacter = "!";

        public const string RangeSeparator = "..";

        /// <summary>
        /// Folder of the running program's assemblies.
        /// </summary>
        public static string CurrentPath()
        {
            return Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
        }
    }
}
