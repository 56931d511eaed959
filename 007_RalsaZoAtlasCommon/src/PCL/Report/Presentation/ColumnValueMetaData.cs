/*
 * Serializable record of one column's index, name and value. The KnownType entry lets Data hold an
 * AtlasType.Time.
 */
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.Report.Presentation
{
    [DataContract(Namespace = "http://schemas.example/JetUploader10")]
    [KnownType(typeof(AtlasType.Time))]
    public class ColumnValueMetaData
    {
        [DataMember]
        public int ColumnIndex
       {
            get;
            set;
        }

        [DataMember]
        public string ColumnName
        {
            get;
            set;
        }
        
        [DataMember]
        public object Data
        {
            get;
            set;
        }
        public override string ToString()
        {
            // Prints the index, name and value, for example 2: Amount = 10.
            return $"{ColumnIndex}: {ColumnName} = {Data}";
        }
    }
}
