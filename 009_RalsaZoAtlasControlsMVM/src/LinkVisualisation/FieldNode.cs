/*
 * Pairs one field view model with the shared application state so that a TableNode can show the
 * field as its own node.
 */
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;

namespace RalsaZo.Atlas.Controls.MVM.LinkVisualisation
{
    public class FieldNode : ViewModelBase
    {
        public FieldNode(FieldVM fieldVm, ApplicationState state)
        {
            FieldVm = fieldVm;
            State = state;
        }

        public FieldVM FieldVm { get; set; }

        public ApplicationState State { get; set; }
    }
}
