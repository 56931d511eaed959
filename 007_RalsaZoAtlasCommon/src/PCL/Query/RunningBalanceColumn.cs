/*
 * Running-balance column named Balance, typed Real, that refers to another column through
 * ValueColumn.
 */
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.Query
{
    [DataContract(Namespace = "http://schemas.example/JetUploader10", IsReference = true)]
    public class RunningBalanceColumn : Column
    {
        public const string DefaultName = "Balance";

        public RunningBalanceColumn() : base(ColumnType.RunningBalance, "")
        {
            Name = DefaultName;
        }

        public override string GetAtlasSupportedType()
        {
            return "Real";
        }

        [DataMember]
        public Column ValueColumn { get; set; }

        public static RunningBalanceColumn Create()
        {
            // The constructor leaves the label empty, but Create sets it to Balance.
            return new RunningBalanceColumn() {Label = DefaultName};
        }
    }
}
