/*
 * Sends a list of profiling values to AtlasEventLog as a Profiling event, optionally adding a
 * query serialized to JSON by Newtonsoft.Json.
 */
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RalsaZo.Atlas.Common.Logging
{
    public class Profile
    {
        public static void Write(AtlasLogger logger, List<ProfileValue> values)
        {
            AtlasEventLog.Write(logger, values, AtlasEventLog.EventType.Profiling);
        }

        public static void Write(AtlasLogger logger, List<ProfileValue> values, IMasterQuery query)
        {
            // The entry is added to the caller's own list, so it stays there after the call. The
            // other two query overloads do the same under their own value names.
            values.Add(new ProfileValue(ProfileValue.ValueName.MasterQuery, JsonConvert.SerializeObject(query)));
            AtlasEventLog.Write(logger, values, AtlasEventLog.EventType.Profiling);
        }

        public static void Write(AtlasLogger logger, List<ProfileValue> values, IServerQuery query)
        {
            values.Add(new ProfileValue(ProfileValue.ValueName.ServerQuery, JsonConvert.SerializeObject(query)));
            AtlasEventLog.Write(logger, values, AtlasEventLog.EventType.Profiling);
        }

        public static void Write(AtlasLogger logger, List<ProfileValue> values, IUnionQuery query)
        {
            values.Add(new ProfileValue(ProfileValue.ValueName.UnionQuery, JsonConvert.SerializeObject(query)));
            AtlasEventLog.Write(logger, values, AtlasEventLog.EventType.Profiling);
        }
    }
}
