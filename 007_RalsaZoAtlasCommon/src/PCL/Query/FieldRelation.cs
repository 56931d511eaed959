/*
 * A field that names a relation; it passes a null value to Field, so ToString returns empty.
 */
namespace RalsaZo.Atlas.Common.PCL.Query
{
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class FieldRelation : Field
    {
        public FieldRelation(DataSource dataSource, string name)
            : base(null, dataSource, name)
        {
        }
    }
}
