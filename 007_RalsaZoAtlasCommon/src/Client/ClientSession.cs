/*
 * A session that can be serialized as a data contract. It records the server's culture name, short
 * date pattern, long time pattern and version string when it is constructed, so a client can
 * format dates the way the server does. The private fields, not the properties, are the serialized
 * members. When the long time pattern arrives null, it is rebuilt from the culture name on first
 * read and then cached in its field.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.Common.Client
{
    [DataContract(Namespace = "http://www.selviza.com/JetUploader10")]
    public class ClientSession : Session
    {
        [DataMember]
        private string _serverCultureName;

        [DataMember]
        private string _serverShortDatePattern;

        [DataMember]
        private string _serverLongTimePattern;

        [DataMember]
        private string _serverVersionNumber;

        public ClientSession(Guid sessionId, CultureInfo serverCulture)
            : base(sessionId)
        {
            _serverCultureName = serverCulture.Name;
            _serverShortDatePattern = serverCulture.DateTimeFormat.ShortDatePattern;
            _serverLongTimePattern = serverCulture.DateTimeFormat.LongTimePattern;
            // Taken from the version of the process that creates the session.
            _serverVersionNumber = AtlasVersion.Current.FullVersionWithConfig;
        }

        public string ServerCultureName
        {
            get { return _serverCultureName; }
        }

        public string ServerShortDatePattern
        {
            get { return _serverShortDatePattern; }
        }

        public string ServerLongTimePattern
        {
            get
            {
                // A null value here typically means a deserialized payload that lacked this
                // member.
                if (_serverLongTimePattern == null)
                {
                    try
                    {
                        // The assignment caches the rebuilt pattern, so the culture is looked up
                        // only once. If the culture name cannot be resolved, the catch logs the
                        // failure and the getter returns null.
                        return _serverLongTimePattern = new CultureInfo(ServerCultureName).DateTimeFormat.LongTimePattern;
                    }
                    catch
                    {
                        AtlasEventLog.Write($"{nameof(ClientSession)}.{nameof(ServerLongTimePattern)}. Cannot get CultureInfo for '{ServerCultureName}'.", AtlasEventLog.EventType.Information, AtlasEventLog.EventSource.JetUploader);
                    }
                }

                return _serverLongTimePattern;
            }
        }

        public string ServerDateTimePattern
        {
            get
            {
                // For the "en-US" culture this gives "M/d/yyyy h:mm:ss tt". A null time pattern
                // leaves only the date pattern followed by a trailing space.
                return $"{ServerShortDatePattern} {ServerLongTimePattern}";
            }
        }

        public string ServerVersionNumber
        {
            get { return _serverVersionNumber; }
        }
    }
}
