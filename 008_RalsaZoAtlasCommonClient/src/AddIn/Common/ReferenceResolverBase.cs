/*
 * Fills server-query range filters with the values of the controls that their RefersTo attributes
 * name. ResolveQuery runs ResolveServerQuery on each server query of a client query. Each
 * reference goes to the derived class's GetControlValues, then to FallbackResolve if that fails,
 * and misses or empty results are recorded in a ResolveQueryResult.
 */
using System.Linq;
using RalsaZo.Atlas.CommonClient.AddIn;
using RalsaZo.Atlas.CommonClient.AddIn.Common;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.Extensions;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.CommonClient.AddIn.Common
{
    public abstract class ReferenceResolverBase
    {
        /// <summary>
        ///     Resolve control reference
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public abstract ResolveControlResult GetControlValues(ResolveControlParameter parameter);

        /// <summary>
        /// Kept on the instance because ResolveReference reads it; each ResolveQuery or
        /// ResolveServerQuery call overwrites it.
        /// </summary>
        private bool IsContextual { get; set; }

        public ResolveControlDelegate FallbackResolve { private get; set; }

        /// <summary>
        ///     Resolves the references of all server queries of the client query.
        /// </summary>
        /// <returns></returns>
        public ResolveQueryResult ResolveQuery(ClientQuery clientQuery, bool isContextual)
        {
            IsContextual = isContextual;
            var result = new ResolveQueryResult();

            foreach (var serverQuery in clientQuery.GetServerQueries())
            {
                var serverResult = ResolveServerQuery(serverQuery,isContextual);
                result.MissingReferences.AddRange(serverResult.MissingReferences);
                
                // NoData is sticky: one server query with an empty resolved reference marks the
                // whole client query.
                if (serverResult.NoData)
                {
                    result.NoData = true;
                }
            }
            
            return result;
        }
        
        private void ResolveLabelQuery(ResolveQueryResult masterResult, LabelPresentation label)
        {
            label.Resolve(toResolve =>
                {
                    // Only texts starting with "=" are references; a resolved one is replaced by
                    // its comma-joined values, and anything else is returned as given.
                    if (toResolve?.StartsWith("=")==true)
                    {
                        var result = ResolveReference(masterResult, toResolve);
                        if (result.IsResolved)
                            return result.GetTextValues();
                    }

                    return toResolve;
                }
            );
        }

        public ResolveQueryResult ResolveServerQuery(IServerQuery serverQuery, bool isContextual)
        {
            IsContextual = isContextual;
            var result = new ResolveQueryResult();

            foreach (var filter in serverQuery.GetRangeFields())
            {
                string refersTo;

                if (!filter.Attributes.TryGetValue("RefersTo", out refersTo)) continue;
                
                var control = ResolveReference(result, refersTo);
                
                // A resolved reference with no values leaves the filter untouched, while
                // ResolveReference has already set NoData.
                if (control.IsResolved && control.Values.Any())
                {
                    filter.Value = control.GetTextValues();
                }
            }

            return result;
        }

        private ResolveControlResult ResolveReference(ResolveQueryResult result, string referTo)
        {
            // Removes every "=", not only the leading one, before the name is passed to the
            // resolvers.
            var reference = referTo.Replace("=", "");
            var isReturnDependency = IsContextual;
            // Values are asked for formatted, and rounded dates are expanded only in contextual
            // mode.
            var resolveResult = GetControlValues(
                new ResolveControlParameter(reference, IsContextual, true, isReturnDependency)
            );

            if (!resolveResult.IsResolved && FallbackResolve != null)
            {
                resolveResult = FallbackResolve(reference);
            }

            if (resolveResult.IsResolved)
            {
                if (!resolveResult.Values.Any()) result.NoData = true;
            }
            else
            {
                // The original text is recorded: an unresolved "=Region" yields the error "Missing
                // references: =Region".
                result.MissingReferences.Add(referTo);
            }

            return resolveResult;
        }
    }
}
