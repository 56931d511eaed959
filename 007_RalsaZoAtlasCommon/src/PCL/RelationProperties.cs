/*
 * Relation property names: table, related field and value.
 */
namespace RalsaZo.Atlas.Common.PCL
{
    public enum RelationProperties
    {
        Table,

        RelatedField,

        Value
    }
}
