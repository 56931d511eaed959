/*
 * Holds static lookup tables for each DataPlatform enum value: its group, its display group with a
 * sort position, a title, a description and the license capability of its display group. The query
 * members read these tables with LINQ. Most lookups take the first matching entry, so a platform
 * missing from a table yields the enum's default value instead of an error. The display order
 * comes from a static counter that is bumped while the tables are initialised. The data-service
 * group list is built lazily on first use and kept in a static field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.Common
{
    public class DataPlatforms
    {
        /// <summary>
        /// Static initializers run in textual order, so this must be declared above
        /// DataPlatformDisplayGroups. Each _displayOrder++ there yields the current value and then
        /// increments, so the first entry gets 0, the next 1, and so on.
        /// </summary>
        private static int _displayOrder = 0;

        /// <summary>
        /// DataPlatformGroup() reads this forwards and DataPlatformList() reads it in reverse. Here
        /// Ax7 and OData both map to the OData group, so DataPlatformList(OData) yields Ax7 then
        /// OData.
        /// </summary>
        private static readonly List<Tuple<DataPlatform, DataPlatformGroup>> DataPlatformGroups = new List<Tuple<DataPlatform, DataPlatformGroup>>
        {
            new Tuple<DataPlatform, DataPlatformGroup>(DataPlatform.Ax7, PCL.DataPlatformGroup.OData),
            new Tuple<DataPlatform, DataPlatformGroup>(DataPlatform.Management, PCL.DataPlatformGroup.Management),
            new Tuple<DataPlatform, DataPlatformGroup>(DataPlatform.OData, PCL.DataPlatformGroup.OData)
        };

        /// <summary>
        /// Item3 is the sort key used by DataPlatformDisplay, DataServiceDisplay and DisplayOrder.
        /// </summary>
        private static readonly List<Tuple<DataPlatform, DataPlatformDisplayGroup, int>> DataPlatformDisplayGroups = new List<Tuple<DataPlatform, DataPlatformDisplayGroup, int>>
        {
            new Tuple<DataPlatform, DataPlatformDisplayGroup, int>(DataPlatform.Ax7, PCL.DataPlatformDisplayGroup.AX, _displayOrder++),
        };

        public static readonly Dictionary<DataPlatformDisplayGroup, string> DataPlatformDisplayGroupTitle = new Dictionary<DataPlatformDisplayGroup, string>{
            {PCL.DataPlatformDisplayGroup.AX, "AX Services"},
        };

        /// <summary>
        /// DataPlatformLicenseCapabilities indexes this directly, so a display group without an
        /// entry throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<DataPlatformDisplayGroup, LicenseCapabilities> DataPlatformDisplayGroupLicenseCapabilities = new Dictionary<DataPlatformDisplayGroup, LicenseCapabilities>
        {
            {PCL.DataPlatformDisplayGroup.AX , LicenseCapabilities.DynamicsAx},
        };

        /// <summary>
        /// IsDataService(DataPlatform) checks membership here, and DataServiceGroupList is derived
        /// from it.
        /// </summary>
        private static readonly IEnumerable<DataPlatform> DataServiceList = new List<DataPlatform>
        {
            DataPlatform.Ax7,
        };

        /// <summary>
        /// Null until DataServiceGroupList is first read.
        /// </summary>
        private static IEnumerable<DataPlatformGroup> _dataServiceGroupList = null;

        private static readonly List<DataPlatformGroup> UploadDataPlatformGroups = new List<DataPlatformGroup>
        {
            PCL.DataPlatformGroup.AX,
            PCL.DataPlatformGroup.OData,
        };
        
        public static readonly Dictionary<DataPlatform, string> DataPlatformTitle = new Dictionary<DataPlatform, string>
        {
            { DataPlatform.Ax7, "Dynamics 365 for Operations" },
        };

        public static readonly Dictionary<DataPlatform, string> DataPlatformDescription = new Dictionary<DataPlatform, string>
        {
            { DataPlatform.Ax7, "Microsoft Dynamics 365 for Operations" },
            { DataPlatform.Cache, "Cache service" }
        };

        public static IEnumerable<DataPlatform> DataPlatformDisplay
        {
            // Sorted by Item3 in ascending order, so platforms appear in the order they were
            // listed.
            get { return DataPlatformDisplayGroups.OrderBy(dp => dp.Item3).Select(dp => dp.Item1); }
        }

        public static IEnumerable<DataPlatform> DataServiceDisplay
        {
            get
            {
                // Keeps the DataPlatformDisplay order but drops platforms missing from
                // DataServiceList.
                return DataPlatformDisplayGroups
                    .Where(dp => DataPlatforms.IsDataService(dp.Item1))
                    .OrderBy(dp => dp.Item3)
                    .Select(dp => dp.Item1);
            }
        }

        public static bool UploadAllowed(DataPlatform dataPlatform)
        {
            // An unlisted platform maps to the default DataPlatformGroup, so it is allowed only if
            // that default value is in UploadDataPlatformGroups.
            return UploadDataPlatformGroups.Contains(DataPlatformGroup(dataPlatform));
        }

        private static IEnumerable<DataPlatformGroup> DataServiceGroupList
        {
            get
            {
                // Only the deferred query is stored, not its results. Each Contains call re-runs
                // the Select and Distinct over DataServiceList.
                return _dataServiceGroupList ?? (_dataServiceGroupList = DataServiceList.Select(DataPlatformGroup).Distinct());
            }
        }

        public static LicenseCapabilities DataPlatformLicenseCapabilities(DataPlatform dataPlatform)
        {
            // Management has no display-group entry, so it resolves to the default display group.
            // That throws unless the default is a key in the capabilities table.
            return DataPlatformDisplayGroupLicenseCapabilities[DataPlatformDisplayGroup(dataPlatform)];
        }

        public static Dictionary<DataPlatform, int> DisplayOrder
        {
            // A new dictionary is built on every read. ToDictionary would throw if a platform
            // appeared twice in DataPlatformDisplayGroups.
            get { return DataPlatformDisplayGroups.ToDictionary(t => t.Item1, t => t.Item3); }
        }

        public static DataPlatformGroup DataPlatformGroup(DataPlatform dataPlatform)
        {
            // Returns the first match. A platform that is not listed gets the enum's default
            // value.
            return DataPlatformGroups.Where(t => t.Item1.Equals(dataPlatform)).Select(t => t.Item2).FirstOrDefault();
        }
        
        public static DataPlatformDisplayGroup DataPlatformDisplayGroup(DataPlatform dataPlatform)
        {
            return DataPlatformDisplayGroups.Where(t => t.Item1.Equals(dataPlatform)).Select(t => t.Item2).FirstOrDefault();
        }
        
        public static IEnumerable<DataPlatform> DataPlatformList(DataPlatformGroup dataPlatformGroup)
        {
            return DataPlatformGroups.Where(t => t.Item2.Equals(dataPlatformGroup)).Select(t => t.Item1);
        }

        public static bool IsDataPlatformAX(DataPlatform dataPlatform)
        {
            // True only for platforms that DataPlatformGroups maps to the AX group.
            return DataPlatformList(PCL.DataPlatformGroup.AX).Contains(dataPlatform);
        }

        public static bool IsDataService(DataPlatform dataPlatform)
        {
            return DataServiceList.Contains(dataPlatform);
        }

        public static bool IsDataService(string dataPlatform)
        {
            // Case-sensitive, unlike FromString. It throws ArgumentException for an unknown name
            // and ArgumentNullException for null.
            return IsDataService((DataPlatform) Enum.Parse(typeof (DataPlatform), dataPlatform));
        }

        public static bool IsDataService(DataPlatformGroup dataPlatformGroup)
        {
            // Ax7 is a data service mapped to the OData group, so passing the OData group returns
            // true.
            return DataServiceGroupList.Contains(dataPlatformGroup);
        }

        public static DataPlatform FromString(string dataPlatform)
        {
            // The true argument makes the match ignore case, so "ax7" parses to Ax7. An unknown
            // name throws ArgumentException.
            return (DataPlatform)Enum.Parse(typeof(DataPlatform), dataPlatform, true);
        }
    }
}
