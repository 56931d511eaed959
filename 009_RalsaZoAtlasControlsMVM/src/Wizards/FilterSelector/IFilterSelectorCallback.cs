/*
 * Filter selector host: supplies the controller and shows popups described by a
 * ShowDialogParameter.
 */
using RalsaZo.Atlas.CommonClient;


namespace RalsaZo.Atlas.Controls.MVM.Wizards.FilterSelector
{
    public interface IFilterSelectorCallback
    {
        IAtlasController Atlas { get; }
        void ShowPopup(ShowDialogParameter parameter);
    }
}
