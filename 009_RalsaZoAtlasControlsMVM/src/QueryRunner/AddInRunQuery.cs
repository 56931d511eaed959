/*
 * Runs a query for the add-in by first settling its output name and then resolving its references,
 * resolving its column labels and saving it in the document; a copy then runs through the client
 * and its result goes to the host's insert. InternalRun hands straight to RunQueries, and
 * ValidateQueryName renames the query only on a fresh run.
 */
using System.Linq;
using RalsaZo.Atlas.Client.Shared;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.Extensions;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.CommonClient.AddIn.Common;
using RalsaZo.Atlas.CommonClient.AddIn.QueryRunner;

namespace RalsaZo.Atlas.Controls.MVM.QueryRunner
{
    public class AddInRunQuery : AddInRunQueryBase
    {
        public AddInRunQuery(IAtlasController atlas, IAddInRunQuery addInInsert)
        {
            Atlas = atlas;
            AddInInsert = addInInsert;
        }

        private IAtlasController Atlas { get; }

        private IAddInRunQuery AddInInsert { get; }

        protected override AddInRunQueryResult InternalRun(RunQueryParameter parameter)
        {
            var query = parameter.Query;

            return RunQueries(parameter);
        }

        private AddInRunQueryResult RunQueries(RunQueryParameter parameter)
        {

            var addInRunQueryResult = new AddInRunQueryResult();
            var isRefreshing = parameter.IsRefreshing;
            var query = parameter.Query;

            // Naming runs first, so the name settled here is the one carried into reference
            // resolution and into the saved query.
            ValidateQueryName(Atlas, query, isRefreshing);

            var resolveQueryResult = Atlas.Core.GetReferenceResolver().ResolveQuery(query, IsContextualResolve);
            var warnings = string.Empty;

            if (resolveQueryResult.MissingReferences.Any())
            {
                warnings = resolveQueryResult.GetError();
            }

            Atlas.ResolveQueryColumnLabels(query);
            var queryClone = ObjectCopier.Clone(query);
            if (resolveQueryResult.NoData)
            {
                SetEmptyRecordResult(queryClone);
            }
            Atlas.AtlasAddIn.SaveQueryInDocument(query);
            AddInInsert.InsertReport(query, Atlas.RunUnionQuery(queryClone.UnionQuery), warnings, isRefreshing);

            return addInRunQueryResult;
        }

        protected void ValidateQueryName(IAtlasController atlas, ClientQuery query, bool isRefreshing)
        {
            // A refresh keeps the query's current name, and only a new run picks a name.
            if (!isRefreshing)
            {
                // Takes the first query already placed at the active selection, if there is one,
                // so running over an existing output reuses its title.
                var oldQuery = atlas.AtlasAddIn.GetQueriesAtSelection(atlas.Core.GetActiveSelection()).FirstOrDefault();

                if (oldQuery == null)
                {
                    var queryReference = atlas.GetUniqueOutputNameForQuery(query);
                    query.RenameAndUpdateReference(queryReference);
                }
                else
                {
                    // An existing query's content control title becomes the new name, and a null
                    // or empty title falls back to a generated unique output name, the same as
                    // when no query is found.
                    var queryReference = oldQuery.ContentControlTitle;

                    if (!string.IsNullOrEmpty(queryReference))
                    {
                        query.RenameAndUpdateReference(queryReference);
                    }
                    else
                    {
                        var uniqueOutputName = atlas.GetUniqueOutputNameForQuery(query);
                        query.RenameAndUpdateReference(uniqueOutputName);
                    }
                }
            }
        }
    }
}
