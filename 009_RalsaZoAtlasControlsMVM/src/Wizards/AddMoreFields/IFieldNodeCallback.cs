/*
 * A FieldNode reports selection or a main-table join back to its host through this contract.
 */
using RalsaZo.Atlas.CommonClient;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.AddMoreFields
{
    public interface IFieldNodeCallback
    {
        IAtlasController Atlas { get; }

        void OnSelectField(FieldNode fieldNode);
        void OnJoinMainTable(FieldNode fieldNode);
    }
}
