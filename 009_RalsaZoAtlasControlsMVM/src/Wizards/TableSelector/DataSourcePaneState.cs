/*
 * States of the data source pane, including busy and search-result views.
 */
using RalsaZo.Atlas.CommonClient;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.TableSelector
{
    public enum DataSourcePaneState
    {
        Normal,
        AllTables,
        SearchResult,
        Busy,
    }
}
