/*
 * Two view states: a Normal view and a Search view.
 */
namespace RalsaZo.Atlas.Controls.MVM.Wizards.Common
{
    public enum CommonViewState
    {
        Normal,
        Search,
    }
}
