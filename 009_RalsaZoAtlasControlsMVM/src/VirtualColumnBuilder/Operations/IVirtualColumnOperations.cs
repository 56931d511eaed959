/*
 * Narrow contract carrying only the builder mode change, with the same signature as
 * IVirtualColumnBuilderActions.ChangeBuilderMode.
 */
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Operations
{
    public interface IVirtualColumnOperations
    {
        void ChangeBuilderMode(VirtualColumnBuilderController builder, EditorMode value);
    }
}
