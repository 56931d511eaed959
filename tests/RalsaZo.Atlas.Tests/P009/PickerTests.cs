/*
 * Exercises the table picker's collections and view models with no view attached.
 * ObservableCollection2 batches change notifications. A suggestion group's per-connection table
 * list keeps its displayed nodes and saved data source entries in the same order. The builder and
 * selector view models search tables by name or label and split the matches into lists. Tables are
 * entities with only a name and a label, and the view models get null for the services they take.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using RalsaZo.Atlas.Common.Extensions;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.CommonClient;
using RalsaZo.Atlas.Controls.MVM.Panes.Builders.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.SuggestionsManager;
using RalsaZo.Atlas.Controls.MVM.Wizards.SuggestionsManager.TableSelector;
using RalsaZo.Atlas.Controls.MVM.Wizards.TableSelector;
using Xunit;

namespace RalsaZo.Atlas.Tests.P009
{
    public class PickerTests
    {
        /// <summary>
        /// The name and label set here are the fields the searches below match on.
        /// </summary>
        private static Entity Table(string name, string label) => new Entity().SetName(name).SetLabel(label);

        [Fact]
        public void ObservableCollection2_HoldsEventsWhileSuspendedAndResetsOnceOnResume()
        {
            var items = new ObservableCollection2<int>(new[] { 1, 2 });
            var actions = new List<NotifyCollectionChangedAction>();
            items.CollectionChanged += (s, e) => actions.Add(e.Action);

            // While suspended, neither Clear nor the two Adds raise an event.
            items.SuspendEvents();
            items.Clear();
            items.Add(3);
            items.Add(4);
            Assert.Empty(actions);

            // Resume raises one Reset for the whole batch rather than one event per change, and
            // the collection already holds the new contents.
            items.ResumeEvents();
            Assert.Equal(NotifyCollectionChangedAction.Reset, Assert.Single(actions));
            Assert.Equal(new[] { 3, 4 }, items);

            // Suspending and resuming with no change in between raises nothing. After that, each
            // change raises its own event again, so the count goes from 1 to 2 with an Add.
            items.SuspendEvents();
            items.ResumeEvents();
            items.Add(5);
            Assert.Equal(2, actions.Count);
            Assert.Equal(NotifyCollectionChangedAction.Add, actions[1]);
        }

        [Fact]
        public void TablePicker_SearchSplitsActiveListFromOtherTablesOfConnection()
        {
            // The view model's services are null. Local matches come from the active list. Server
            // matches come from AllEntities, leaving out tables already in the active list.
            var vm = new DataSourceBuilderViewModel(null, null, null, null);
            var group = new SuggestionGroup(new TableSuggestionList("Suggestions"));
            vm.ActiveList = group.AddConnectionTableList("LocalHost", DataPlatform.Unknown);
            vm.ActiveList.AddEntity(vm, Table("CustTable", "Customers"));
            vm.ActiveList.AddEntity(vm, Table("LedgerTrans", "Ledger transactions"));
            vm.IsEntitiesLoaded = true;
            vm.AllEntities.AddRange(new[] { Table("CustTable", "Customers"), Table("CustTrans", "Customer transactions"),
                Table("LedgerTable", "Accounts") }.Select(e => new TableNodeViewModel(vm, e)));

            // "cust" finds CustTable in the active list. CustTable also appears in AllEntities but
            // is not repeated as a server match, so only CustTrans is a server match.
            vm.SearchResult.Search("cust");
            Assert.Equal(new[] { "CustTable" }, vm.SearchResult.LocalMatches.Select(n => n.Name));
            Assert.Equal(new[] { "CustTrans" }, vm.SearchResult.ServerMatches.Select(n => n.Name));
            Assert.Equal(SearchRelatedViewState.Server, vm.SearchResult.ViewState);

            // Matching ignores case and reaches labels: LedgerTrans is found only through its
            // label "Ledger transactions".
            vm.SearchResult.Search("TRANSACTIONS");
            Assert.Equal(new[] { "LedgerTrans" }, vm.SearchResult.LocalMatches.Select(n => n.Name));

            // An empty search clears both lists and returns ViewState to None.
            vm.SearchResult.Search("");
            Assert.Empty(vm.SearchResult.LocalMatches);
            Assert.Empty(vm.SearchResult.ServerMatches);
            Assert.Equal(SearchRelatedViewState.None, vm.SearchResult.ViewState);
        }

        [Fact]
        public void TablePicker_ListKeepsRowsAndSavedEntriesInStep()
        {
            var group = new SuggestionGroup(new TableSuggestionList("Sales"));
            var list = group.AddConnectionTableList("LocalHost", DataPlatform.Unknown);
            // Connection lookup ignores case, and an unknown connection gives null.
            Assert.Same(list, group.GetConnectionTables("localhost"));
            Assert.Null(group.GetConnectionTables("Other"));
            foreach (var name in new[] { "A", "B", "C" }) list.AddEntity(null, Table(name, name));

            // Move(0, 2) takes the first row to the last index, and the saved DataSources list is
            // reordered the same way.
            list.Move(0, 2);
            Assert.Equal(new[] { "B", "C", "A" }, list.TableNodes.Select(n => n.Name));
            Assert.Equal(new[] { "B", "C", "A" }, list.List.DataSources.Select(e => e.Name));

            // Name checks ignore case, and RemoveTable drops the row and its saved entry together.
            Assert.True(list.ContainsTableNode("c"));
            list.RemoveTable("c");
            Assert.False(list.ContainsTableNode("C"));
            Assert.Equal(new[] { "B", "A" }, list.List.DataSources.Select(e => e.Name));
        }

        [Fact]
        public void SuggestionList_SearchChecksListedTablesAndToggleAddsOrRemoves()
        {
            // The first delegate hands the selector one table by name, ignoring the connection,
            // and tables[t] throws for an unknown name. The second returns every table.
            var tables = new[] { Table("CustTrans", "Customer Transactions"), Table("CustTable", "Customers"),
                Table("CurrencyCode", "Currency"), Table("LedgerTrans", "Ledger Transactions") }.ToDictionary(e => e.GetName());
            var vm = new TableSelectorViewModel(null, new Suggestion("IT", new List<AtlasDataSourceList>()), "localhost",
                DataPlatform.Unknown, null, null, (c, t) => tables[t], c => tables.Values.ToList());
            // CustTable is added before the search, so it counts as already listed.
            vm.OnAdd(new SearchTableNode(tables["CustTable"], vm));

            vm.SearchText = "cust";
            // "cust" matches CustTrans and CustTable. CurrencyCode and LedgerTrans do not contain
            // it in name or label. Only the already listed CustTable starts checked.
            vm.BeginSearchCommand.Execute(null);
            Assert.Equal(new[] { "CustTrans", "CustTable" }, vm.SearchResult.Select(n => n.Name));
            Assert.Equal(new[] { false, true }, vm.SearchResult.Select(n => n.IsChecked));

            // Each toggle flips its check and adds the table to TableListNodes or removes it, so
            // afterwards CustTrans is the only table listed.
            vm.SearchResult[0].ToggleCommand.Execute(null);
            vm.SearchResult[1].ToggleCommand.Execute(null);
            Assert.Equal(new[] { true, false }, vm.SearchResult.Select(n => n.IsChecked));
            Assert.Equal(new[] { "CustTrans" }, vm.TableListNodes.Select(n => n.Name));
        }
    }
}
