/*
 * Column of kind ManagedColumn named Managed that holds a formula string. Its Atlas type is String
 * whatever the formula holds.
 */
using System;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.Query
{
    [DataContract(Namespace = "http://schemas.example/JetUploader10", IsReference = true)]
    public class ManagedColumn : Column
    {
        private string _formula;

        public const string DefaultName = "Managed";

        public ManagedColumn() : base(ColumnType.ManagedColumn, "")
        {
            Name = DefaultName;
        }

        public override string GetAtlasSupportedType()
        {
            return "String";
        }

        [DataMember]
        public String Formula
        {
            // A null left by deserialization reads as an empty string and is stored.
            get { return _formula ?? (_formula = string.Empty); }
            set { _formula = value; }
        }

        /// <summary>
        /// Sets only the formula; Label stays empty.
        /// </summary>
        public static ManagedColumn Create(string formula)
        {
            return new ManagedColumn() {Formula = formula};
        }
    }
}
