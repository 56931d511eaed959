/*
 * Host contract for the add-more-fields step: supplies the controller, root navigation and a
 * numeric-only flag, and receives field, join and table-deletion notifications.
 */
using RalsaZo.Atlas.CommonClient;
using RalsaZo.Atlas.Controls.MVM.Common;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.AddMoreFields
{
    public interface IAddMoreFieldsCallback
    {
        IAtlasController Atlas { get; }
        Navigation RootNavigation { get; }

        void OnFieldRemoved(FieldInfo fieldInfo, TableInfo table);
        void OnFieldAdded(FieldInfo fieldInfo, TableInfo table);
        void OnJoinMainTable(TableInfo mainTable);
        bool IsNumericOnly { get; }
        void OnDeleteTable(TableInfo table);
    }
}
