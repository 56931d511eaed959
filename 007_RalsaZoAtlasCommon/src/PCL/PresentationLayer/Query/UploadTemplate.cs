/*
 * Ties a server query to the upload columns that fill it. The validation, atomic-transaction,
 * callback method and return field settings are not kept here; they are string entries in the
 * query's Attributes dictionary, so they travel with the query. Columns are looked up by their
 * field key and can be checked for a multi-column split.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Common.Utils;
using IServerQuery = RalsaZo.Atlas.Common.PCL.Query.IServerQuery;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Query
{
    /// <summary>
    /// ServerQuery is listed as a known type because the Query member is declared as the
    /// IServerQuery interface.
    /// </summary>
    [DataContract(Namespace = "http://www.uploader.example/JetUploader10",
        IsReference = true)]
    [KnownType(typeof(ServerQuery))]
    public class UploadTemplate
    {
        [DataMember]
        private readonly List<UploadColumn> _columns = new List<UploadColumn>();

        [DataMember]
        public IServerQuery Query { get; set; }

        public List<UploadColumn> Columns
        {
            get { return _columns; }
        }

        public UploadTemplate(IServerQuery query)
        {
            Query = query;
        }

        public bool IsDisableValidation
        {
            get
            {
                // False when there is no query, no entry, or a value that is not a boolean string.
                var result = false;
                string value;
                if (Query != null && Query.Attributes.TryGetValue(AtlasQueryAttributeName.DisableValidation, out value))
                    bool.TryParse(value, out result);
                return result;
            }
            set
            {
                // With no query, the assignment is ignored.
                if (Query != null)
                { 
                    // Both keys are removed first, so the Add calls below cannot hit an existing
                    // key and throw.
                    Query.Attributes.Remove(AtlasQueryAttributeName.DisableValidation);
                    Query.Attributes.Remove(AtlasQueryAttributeName.AtomicTransaction);
                    // The outcomes are as follows. True on a JournalHeader or JournalLine query
                    // stores DisableValidation and AtomicTransaction as "True". True on any other
                    // type stores DisableValidation "True" and AtomicTransaction "False". False
                    // leaves DisableValidation absent and stores AtomicTransaction "True".
                    if (value)
                    { 
                        Query.Attributes.Add(AtlasQueryAttributeName.DisableValidation, bool.TrueString);
                        if (Query.QueryType == QueryType.JournalHeader || Query.QueryType == QueryType.JournalLine)
                        {    // makeing sure that non atomic journal uploads works for journals because we need the journal number
                            Query.Attributes.Add(AtlasQueryAttributeName.AtomicTransaction, bool.TrueString);
                        }
                        else
                        {
                            Query.Attributes.Add(AtlasQueryAttributeName.AtomicTransaction, bool.FalseString);
                        }
                    }
                    else
                    {
                        Query.Attributes.Add(AtlasQueryAttributeName.AtomicTransaction, bool.TrueString);
                    }
                }
            }
        }

        public string SuccessMethodName
        {
            get
            {
                // A missing key reads as empty, and the setter removes the key for null or empty,
                // so the two forms match. FailureMethodName and ReturnFieldKey follow the same
                // pattern.
                Query.Attributes.TryGetValue(AtlasQueryAttributeName.SuccessMethodCall, out var result);
                return result ?? string.Empty;
            }
            set
            {
                Query.Attributes.Remove(AtlasQueryAttributeName.SuccessMethodCall);
                if (!string.IsNullOrEmpty(value))
                    Query.Attributes[AtlasQueryAttributeName.SuccessMethodCall] = value;
            }
        }

        public string FailureMethodName
        {
            get
            {
                Query.Attributes.TryGetValue(AtlasQueryAttributeName.FailureMethodCall, out var result);
                return result ?? string.Empty;
            }
            set
            {
                Query.Attributes.Remove(AtlasQueryAttributeName.FailureMethodCall);
                if (!string.IsNullOrEmpty(value))
                    Query.Attributes[AtlasQueryAttributeName.FailureMethodCall] = value;
            }
        }

        public string ReturnFieldKey
        {
            get
            {
                Query.Attributes.TryGetValue(AtlasQueryAttributeName.ReturnField, out var result);
                return result ?? string.Empty;
            }
            set
            {
                Query.Attributes.Remove(AtlasQueryAttributeName.ReturnField);
                if (!string.IsNullOrEmpty(value))
                    Query.Attributes[AtlasQueryAttributeName.ReturnField] = value;
            }
        }
        
        public void RemoveUploadColumn(UploadColumn column)
        {
            // Removes only the first matching entry and does nothing when the column is not in the
            // list.
            Columns.Remove(column);
        }

        public bool HasMultiColumn()
        {
            return Columns.Any(column => column.MultiColumn);
        }

        public UploadColumn GetColumn(string fieldKey)
        {
            // Compares keys with string.Equals, which is ordinal and case-sensitive, and returns
            // null when no column matches.
            return Columns.FirstOrDefault(column => column.Field.Key.Equals(fieldKey));
        }
    }
}
