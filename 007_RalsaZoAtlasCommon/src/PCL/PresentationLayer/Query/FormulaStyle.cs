/*
 * Holds number formatting options for a formula result and turns them into a custom .NET format
 * string, which is applied to the value after an optional sign inversion.
 */
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Query
{
    [DataContract(IsReference = true, Namespace = "http://www.uploader.example/JetUploader10")]
    public class FormulaStyle
    {
        [DataMember]
        public bool IsInvertSign { get; set; }

        [DataMember]
        public bool IsShowThousandSeparator { get; set; }

        [DataMember]
        public bool IsShowTitle { get; set; }

        public FormulaStyle()
        {
            InsertMethod = FormulaInsertMethod.UDF;
        }
        
        [DataMember]
        private int _numDecimals = 2;

        public int NumDecimals
        {
            get { return _numDecimals; }
            set { _numDecimals = value; }
        }

        /// <summary>
        /// With the separator on and NumDecimals 2, the format is "#,##0.00", so 1234.5 with
        /// IsInvertSign becomes "-1,234.50", using current-culture separators. Zero or negative
        /// NumDecimals adds no decimal part.
        /// </summary>
        public string FormatBalance(double value)
        {
            var sb = new StringBuilder();
            var val = GetValue(value);

            if (IsShowThousandSeparator) sb.Append("#,##0");
            else sb.Append("0");

            if (NumDecimals > 0)
                sb.Append("." + new string('0', NumDecimals));

            return val.ToString(sb.ToString());
        }


        public double GetValue(double value)
        {
            return IsInvertSign ? -value : value;
        }

        /// <summary>
        /// It is not a DataMember, so only new instances get the UDF default set in the
        /// constructor.
        /// </summary>
        public FormulaInsertMethod InsertMethod { get; set; }

        [DataMember(Order = 1)]
        public bool IsMultiThreaded { get; set; }
    }
}
