/*
 * Message carrying field nodes; the params array accepts any number of them, and passing none
 * gives an empty array.
 */
namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Actions
{
    using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;

    public class LoadFieldsAction : AppActionBase
    {
        public OutputFieldNode[] Fields { get; set; }
        public LoadFieldsAction(params OutputFieldNode[] fields)
        {
            this.Fields = fields;
        }
    }
}
