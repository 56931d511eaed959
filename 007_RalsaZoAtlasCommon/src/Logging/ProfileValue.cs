/*
 * A name-value pair for profiling logs, serialized to JSON with the keys name and value.
 */
using Newtonsoft.Json;

namespace RalsaZo.Atlas.Common.Logging
{
    public class ProfileValue
    {
        public enum ValueName
        {
            ClientSessionId,
            DetectFilterSplit,
            ElapsedMilliseconds,
            EndTime,
            Id,
            MasterQuery,
            MethodName,
            ServerQuery,
            SessionId,
            ServiceId,
            StartTime,
            UnionQuery
        }

        [JsonProperty("name")]
        public ValueName Name { get; }

        [JsonProperty("value")]
        public string Value { get; }

        public ProfileValue(ValueName name, object value)
        {
            this.Name = name;
            // Any value is stored as its ToString text, so 42 becomes "42"; a null value throws
            // NullReferenceException.
            this.Value = value.ToString();
        }
    }
}
