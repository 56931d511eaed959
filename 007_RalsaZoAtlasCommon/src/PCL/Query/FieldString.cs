/*
 * A field holding a plain value, with a split-by-filter flag kept in the Attributes dictionary.
 */
namespace RalsaZo.Atlas.Common.PCL.Query
{
    using System.Runtime.Serialization;

    [DataContract(IsReference = true, Namespace = "http://www.vendor.example/JetUploader10")]
    public class FieldString : Field
    {
        protected FieldString()
        { }

        public FieldString(object value, DataSource dataSource, string name)
            : base(value, dataSource, name)
        {
        }

        public FieldString(DataSource dataSource, string name, string value)
            : base(value, dataSource, name)
        {
        }

        public bool IsSplitByFilter
        {
            get
            {
                string isSplitByFilter;
                // A missing key reads as false; a stored string that bool.Parse cannot read throws
                // FormatException.
                return (Attributes.TryGetValue("IsSplitByFilter", out isSplitByFilter)
                    && bool.Parse(isSplitByFilter));
            }

            set
            {
                // Removing first means Add never meets a duplicate key; setting false leaves no
                // entry at all.
                Attributes.Remove("IsSplitByFilter");
                if (value)
                {
                    Attributes.Add("IsSplitByFilter", bool.TrueString);
                }
            }
        }
    }
}
