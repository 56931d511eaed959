using System;
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.Common
{
    /// <summary>
    /// Base of the sessions sent between client, server and management service: each has its own id.
    /// </summary>
    [DataContract(Namespace = Constants.XML_NAMESPACE)]
    public class Session
    {
        public Session() : this(Guid.NewGuid())
        {
        }

        public Session(Guid id)
        {
            Id = id;
        }

        [DataMember]
        public Guid Id { get; private set; }
    }
}
