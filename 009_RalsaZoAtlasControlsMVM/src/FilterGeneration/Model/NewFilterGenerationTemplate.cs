/*
 * Converts a filter generation template between its stored form, which is keyed by query range
 * fields, and an editable list of layout view models keyed by the wizard's filter view models. It
 * also keeps those layouts in step with the query's filters. Load and Build both walk the union
 * query's master and server queries in order, pair each server query with the ServerQueryVms entry
 * at the same running position, and match range fields to filters by key. Each layout then gets a
 * lookup delegate for the direction it needs. The other methods edit Layouts in place: they drop
 * filters, add numbered layouts and put the system layouts first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Controls.MVM.Panes.Builders.Common;
using G = RalsaZo.Atlas.Common.PCL;
using PL = RalsaZo.Atlas.Common.PCL.PresentationLayer;
namespace RalsaZo.Atlas.Controls.MVM.FilterGeneration.Model
{
    public class NewFilterGenerationTemplate : ViewModelBase
    {

        #region Public members
        /// <summary>
        /// Throws if the client query or its union query is null; a null template is replaced by an
        /// empty one, so the result then has no layouts.
        /// </summary>
        public static NewFilterGenerationTemplate Load(
            PL.Query.ClientQuery clientQuery,
            PL.Query.FilterGeneration.FilterGenerationTemplate template,
            Wizards.Query.ClientQueryVM clientQueryVm)
        {
            template = template ?? new PL.Query.FilterGeneration.FilterGenerationTemplate();
            var filterLookup = new Dictionary<G.Query.FieldString, Wizards.Query.NewFilter>();
            // Running position across all server queries of all master queries. For example,
            // master queries with 2 and 1 server queries use positions 0, 1 and 2, so
            // ServerQueryVms must list its entries in that same order.
            int index = 0;
            var unionQuery = clientQuery?.UnionQuery;
            if (unionQuery == null)
            {
                throw new Exception("Union query cannot be null"); 
            }
            foreach (G.Query.IMasterQuery masterQuery in unionQuery.MasterQueries)
            {
                foreach (G.Query.IServerQuery serverQuery in masterQuery.ServerQueries)
                {
                    // ToDictionary throws ArgumentException if two filters of this server query
                    // view model share a Key.
                    var tableFilters =
                        clientQueryVm.ServerQueryVms[index].GetFilters().ToDictionary(filter => filter.Key);
                    foreach (G.Query.FieldString rangeField in serverQuery.GetRangeFields())
                    {
                        // Every range field needs a filter with the same key in the matching
                        // server query view model, or the indexer throws KeyNotFoundException.
                        var vmFilter = tableFilters[rangeField.Key];
                        filterLookup[rangeField] = vmFilter;
                    }
                    index++;
                }
            }

            var vm = new NewFilterGenerationTemplate(); 
            foreach (PL.Query.FilterGeneration.FilterLayout layout in template.Layouts)
            {
                // The delegate maps stored range fields to filter view models; a field missing
                // from filterLookup throws KeyNotFoundException when the layout calls it.
                NewFilterLayout layoutVm = NewFilterLayout.Load(layout, filter => filterLookup[filter]); 
                vm.Layouts.Add(layoutVm); 
            }

            return vm; 

        }

        /// <summary>
        /// Reverse of Load: it builds a filter-to-range-field lookup from the reference query's
        /// range fields and the current view model's filters, then lets each layout build its
        /// stored form through it. When clientQueryVmCurrent is null, the lookup stays empty and
        /// the reference query is not checked.
        /// </summary>
        public PL.Query.FilterGeneration.FilterGenerationTemplate Build(Wizards.Query.ClientQueryVM clientQueryVmCurrent, PL.Query.ClientQuery clientQueryVmReference)
        {
            var filterLookup = new Dictionary<Wizards.Query.NewFilter, G.Query.FieldString>(); 
            if(clientQueryVmCurrent != null)
            {
                int index = 0;
                var unionQueryRef = clientQueryVmReference?.UnionQuery;
                if (unionQueryRef == null)
                {
                    throw new Exception("Union queryVm cannot be null");
                }
                foreach(G.Query.IMasterQuery masterQueryRef in unionQueryRef.MasterQueries)
                {
                    foreach(G.Query.IServerQuery serverQueryRef in masterQueryRef.ServerQueries)
                    {
                        var tableFilters = clientQueryVmCurrent.ServerQueryVms[index].GetFilters().ToDictionary(filter => filter.Key);
                        foreach (G.Query.FieldString rangeField in serverQueryRef.GetRangeFields())
                        {
                            var vmFilter = tableFilters[rangeField.Key];
                            filterLookup[vmFilter] = rangeField;
                        }
                        index++;
                    }
                }
            }
            var template = new PL.Query.FilterGeneration.FilterGenerationTemplate();
            // Layouts are built in their current order, so the stored template keeps the order of
            // Layouts.
            foreach(var layout in this.Layouts.Select(layoutVm => layoutVm.Build(filter => filterLookup[filter])))
            {
                template.Layouts.Add(layout); 
            }
            return template; 
        }

        /// <summary>
        /// Order matters here: Build writes layouts in this order, and CreateSystemFilterLayouts
        /// moves the system layouts to the front.
        /// </summary>
        public ObservableCollection2<NewFilterLayout> Layouts { get; } = new ObservableCollection2<NewFilterLayout>();

        /// <summary>
        /// Takes the filter out of every layout that holds it; layouts without it are left as they
        /// are.
        /// </summary>
        public void RemoveFilter(Wizards.Query.NewFilter filter)
        {
            foreach(var layoutVm in this.Layouts)
            {
                layoutVm.Filters.Remove(filter);
            }
        }

        /// <summary>
        /// Empties each layout's filter list but keeps the layouts themselves.
        /// </summary>
        public void ClearFilters()
        {
            foreach (var layoutVm in this.Layouts)
            {
                layoutVm.Filters.Clear();
            }
        }

        /// <summary>
        /// Removes from every layout each filter that availableFilters does not contain, compared
        /// with the default equality of NewFilter.
        /// </summary>
        public void OnFiltersChanged(List<Wizards.Query.NewFilter> availableFilters)
        {
            foreach (var layoutVm in this.Layouts)
            {
                // Copied to a list first so the layout's Filters collection is not changed while
                // it is being enumerated.
                var outdatedFilters = layoutVm.Filters.Where(filter => !availableFilters.Contains(filter)).ToList();
                foreach (var outdateFilter in outdatedFilters)
                {
                    layoutVm.Filters.Remove(outdateFilter);
                }
            }
        }

        public void AddNewLayout()
        {
            // Numbering uses the current count: with two layouts, the new one gets the key Layout2
            // and the title New layout 2.
            var index = this.Layouts.Count;
            var parameterCheckLayoutVm = new NewFilterLayout(String.Format("Layout{0}", index))
            {
                Title = String.Format("New layout {0}", index)
            };
            this.Layouts.Add(parameterCheckLayoutVm);
        }

        /// <summary>
        /// Rebuilds Layouts with the system layouts first: row then column for formulas, in-sheet
        /// otherwise, each reused if present or newly created. The non-system layouts follow in
        /// their existing order, and any other layout flagged IsSystem is dropped.
        /// </summary>
        public void CreateSystemFilterLayouts(bool isFormula)
        {
            var list = new List<NewFilterLayout>();
            if (isFormula)
            {
                var rowFilterLayout = this.Layouts.FirstOrDefault(layout => layout.IsSystemInRow) ??
                    NewFilterLayout.CreateRowFilterLayout();
                this.Layouts.Remove(rowFilterLayout);
                var columnFilterLayout = this.Layouts.FirstOrDefault(layout => layout.IsSystemInColumn) ??
                    NewFilterLayout.CreateColumnFilterLayout();
                this.Layouts.Remove(columnFilterLayout);
                list.Add(rowFilterLayout);
                list.Add(columnFilterLayout);

            }
            else
            {
                var sheetFilterLayout = this.Layouts.FirstOrDefault(layout => layout.IsSystemInSheet) ??
                    NewFilterLayout.CreateInSheetFilterLayout();
                this.Layouts.Remove(sheetFilterLayout);
                list.Add(sheetFilterLayout);
            }
            list.AddRange(this.Layouts.Where(layout => !layout.IsSystem));
            this.Layouts.Clear();
            this.Layouts.AddRange(list);
        }
        #endregion
    }
}
