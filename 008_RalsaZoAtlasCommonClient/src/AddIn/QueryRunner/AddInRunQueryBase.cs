/*
 * Base for add-in query runners. Run calls the subclass's InternalRun and merges its result into a
 * new result object, recording any exception as an error on that result instead of letting it
 * escape.
 */
using System;
using System.Linq;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.CommonClient.AddIn.Common;

namespace RalsaZo.Atlas.CommonClient.AddIn.QueryRunner
{
    public abstract class AddInRunQueryBase
    {
        protected abstract AddInRunQueryResult InternalRun(RunQueryParameter parameter);

        public bool IsContextualResolve { get; set; }

        public AddInRunQueryResult Run(RunQueryParameter parameter)
        {
            var result = new AddInRunQueryResult();

            try
            {
                var internalResult = InternalRun(parameter);
                result.Merge(internalResult);
            }
            catch (Exception exception)
            {
                result.AddError(exception);
            }

            return result;
        }

        /// <summary>
        /// Sets RecordLimit to zero on every server query under every master query of the clone;
        /// the clone must have a non-null UnionQuery.
        /// </summary>
        protected static void SetEmptyRecordResult(ClientQuery queryClone)
        {
            var servers = queryClone.UnionQuery.MasterQueries.SelectMany(master => master.ServerQueries);
            foreach (var server in servers)
            {
                server.RecordLimit = 0;
            }
        }
    }
}
