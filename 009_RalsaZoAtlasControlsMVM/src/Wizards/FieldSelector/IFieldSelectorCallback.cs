/*
 * Field selector host: supplies the controller, shows popups described by ShowDialogParameter, and
 * advances through OnNext.
 */
using RalsaZo.Atlas.CommonClient;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.FieldSelector
{
    public interface IFieldSelectorCallback
    {
        IAtlasController Atlas { get; }
        void ShowPopup(ShowDialogParameter parameter);
        void OnNext();
    }
}
