/*
 * Switches the builder to a new column mode, either by loading a starting formula or by installing
 * a dedicated editor, and then records the mode on the builder.
 */
namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Operations
{
    public class VirtualColumnOperations : IVirtualColumnOperations
    {
        public VirtualColumnOperations(IFactory factory, IFormulaTextEditorOperations textEditorOperations, IVariableOperations variableOperations, IAtlasFormulaOperations atlasFormulaOperations)
        {
            this.Factory = factory;
            TextEditorOperations = textEditorOperations;
            this.VariableOperations = variableOperations;
            this.AtlasFormulaOperations = atlasFormulaOperations;
        }

        private IFactory Factory { get; }
        private IFormulaTextEditorOperations TextEditorOperations { get; }
        private IVariableOperations VariableOperations { get; }
        private IAtlasFormulaOperations AtlasFormulaOperations { get; set; }

        private void LoadAtlasFormula(FormulaBuilder.VirtualColumnBuilderController builder, string atlasFormula)
            => AtlasFormulaOperations.LoadAtlasFormula(builder, atlasFormula);

        public void ChangeBuilderMode(FormulaBuilder.VirtualColumnBuilderController builder, Editor.EditorMode value)
        {
            // Value, Text and Link seed the builder with a starting formula: nothing, an empty
            // quoted text, or a quoted label and link pair joined by %%%, which is the shape
            // URLFormulaEditor produces. Balance and Percentage editors come from the factory and
            // receive the builder; Rank and Managed editors are created directly without it.
            switch (value)
            {
                case Editor.EditorMode.Value:
                    LoadAtlasFormula(builder, "");
                    break;
                case Editor.EditorMode.Text:
                    LoadAtlasFormula(builder, "''");
                    break;
                case Editor.EditorMode.Link:
                    LoadAtlasFormula(builder, "'LABEL%%%http://'");
                    break;
                case Editor.EditorMode.Balance:
                    builder.Editor = this.Factory.RunningBalanceEditor(builder);
                    break;
                case Editor.EditorMode.Percentage:
                    builder.Editor = this.Factory.PercentageEditor(builder);
                    break;
                case Editor.EditorMode.Rank:
                    builder.Editor = new FormulaBuilder.RankColumnEditor();
                    break;
                case Editor.EditorMode.ManagedColumn:
                    builder.Editor = new FormulaBuilder.ManagedColumnEditor();
                    break;
                default:
                    // An unknown mode throws before SetEditorMode runs, so the builder's recorded
                    // mode stays unchanged.
                    throw new System.ArgumentOutOfRangeException($"Unsupported editor mode: {value}");
            }
            // Runs last, once the formula or editor for the new mode is already on the builder.
            builder.SetEditorMode(value);
        }
    }
}
