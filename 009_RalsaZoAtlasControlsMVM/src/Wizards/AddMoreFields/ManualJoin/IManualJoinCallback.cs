/*
 * Receives one manual join between a source TableInfo and a target Entity, with field names as
 * strings and explicit join and fetch modes.
 */
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.CommonClient;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.AddMoreFields.ManualJoin
{
    public interface IManualJoinCallback
    {
        IAtlasController Atlas { get; }
        string Connection { get; }

        void JoinTable(TableInfo sourceTable, string sourceField, Entity targetTable, string targetField,
            DataSourceJoinMode join, DataSourceFetchMode fetch);
    }
}
