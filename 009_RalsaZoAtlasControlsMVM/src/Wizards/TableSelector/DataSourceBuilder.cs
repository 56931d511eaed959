/*
 * Callback signature receiving the NewDataSource that a data source builder produces.
 */
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using RalsaZo.Atlas.CommonClient;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.SuggestionsManager;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.TableSelector
{
    /// <summary>
    /// Returns nothing, so the built data source reaches its consumer only through this argument.
    /// </summary>
    public  delegate void DataSourceBuilderCallback(NewDataSource dataSource);
}
