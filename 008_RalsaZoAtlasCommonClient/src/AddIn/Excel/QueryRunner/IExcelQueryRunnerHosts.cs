/*
 * Three host interfaces for Excel query running: one prepares the host and supplies a filter
 * generator, one validates a query's name before insert, and one offers the selection lookup, name
 * checks and renames that such a validation can draw on.
 */
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.CommonClient.AddIn.QueryRunner;

namespace RalsaZo.Atlas.CommonClient.AddIn.Excel.QueryRunner
{
    public interface IExcelAddInRunQueryFactoryHost
    {
        void ResolveBaseHost();

        IAddInFilterGenerator FilterGenerator { get; }
    }

    public interface IExcelInsertQueryBaseHost
    {
        void ValidateQueryNameForInsert(ClientQuery query);
    }

    public interface IExcelValidateQueryNameForInsertHost
    {
        ClientQuery GetQueriesAtSelection();

        string GetUniqueOutputNameForQuery(ClientQuery query);

        bool ContentNameExists(string name);

        string ReplaceInvalidCharactersInQueryName(string name);

        void RenameControl(string oldName, string newName);

        void UpdateReferencesInClientQuery(string oldName, string newName, ClientQuery query);

        void RenameAndUpdateReference(ClientQuery query, string newName);
    }
}
