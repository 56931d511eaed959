using System;
using RalsaZo.Atlas.Common.PCL.Serialization;

namespace RalsaZo.Atlas.Common
{
    /// <summary>
    /// Deep copy through a data contract round trip.
    /// </summary>
    public static class ObjectCopier
    {
        public static T Clone<T>(T source, params Type[] knownTypes)
        {
            return AtlasSerializer.Xml.CloneObject(source, knownTypes);
        }
    }
}
