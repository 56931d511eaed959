/*
 * A plain holder for one entry in the journal return-field list. A null FieldVm marks the "(None)"
 * choice.
 */
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.NewWizard
{
    public class ReturnFieldNode
    {
        public IAtlasController Atlas { get; set; }

        public ReturnFieldNode(IAtlasController atlas)
        {
            Atlas = atlas;
        }

        public string Label { get; set; }
        
        public FieldVM FieldVm { get; set; }

        public string Name { get; set; }
    }
}
