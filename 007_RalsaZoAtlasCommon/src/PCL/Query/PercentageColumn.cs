/*
 * Percentage column named Percentage, typed Real, that refers to another column through
 * ValueColumn.
 */
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.Query
{
    [DataContract(Namespace = "http://schemas.example/JetUploader10", IsReference = true)]
    public class PercentageColumn : Column
    {
        public const string DefaultName = "Percentage";

        public PercentageColumn() : base(ColumnType.Percentage, "")
        {
            Name = DefaultName;
        }
        
        [DataMember]
        public Column ValueColumn { get; set; }

        public override string GetAtlasSupportedType()
        {
            return "Real";
        }

        public static PercentageColumn Create()
        {
            // The returned column has an empty label, and ValueColumn stays null until it is set.
            return new PercentageColumn();
        }
    }
}
