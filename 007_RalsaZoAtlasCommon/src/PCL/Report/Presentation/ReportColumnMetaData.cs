/*
 * Serializable list of top-column values for one report column. Deserialization skips the
 * initializer, so a list absent from the data stays null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.Report.Presentation
{
    [DataContract(Namespace = "http://schemas.example/JetUploader10")]
    public class ReportColumnMetaData
    {
        [DataMember]
        public List<ColumnValueMetaData> TopColumns { get; set; } = new List<ColumnValueMetaData>();
    }
}
