/*
 * Reads and writes objects to streams or strings. knownTypes lists extra types to accept, and one
 * overload takes the target Type at runtime.
 */
using System;
using System.IO;

namespace RalsaZo.Atlas.Common.PCL.Serialization
{
    public interface ISerializer
    {
        T ReadObject<T>(Stream stream, params Type[] knownTypes);

        T ReadObject<T>(string plainText, params Type[] knownTypes);
        
        object ReadObject(string plainText, Type type, params Type[] knownTypes);

        void WriteObject<T>(Stream stream, T obj, params Type[] knownTypes);

        string WriteObject<T>(T obj, params Type[] knownTypes);
    }
}
