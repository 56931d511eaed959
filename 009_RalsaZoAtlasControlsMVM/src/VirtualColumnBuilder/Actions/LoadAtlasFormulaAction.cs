/*
 * Message carrying a formula string, set at construction and left writable afterwards.
 */
namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Actions
{
    using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Operations;

    public class LoadAtlasFormulaAction : AppActionBase
    {
        public string Formula { get; set; }
        public LoadAtlasFormulaAction(string formula)
        {
            this.Formula = formula;
        }
    }
}
