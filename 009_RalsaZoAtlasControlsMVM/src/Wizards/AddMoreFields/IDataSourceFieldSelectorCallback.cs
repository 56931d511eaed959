/*
 * Host contract for a DataSourceFieldSelectorViewModel: supplies the controller, connection name,
 * root navigation and a numeric-only flag, and receives field changes, joins, table navigation and
 * table deletion.
 */
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.CommonClient;
using RalsaZo.Atlas.Controls.MVM.Common;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.AddMoreFields
{
    public interface IDataSourceFieldSelectorCallback
    {
        IAtlasController Atlas { get; }
        string Connection { get; }
        Navigation RootNavigation { get; }
        bool IsNumericOnly { get; }

        void OnFieldRemoved(FieldInfo fieldInfo, TableInfo table);
        void OnFieldAdded(FieldInfo fieldInfo, TableInfo table);
        /// <summary>
        /// The join and delete calls pass the selector itself, so the host knows which selector
        /// view model asked.
        /// </summary>
        void JoinMainTable(DataSourceFieldSelectorViewModel selector, TableInfo sourceTable, FieldInfo fieldInfo, Entity mainEntity);
        void JoinTable(DataSourceFieldSelectorViewModel selector, TableInfo sourceTable, string sourceField,
            Entity targetTable, string targetField, DataSourceJoinMode joinMode, DataSourceFetchMode fetch);
        void NavigateTable(TableInfo table);
        void DeleteTable(DataSourceFieldSelectorViewModel selector);
    }
}
