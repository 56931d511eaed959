/*
 * Chooses how a formula is inserted, either UDF or Native.
 */
namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Query
{
    public enum FormulaInsertMethod
    {
        UDF,

        Native
    }
}
