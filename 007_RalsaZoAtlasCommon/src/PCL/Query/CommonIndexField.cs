/*
 * Describes one column of a query index by field name, data source name, key and column position,
 * as a data contract; QueryIndex compares these to reject duplicate entries.
 */
namespace RalsaZo.Atlas.Common.PCL.Query
{
    using System.Runtime.Serialization;
    [DataContract(IsReference = true, Namespace = "http://www.vendor.example/JetUploader10")]
    public class CommonIndexField
    {
        [DataMember]
        public string FieldName { get; set; }
        [DataMember]
        public string DsName { get; set; }
        [DataMember]
        public string FieldLabel { get; set; }
        [DataMember]
        public string Key { get; set; }
        [DataMember]
        public string DsKey { get; set; }
        [DataMember]
        public int ColumnIndex { get; set; }
        public string RelationToolTip { get; set; }

        /// <summary>
        /// Matches on FieldName, DsName, Key and ColumnIndex only, so label, DsKey and tooltip are
        /// ignored; a null argument throws NullReferenceException.
        /// </summary>
        public bool Equals(CommonIndexField compareField)
        {
            return ((string.Equals(this.FieldName, compareField.FieldName))
                && (string.Equals(this.DsName, compareField.DsName))
                && (string.Equals(this.Key, compareField.Key))
                && (this.ColumnIndex == compareField.ColumnIndex));
        }

        public string GetDs_FieldName()
        {
            return DsName + "_" + FieldName;
        }
    }
}
