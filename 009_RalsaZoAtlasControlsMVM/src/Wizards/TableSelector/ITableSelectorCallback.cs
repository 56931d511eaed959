/*
 * Table selector host: supplies the controller, shows popups, and gives access to the
 * IAtlasTaskPane.
 */
using RalsaZo.Atlas.ClientCore.MVM.Wizards;
using RalsaZo.Atlas.CommonClient;
using RalsaZo.Atlas.CommonClient.Addon;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.TableSelector
{
    public interface ITableSelectorCallback
    {
        IAtlasController Atlas { get; }
        void ShowPopup(ShowDialogParameter parameter);
        IAtlasTaskPane GetTaskPane();
    }
}
