/*
 * Loads a formula string either into a single text editor under a chosen EditorSyntax, or into a
 * whole builder controller.
 */
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Operations
{
    public interface IAtlasFormulaOperations
    {
        void LoadEditorAtlasFormula(FormulaTextEditor editor, string atlasFormula, EditorSyntax syntax);
        void LoadAtlasFormula(VirtualColumnBuilderController builder, string atlasFormula);
    }
}
