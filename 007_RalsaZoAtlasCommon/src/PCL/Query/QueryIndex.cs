/*
 * Keeps an ordered, named list of index fields, refusing duplicates and allowing a field to be
 * moved to a new position.
 */
namespace RalsaZo.Atlas.Common.PCL.Query
{
    using System.Runtime.Serialization;
    using System.Collections.Generic;
    using System;
    [DataContract(IsReference = true, Namespace = "http://www.vendor.example/JetUploader10")]
    public class QueryIndex
    {
        [DataMember]
        public List<CommonIndexField> IndexFieldList { get; set; }
        [DataMember]
        public string IndexName { get; set; }

        public QueryIndex(string indexName)
        {
            IndexName = indexName;
            IndexFieldList = new List<CommonIndexField>();
        }

        public void AddField(CommonIndexField indexField)
        {
            // Duplicates are judged by CommonIndexField.Equals on name, data source, key and
            // column; a match is logged as an error and then thrown.
            if (!IndexFieldList.Exists(field => field.Equals(indexField)))
            {
                IndexFieldList.Add(indexField);
            }
            else
            {
                AtlasEventLog.Write("Field " + indexField.FieldName + " already exist in index " + IndexName, AtlasEventLog.EventType.Error, AtlasEventLog.EventSource.JetUploader);
                throw new Exception("Field " + indexField.FieldName + " already exist in index " + IndexName);
            }
        }

        public void MoveField(CommonIndexField indexField, int position)
        {
            // Contains and Remove use default equality, which is reference identity here, so only
            // the same instance moves; for [A, B, C], moving A to 2 removes it and inserts it into
            // [B, C], giving [B, C, A].
            if (IndexFieldList.Contains(indexField))
            {
                IndexFieldList.Remove(indexField);
                IndexFieldList.Insert(position, indexField);
            }
        }
    }
}
