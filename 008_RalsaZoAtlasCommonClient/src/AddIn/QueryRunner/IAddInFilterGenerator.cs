/*
 * Generates a query's filters; hasInvalidFilter reports whether any was invalid.
 */
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.CommonClient.AddIn.QueryRunner
{
    public interface IAddInFilterGenerator
    {
        void GenerateFilters(ClientQuery query, out bool hasInvalidFilter);
    }
}
