/*
 * A table row of the suggestion list editor; TableNode is a table in the list, SearchTableNode a
 * table of the connection found by a search. Both report to the editor through ITableNodeCallback.
 */
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.CommonClient;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SuggestionsManager.TableSelector
{
    public abstract class TableNodeBase : ViewModelBase
    {
        protected TableNodeBase(ITableNodeCallback callback)
        {
            Callback = callback;
        }

        protected ITableNodeCallback Callback { get; }

        public string Name { get; protected set; }

        /// <summary>
        /// The entry to save in the list for this table.
        /// </summary>
        public abstract DataSourceEntry GenerateEntry();
    }
}
