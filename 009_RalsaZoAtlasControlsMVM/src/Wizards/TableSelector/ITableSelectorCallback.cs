/*
 * Table selector host: supplies the controller, shows popups, and gives access to the
 * IAtlasTaskPane.
 */
using RalsaZo.Atlas.CommonClient;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.TableSelector
{
    public interface ITableSelectorCallback
    {
        IAtlasController Atlas { get; }
        void ShowPopup(ShowDialogParameter parameter);
        IAtlasTaskPane GetTaskPane();
    }
}
