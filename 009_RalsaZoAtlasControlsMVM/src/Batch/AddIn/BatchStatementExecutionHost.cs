/*
 * Implements the batch execution host by passing each call on to the controller's core or view.
 * Every call to GetUploadStatementRunnerHost builds a new runner host bound to the same
 * controller. Save always throws unless a subclass overrides it.
 */
using System.Windows;
using RalsaZo.Atlas.CommonClient.AddIn.BatchOperations;
using RalsaZo.Atlas.CommonClient.AddIn.BatchUpload.Execution;
using RalsaZo.Atlas.CommonClient.AddIn.BatchUpload.Execution.StatementRunners;
using RalsaZo.Atlas.CommonClient.AddIn.Common;

namespace RalsaZo.Atlas.Controls.MVM.Batch.AddIn
{
	public class BatchStatementExecutionHost : IBatchStatementExecutionHost
	{
		public BatchStatementExecutionHost(IAtlasController atlas)
		{
			Atlas = atlas;
		}

		private IAtlasController Atlas { get; }

		void IBatchStatementExecutionHost.SetTextContent(string controlName, string text)
		{
			Atlas.Core.SetTextContent(controlName, text);
		}

		void IBatchStatementExecutionHost.ShowMessage(string title, string message)
		{
			// The view takes the message first and the title second, the reverse of this method's
			// own parameter order.
			Atlas.View.ShowMessage(message, title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
		}

		public virtual IBatchOperation GetSaveOperation(RunStatementParameter parameter)
        {
			// This throws for every parameter, so a host that supports saving has to override this
			// method.
			throw new System.NotSupportedException("Save not supported: Excel-only feature.");
		}

        public IUploadStatementRunnerHost GetUploadStatementRunnerHost()
        {
			return new AddInUploadStatementRunnerHost(Atlas);
		}

        public virtual ControlResolverBase GetControlResolver()
        {
			return Atlas.Core.GetControlResolver();
        }

        public string GetActiveDocumentFilename()
        {
			return Atlas.Core.GetActiveDocumentFilename();
        }

        public virtual IStateScope BusyAndDisableEventsScope()
        {
			// The returned scope comes straight from the core, and the caller must dispose it to
			// leave the busy state.
			return Atlas.Core.BusyAndDisableEventsScope();
        }
    }

}
