/*
 * Ties every style inspector to the style tab, passing the controller and edit field callback on
 * to the shared inspector base.
 */
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;

namespace RalsaZo.Atlas.Controls.MVM.Inspectors.Style
{
    public abstract class StyleInspectorBaseViewModel : InspectorEditFieldsViewModelBase, IQueryStyleInspector
    {
        protected StyleInspectorBaseViewModel(IAtlasController atlas, IInspectorEditField editFieldCallback)
            : base(atlas, editFieldCallback, InspectorTab.Style)
        {
        }
    }
}
