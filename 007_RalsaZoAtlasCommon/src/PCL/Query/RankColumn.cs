/*
 * Rank column named Row with an empty label. Its Atlas type is Integer, and Create is a plain
 * constructor call.
 */
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.Query
{
    [DataContract(Namespace = "http://schemas.example/JetUploader10", IsReference = true)]
    public class RankColumn : Column
    {
        public const string DefaultName = "Row";

        public RankColumn() : base(ColumnType.Rank, string.Empty)
        {
            Name = DefaultName;
        }
        
        public override string GetAtlasSupportedType()
        {
            return "Integer";
        }

        public static RankColumn Create()
        {
            return new RankColumn();
        }
    }
}
