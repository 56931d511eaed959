/*
 * Holds one process-wide, lock-guarded set of metadata lookups: entities, enums, extended data
 * types, views, main tables, name-to-id maps, number sequence record ids and per-language labels.
 * Each map starts as null and is created by the first Add call for it, so every Get method treats
 * a missing map like a missing key and returns null, or -1 for number sequences. Most Add methods
 * keep the first value stored for a key, while AddEntity and AddView overwrite it. Instance
 * methods share _cacheLock. The DataMember state can be written to and read back from a stream.
 */
namespace RalsaZo.Atlas.CommonServer
{
    using RalsaZo.Atlas.Common;
    using RalsaZo.Atlas.Common.Metadata;
    using RalsaZo.Atlas.Common.PCL;
    using RalsaZo.Atlas.Common.PCL.Query;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// Only fields marked DataMember are serialized, so the label map and the static date interval
    /// queries are not saved with the cache.
    /// </summary>
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public sealed class ServerCache
    {
        #region Private Members

        /// <summary>
        /// Reached only through the TableList property. It is a separate list and is not rebuilt
        /// from _tables.
        /// </summary>
        [DataMember]
        private List<Entity> _tableList;
        /// <summary>
        /// Created by AddEntity with a case-insensitive comparer, so "CustTable" and "CUSTTABLE"
        /// name the same entry.
        /// </summary>
        [DataMember]
        private Dictionary<string, Entity> _tables;
        /// <summary>
        /// Keyed by enum id. AddEnum keeps the first entity stored for an id.
        /// </summary>
        [DataMember]
        private Dictionary<int, Entity> _enums;
        [DataMember]
        private List<Entity> _enumsList;
        /// <summary>
        /// Keyed by extended data type id. AddExtendedDataType keeps the first entity stored for an
        /// id.
        /// </summary>
        [DataMember]
        private Dictionary<int, Entity> _extendedDataTypes;
        [DataMember]
        private List<Entity> _extendedDataTypesList;
        /// <summary>
        /// Created with the default comparer, so view keys are case-sensitive, unlike _tables.
        /// </summary>
        [DataMember]
        private Dictionary<string, Entity> _views;
        /// <summary>
        /// Case-sensitive and first-wins, filled by AddMainTable.
        /// </summary>
        [DataMember]
        private Dictionary<string, Entity> _mainTables;
        /// <summary>
        /// This and the next four name-to-id maps use the default case-sensitive comparer and keep
        /// the first id added for a name.
        /// </summary>
        [DataMember]
        private Dictionary<string, int> _tableNameToId;
        [DataMember]
        private Dictionary<string, int> _fieldNameToId;
        [DataMember]
        private Dictionary<string, int> _enumNameToId;
        [DataMember]
        private Dictionary<string, int> _enumValueNameToId;
        [DataMember]
        private Dictionary<string, int> _typeNameToId;
        /// <summary>
        /// Uses an invariant-culture, case-insensitive comparer. A key that was never added reads
        /// back as -1.
        /// </summary>
        [DataMember]
        private Dictionary<string, long> _numberSequenceRecId;
        /// <summary>
        /// Not a DataMember, so after RestoreInstanceFromStream it is null until the
        /// LanguageCodeToLabels getter recreates it empty.
        /// </summary>
        [NonSerialized]
        private Dictionary<string, Dictionary<string, string>> _languageCodeToLabels;

        /// <summary>
        /// Static and therefore outside serialization. Restoring an instance from a stream leaves
        /// it untouched, but ClearCache empties it.
        /// </summary>
        private static Dictionary<string, IServerQuery> _dateIntervalQuery;

        /// <summary>
        /// Read and assigned by Instance, and replaced outright by RestoreInstanceFromStream.
        /// </summary>
        private static volatile ServerCache _instance;
        private static readonly object _syncRoot = new Object();

        /// <summary>
        /// The single lock that guards every map and list field. The static date interval methods
        /// use it too.
        /// </summary>
        private static readonly object _cacheLock = new Object();

        /// <summary>
        /// Only handed out through TableListLock. No method of this class ever locks it.
        /// </summary>
        private static readonly object _tableListLock = new Object();

        #endregion

        /// <summary>
        /// Private, so instances come only from Instance or from deserialization.
        /// </summary>
        private ServerCache()
        {
        }

        /// <summary>
        /// Singleton ServerCache class
        /// </summary>
        public static ServerCache Instance
        {
            get
            {
                // Creation happens under _syncRoot, so concurrent first callers all get the same
                // object.
                lock (_syncRoot)
                {
                    if (_instance == null)
                    {
                        if (_instance == null)
                        {
                            _instance = new ServerCache();
                        }
                    }
                };
                return _instance;
            }

        }

        /// <summary>
        /// Replaces the singleton with whatever the stream holds. Later Instance calls return that
        /// object, and any earlier reference keeps pointing at the old one.
        /// </summary>
        public static void RestoreInstanceFromStream(System.IO.Stream stream)
        {
            // NetDataContractSerializer writes .NET type information, so the stream must come from
            // SaveInstanceToStream or an equivalent writer of this type.
            System.Runtime.Serialization.NetDataContractSerializer ser = new System.Runtime.Serialization.NetDataContractSerializer();
            _instance = (ServerCache)ser.ReadObject(stream);
        }

        /// <summary>
        /// Goes through Instance, so calling it before any cache exists creates and writes an empty
        /// one.
        /// </summary>
        public static void SaveInstanceToStream(System.IO.Stream stream)
        {
            System.Runtime.Serialization.NetDataContractSerializer ser = new System.Runtime.Serialization.NetDataContractSerializer();
            ser.WriteObject(stream, Instance);
        }

        /// <summary>
        /// Cache clean up
        /// </summary>
        public void ClearCache()
        {
            // Sets every map to null so the next Add calls rebuild them. Labels are the exception
            // and get a fresh empty map.
            lock (_cacheLock)
            {
                _tables = null;
                _enums = null;
                _enumsList = null;
                _extendedDataTypes = null;
                _extendedDataTypesList = null;
                _views = null;
                _mainTables = null;
                _tableNameToId = null;
                _fieldNameToId = null;
                _enumNameToId = null;
                _enumValueNameToId = null;
                _typeNameToId = null;
                _numberSequenceRecId = null;
                // Recreated with the same case-insensitive comparer that the lazy getter uses.
                _languageCodeToLabels = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
                // This field is static, so clearing goes beyond this instance's own fields.
                _dateIntervalQuery = null;
                _tableList = null;
            }
        }

        /// <summary>
        /// Returns null if no entity was ever added or the id is absent. The id match ignores case.
        /// </summary>
        public Entity GetEntity(string id)
        {
            Entity entity = null;
            lock (_cacheLock)
            {
                if (_tables != null)
                {
                    if (_tables.ContainsKey(id))
                    {
                        entity = _tables[id];
                    }
                }
            }

            return entity;
        }

        public List<Entity> EntityList()
        {
            List<Entity> entities = null;
            lock (_cacheLock)
            {
                if (_tables != null)
                {
                    // Returns a new list built from the current values, so changing it later does
                    // not change the cache.
                    entities = _tables.Values.ToList();
                }
            }

            return entities;
        }

        /// <summary>
        /// Unlike most Add methods, this one overwrites an existing entry for the same id.
        /// </summary>
        public void AddEntity(string id, Entity table)
        {
            lock (_cacheLock)
            {
                if (_tables == null)
                {
                    _tables = new Dictionary<string, Entity>(StringComparer.OrdinalIgnoreCase);
                }

                _tables[id] = table;
            }
        }

        /// <summary>
        /// Returns null when the enum map is missing or has no entry for the id.
        /// </summary>
        public Entity GetEnum(int id)
        {
            Entity entity = null;
            lock (_cacheLock)
            {
                if (_enums != null)
                {
                    if (_enums.ContainsKey(id))
                    {
                        entity = _enums[id];
                    }
                }
            }

            return entity;
        }

        /// <summary>
        /// A second call with the same id leaves the first entity in place.
        /// </summary>
        public void AddEnum(int id, Entity entityEnum)
        {
            lock (_cacheLock)
            {
                if (_enums == null)
                {
                    _enums = new Dictionary<int, Entity>();
                }

                if (!_enums.ContainsKey(id))
                {
                    _enums[id] = entityEnum;
                }
            }
        }

        /// <summary>
        /// The lock guards only the swap of the reference. The getter hands back the stored list
        /// itself, not a copy.
        /// </summary>
        public List<Entity> EnumsList
        {
            get
            {
                lock (_cacheLock)
                {
                    return _enumsList;
                }
            }
            set
            {
                lock (_cacheLock)
                {
                    _enumsList = value;
                }
            }
        }


        public Entity GetExtendedDataType(int id)
        {
            Entity entity = null;
            lock (_cacheLock)
            {
                if (_extendedDataTypes != null)
                {
                    if (_extendedDataTypes.ContainsKey(id))
                    {
                        entity = _extendedDataTypes[id];
                    }
                }
            }

            return entity;
        }

        public void AddExtendedDataType(int id, Entity edt)
        {
            lock (_cacheLock)
            {
                if (_extendedDataTypes == null)
                {
                    _extendedDataTypes = new Dictionary<int, Entity>();
                }

                if (!_extendedDataTypes.ContainsKey(id))
                {
                    _extendedDataTypes[id] = edt;
                }
            }
        }

        /// <summary>
        /// Keeps the first record id for a key. Keys that differ only in case, such as "Cust" and
        /// "CUST", count as one.
        /// </summary>
        public void AddNumberSequenceRecId(string numberSeqKey, long numberSeqRecId)
        {
            lock (_cacheLock)
            {
                if (_numberSequenceRecId == null)
                {
                    _numberSequenceRecId = new Dictionary<string, long>(StringComparer.InvariantCultureIgnoreCase);
                }

                if (!_numberSequenceRecId.ContainsKey(numberSeqKey))
                {
                    _numberSequenceRecId[numberSeqKey] = numberSeqRecId;
                }
            }
        }

        /// <summary>
        /// Returns -1 as the not-found value when the map was never created or the key is absent.
        /// </summary>
        public long GetNumberSequenceRecId(string numberSeqKey)
        {
            long numberSequenceRecId = -1;
            lock (_cacheLock)
            {
                if (_numberSequenceRecId != null)
                {
                    if (_numberSequenceRecId.ContainsKey(numberSeqKey))
                    {
                        numberSequenceRecId = _numberSequenceRecId[numberSeqKey];
                    }
                }
            }

            return numberSequenceRecId;
        }


        /// <summary>
        /// Same pattern as EnumsList: the stored reference is returned and replaced under
        /// _cacheLock.
        /// </summary>
        public List<Entity> ExtendedDataTypesList
        {
            get
            {
                lock (_cacheLock)
                {
                    return _extendedDataTypesList;
                }
            }
            set
            {
                lock (_cacheLock)
                {
                    _extendedDataTypesList = value;
                }
            }
        }

        /// <summary>
        /// Case-sensitive lookup, so the key must match the casing used in AddView.
        /// </summary>
        public Entity GetView(string id)
        {
            Entity entity = null;
            lock (_cacheLock)
            {
                if (_views != null)
                {
                    if (_views.ContainsKey(id))
                    {
                        entity = _views[id];
                    }
                }
            }

            return entity;
        }

        /// <summary>
        /// Overwrites like AddEntity, but the key comparison here is case-sensitive.
        /// </summary>
        public void AddView(string id, Entity view)
        {
            lock (_cacheLock)
            {
                if (_views == null)
                {
                    _views = new Dictionary<string, Entity>();
                }

                _views[id] = view;
            }
        }

        public Entity GetMainTable(string id)
        {
            Entity entity = null;
            lock (_cacheLock)
            {
                if (_mainTables != null)
                {
                    if (_mainTables.ContainsKey(id))
                    {
                        entity = _mainTables[id];
                    }
                }
            }

            return entity;
        }

        /// <summary>
        /// Keeps the first table added for an id. Later calls for that id are ignored.
        /// </summary>
        public void AddMainTable(string id, Entity mainTable)
        {
            lock (_cacheLock)
            {
                if (_mainTables == null)
                {
                    _mainTables = new Dictionary<string, Entity>();
                }

                if (!_mainTables.ContainsKey(id))
                {
                    _mainTables[id] = mainTable;
                }
            }
        }

        /// <summary>
        /// Returns null rather than a sentinel when the name is unknown.
        /// </summary>
        public int? GetEntityId(string name)
        {
            int? entityId = null;
            lock (_cacheLock)
            {
                if (_tableNameToId != null)
                {
                    if (_tableNameToId.ContainsKey(name))
                    {
                        entityId = _tableNameToId[name];
                    }
                }
            }

            return entityId;
        }

        /// <summary>
        /// The first id recorded for a name stays. Re-adding the name with a different id has no
        /// effect.
        /// </summary>
        public void AddEntityId(string name, int tableId)
        {
            lock (_cacheLock)
            {
                if (_tableNameToId == null)
                {
                    _tableNameToId = new Dictionary<string, int>();
                }

                if (!_tableNameToId.ContainsKey(name))
                {
                    _tableNameToId[name] = tableId;
                }
            }
        }

        public int? GetFieldId(string id)
        {
            int? fieldId = null;
            lock (_cacheLock)
            {
                if (_fieldNameToId != null)
                {
                    if (_fieldNameToId.ContainsKey(id))
                    {
                        fieldId = _fieldNameToId[id];
                    }
                }
            }

            return fieldId;
        }

        /// <summary>
        /// First wins, with case-sensitive field names.
        /// </summary>
        public void AddFieldId(string fieldName, int fieldId)
        {
            lock (_cacheLock)
            {
                if (_fieldNameToId == null)
                {
                    _fieldNameToId = new Dictionary<string, int>();
                }

                if (!_fieldNameToId.ContainsKey(fieldName))
                {
                    _fieldNameToId[fieldName] = fieldId;
                }
            }
        }

        public int? GetEnumIdBasedOnEnumName(string name)
        {
            int? enumId = null;
            lock (_cacheLock)
            {
                if (_enumNameToId != null)
                {
                    if (_enumNameToId.ContainsKey(name))
                    {
                        enumId = _enumNameToId[name];
                    }
                }
            }

            return enumId;
        }

        /// <summary>
        /// Reverse lookup that scans all pairs. If two names share the id, for example
        /// {"A":3,"B":3} looked up with 3, it returns whichever pair the dictionary enumerates
        /// first.
        /// </summary>
        public string GetEnumNameBasedOnEnumId(int enumId)
        {
            string enumName = null;
            lock (_cacheLock)
            {
                if (_enumNameToId != null)
                {
                    // This check guarantees a match exists, so FirstOrDefault below cannot fall
                    // back to the default pair with a null Key.
                    if (_enumNameToId.ContainsValue(enumId))
                    {
                        enumName = _enumNameToId.Where(x => x.Value.Equals(enumId)).FirstOrDefault().Key;
                    }
                }
            }

            return enumName;
        }

        public void AddEnumIdBasedOnEnumName(string enumName, int enumId)
        {
            lock (_cacheLock)
            {
                if (_enumNameToId == null)
                {
                    _enumNameToId = new Dictionary<string, int>();
                }

                if (!_enumNameToId.ContainsKey(enumName))
                {
                    _enumNameToId[enumName] = enumId;
                }
            }
        }

        /// <summary>
        /// Language codes match regardless of case, but label ids are compared case-sensitively.
        /// </summary>
        public string GetLabel(string language, string labelId)
        {
            Dictionary<string, string> labels;
            string label = null;
            lock (_cacheLock)
            {
                if (LanguageCodeToLabels.ContainsKey(language))
                {
                    labels = LanguageCodeToLabels[language];
                }
                else
                {
                    // Even a lookup that misses registers an empty label set for that language, so
                    // the map can grow from reads alone.
                    labels = new Dictionary<string, string>();
                    LanguageCodeToLabels.Add(language, labels);
                }

                if (labels.ContainsKey(labelId))
                {
                    label = labels[labelId];
                }
            }

            return label;
        }

        /// <summary>
        /// Creates the language's label set when needed. Keeps an existing text for a label id
        /// instead of replacing it.
        /// </summary>
        public void AddLabel(string language, string labelId, string label)
        {
            lock (_cacheLock)
            {
                Dictionary<string, string> labels;
                if (LanguageCodeToLabels.ContainsKey(language))
                {
                    labels = LanguageCodeToLabels[language];
                }
                else
                {
                    labels = new Dictionary<string, string>();
                    LanguageCodeToLabels.Add(language, labels);
                }

                if (!labels.ContainsKey(labelId))
                {
                    labels.Add(labelId, label);
                }
            }
        }

        /// <summary>
        /// Merges into an existing language without overwriting labels already present.
        /// </summary>
        public void AddLabels(string language, Dictionary<string, string> labels)
        {
            lock (_cacheLock)
            {
                Dictionary<string, string> labelsDict;
                if (LanguageCodeToLabels.ContainsKey(language))
                {
                    labelsDict = LanguageCodeToLabels[language];
                    foreach (KeyValuePair<string, string> item in labels)
                    {
                        if (!labelsDict.ContainsKey(item.Key))
                        {
                            labelsDict.Add(item.Key, item.Value);
                        }
                    }
                }
                else
                {
                    // Copies the caller's dictionary, so later changes to the argument do not
                    // reach the cache. The copy uses the default comparer.
                    labelsDict = new Dictionary<string, string>(labels);
                    LanguageCodeToLabels.Add(language, labelsDict);
                }
            }
        }

        /// <summary>
        /// Returns a copy, or null when the language has never been seen. A language created by a
        /// missed GetLabel comes back as an empty copy.
        /// </summary>
        public Dictionary<string, string> GetAllLabels(string language)
        {
            Dictionary<string, string> allLabels = null;
            lock (_cacheLock)
            {
                if (LanguageCodeToLabels.ContainsKey(language))
                {
                    allLabels = new Dictionary<string, string>(LanguageCodeToLabels[language]);
                }
            }

            return allLabels;
        }

        public int? GetTypeId(string name)
        {
            int? typeId = null;
            lock (_cacheLock)
            {
                if (_typeNameToId != null)
                {
                    if (_typeNameToId.ContainsKey(name))
                    {
                        typeId = _typeNameToId[name];
                    }
                }
            }

            return typeId;
        }

        /// <summary>
        /// Reverse scan like GetEnumNameBasedOnEnumId: the ContainsValue check ensures a match, and
        /// with duplicate ids the first enumerated name wins.
        /// </summary>
        public string GetTypeName(int typeId)
        {
            string typeName = null;
            lock (_cacheLock)
            {
                if (_typeNameToId != null)
                {
                    if (_typeNameToId.ContainsValue(typeId))
                    {
                        typeName = _typeNameToId.Where(x => x.Value.Equals(typeId)).FirstOrDefault().Key;
                    }
                }
            }

            return typeName;
        }

        public void AddTypeId(string name, int id)
        {
            lock (_cacheLock)
            {
                if (_typeNameToId == null)
                {
                    _typeNameToId = new Dictionary<string, int>();
                }

                if (!_typeNameToId.ContainsKey(name))
                {
                    _typeNameToId[name] = id;
                }
            }
        }

        /// <summary>
        /// Looks up an enum id by a value name. The key is whatever string the caller passed to
        /// AddEnumIdBasedOnEnumValue.
        /// </summary>
        public int? GetEnumIdBasedOnEnumValue(string name)
        {
            int? enumId = null;
            lock (_cacheLock)
            {
                if (_enumValueNameToId != null)
                {
                    if (_enumValueNameToId.ContainsKey(name))
                    {
                        enumId = _enumValueNameToId[name];
                    }
                }
            }

            return enumId;
        }

        public void AddEnumIdBasedOnEnumValue(string name, int enumId)
        {
            lock (_cacheLock)
            {
                if (_enumValueNameToId == null)
                {
                    _enumValueNameToId = new Dictionary<string, int>();
                }

                if (!_enumValueNameToId.ContainsKey(name))
                {
                    _enumValueNameToId[name] = enumId;
                }
            }
        }

        /// <summary>
        /// Static, so it works without Instance. Returns null when the company id was never added.
        /// </summary>
        public static IServerQuery GetDateIntervalQuery(string companyId)
        {
            IServerQuery query = null;
            lock (_cacheLock)
            {
                if (_dateIntervalQuery != null)
                {
                    if (_dateIntervalQuery.ContainsKey(companyId))
                    {
                        query = _dateIntervalQuery[companyId];
                    }
                }
            }

            return query;
        }

        /// <summary>
        /// Company ids are compared case-sensitively, and the first query stored for a company is
        /// kept.
        /// </summary>
        public static void AddDateIntervalQuery(string companyId, IServerQuery dateIntervalQuery)
        {
            lock (_cacheLock)
            {
                if (_dateIntervalQuery == null)
                {
                    _dateIntervalQuery = new Dictionary<string, IServerQuery>();
                }

                if (!_dateIntervalQuery.ContainsKey(companyId))
                {
                    _dateIntervalQuery[companyId] = dateIntervalQuery;
                }
            }
        }

        /// <summary>
        /// Returns the live map. Methods in this class only reach it while holding _cacheLock, so
        /// outside code that edits it should hold CacheLock as well.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> LanguageCodeToLabels
        {
            get
            {
                // Lazily creates the map on first access, for example after deserialization left
                // the field null.
                return _languageCodeToLabels ??
                    (_languageCodeToLabels = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// As with the other list properties, the lock covers only reading or replacing the
        /// reference.
        /// </summary>
        public List<Entity> TableList
        {
            get
            {
                lock (_cacheLock)
                {
                    return _tableList;
                }
            }
            set
            {
                lock (_cacheLock)
                {
                    _tableList = value;
                }
            }
        }

        /// <summary>
        /// Gives callers a shared lock for work on the table list. This class leaves its use
        /// entirely to them.
        /// </summary>
        public object TableListLock
        {
            get { return _tableListLock; }
        }

        /// <summary>
        /// Lets callers hold the same lock the cache methods use, so several Get and Add calls can
        /// act as one step.
        /// </summary>
        public object CacheLock
        {
            get { return _cacheLock; }
        }

    }
}
