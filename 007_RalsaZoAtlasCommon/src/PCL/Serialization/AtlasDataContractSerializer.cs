/*
 * Serializes objects to XML and back with DataContractSerializer, using streams or strings, and
 * deep-copies objects by a round trip. Each read or write builds a fresh serializer for the
 * requested type plus the given known types, so calls share no serializer state. Writes first
 * stamp the current version on IAtlasVersion objects. String output goes through
 * StringWriterEncoding so that the XML declaration names UTF-8.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using RalsaZo.Atlas.Common.PCL.ServiceType;

namespace RalsaZo.Atlas.Common.PCL.Serialization
{
    public class AtlasDataContractSerializer : ISerializer
    {
        public static Encoding Encoding => Encoding.UTF8;

        private DataContractSerializer GetSerializer(Type type, params Type[] knownTypes)
        {
            var serializer = new DataContractSerializer(type, knownTypes);
            return serializer;
        }

        public T ReadObject<T>(Stream stream, params Type[] knownTypes)
        {
            using (var reader = XmlReader.Create(stream))
            {
                return (T)ReadObject(reader, typeof(T), knownTypes);
            }
        }

        public T ReadObject<T>(string xml, params Type[] knownTypes)
        {
            return (T)ReadObject(xml, typeof(T), knownTypes);
        }
        public object ReadObject(string xml, Type type, params Type[] knownTypes)
        {
            using (var stringReader = new StringReader(xml))
            {
                using (var reader = XmlReader.Create(stringReader))
                {
                    return ReadObject(reader, type, knownTypes);
                }
            }
        }


        /// <summary>
        /// The root type is the requested type. Any other runtime type met in the graph must be
        /// listed in knownTypes or declared through a KnownType attribute.
        /// </summary>
        private object ReadObject(XmlReader reader, Type type, params Type[] knownTypes)
        {
            var serializer = GetSerializer(type, knownTypes);
            var obj = serializer.ReadObject(reader);
            return obj;
        }

        public void WriteObject<T>(Stream stream, T obj, params Type[] knownTypes)
        {
            var settings = CreateWriterSettings();
            using (var writer = XmlWriter.Create(stream, settings))
            {
                WriteObject(writer, obj, knownTypes);
            }
        }

        public string WriteObject<T>(T obj, params Type[] knownTypes)
        {
            var sb = new StringBuilder();
            var settings = CreateWriterSettings();

            // A plain StringWriter reports UTF-16, which XmlWriter would write into the
            // declaration; this wrapper reports Encoding instead.
            using (var stringWriter = new StringWriterEncoding(sb, Encoding))
            {
                // Disposing the XmlWriter at the end of this block flushes it, so sb holds the
                // complete document before ToString reads it.
                using (var writer = XmlWriter.Create(stringWriter, settings))
                {
                    WriteObject(writer, obj, knownTypes);
                }
            }
            return sb.ToString();
        }

        private void WriteObject<T>(XmlWriter writer, T obj, params Type[] knownTypes)
        {
            // The object passed in is itself changed, so the caller sees the new Version after
            // writing.
            if (obj is IAtlasVersion version)
            {
                // Updating version of objects serialized from server.
                version.Version = AtlasVersion.Current.FullVersionWithConfig;
            }
            var serializer = GetSerializer(typeof(T), knownTypes);
            serializer.WriteObject(writer, obj);
        }




        private XmlWriterSettings CreateWriterSettings()
        {
            var settings = new XmlWriterSettings
            {
                Indent = true,
                Encoding = Encoding
            };
            return settings;
        }

        /// <summary>
        /// Deep-copies source by writing it to memory and reading it back. PreserveObjectReferences
        /// keeps shared references and cycles intact, and the item limit is lifted for large
        /// graphs. Unlike WriteObject, this stamps no version.
        /// </summary>
        public T CloneObject<T>(T source, params Type[] knownTypes)
        {
            var dataContractSerializerSettings = new DataContractSerializerSettings
            {
                MaxItemsInObjectGraph = int.MaxValue,
                PreserveObjectReferences = true,
                KnownTypes = knownTypes
            };
            var serializer = new DataContractSerializer(typeof(T), dataContractSerializerSettings);

            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, source);
                // Rewinds the stream so ReadObject starts at the beginning of what was just
                // written.
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }
    }
}
