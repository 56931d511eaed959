/*
 * Calculated column whose Atlas type comes from an explicit DataType or, if there is none, from
 * the shape of its formula.
 */
using System;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.Query
{
    [DataContract(Namespace = "http://schemas.example/JetUploader10", IsReference = true)]
    public class FormatColumn : Column
    {
        private string _formula;

        public const string DefaultName = "Calculation";

        public FormatColumn() : base(ColumnType.CalculatedField, "")
        {
            Name = DefaultName;
        }

        public override string GetAtlasSupportedType()
        {
            if (!string.IsNullOrEmpty(DataType))
                return DataType;

            // Without DataType, an empty formula or one that starts and ends with a single quote
            // is String, and anything else is Real. So 'abc' gives String, A+B gives Real, and a
            // lone quote also gives String.
            var type = "String";
            if (!string.IsNullOrEmpty(Formula))
                if (!(Formula.StartsWith("'") && Formula.EndsWith("'")))
                    type = "Real";
            return type;
        }

        [DataMember]
        public String Formula
        {
            get { return _formula ?? (_formula = string.Empty); }
            set { _formula = value; }
        }

        [DataMember]
        public string DataType { get; set; }

        public static FormatColumn Create(string formula)
        {
            return new FormatColumn() {Formula = formula};
        }
    }
}
