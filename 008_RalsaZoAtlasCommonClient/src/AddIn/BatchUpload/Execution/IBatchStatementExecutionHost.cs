/*
 * Services a batch statement executor needs from its host. They cover writing text into named
 * controls, showing messages and entering a busy scope with events disabled. The host also
 * supplies save operations, upload hosts, control resolvers and the active document's file name.
 */
using RalsaZo.Atlas.CommonClient.AddIn.BatchOperations;
using RalsaZo.Atlas.CommonClient.AddIn.BatchUpload.Execution.StatementRunners;
using RalsaZo.Atlas.CommonClient.AddIn.Common;

namespace RalsaZo.Atlas.CommonClient.AddIn.BatchUpload.Execution
{
    public interface IBatchStatementExecutionHost
    {
        void SetTextContent(string controlName, string text);

        void ShowMessage(string title, string message);

        IStateScope BusyAndDisableEventsScope();

        IBatchOperation GetSaveOperation(RunStatementParameter parameter);

        IUploadStatementRunnerHost GetUploadStatementRunnerHost();

        ControlResolverBase GetControlResolver();

        string GetActiveDocumentFilename();
    }
}
