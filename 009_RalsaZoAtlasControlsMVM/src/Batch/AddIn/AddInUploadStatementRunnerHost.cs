/*
 * Fills in the upload statement runner base for the add-in. The splitter comes from the host
 * add-in and the upload logic from the controller, and the controller is asked again on every
 * call.
 */
using RalsaZo.Atlas.CommonClient.AddIn.BatchUpload.Execution.StatementRunners;
using RalsaZo.Atlas.CommonClient.AddIn.Upload;
using RalsaZo.Atlas.CommonClient.AddIn.Upload.UploadSplitter;

namespace RalsaZo.Atlas.Controls.MVM.Batch.AddIn
{
	public class AddInUploadStatementRunnerHost : UploadStatementRunnerHostBase
	{
		public AddInUploadStatementRunnerHost(IAtlasController atlas)
		{
			Atlas = atlas;
		}

		private IAtlasController Atlas { get; }

		protected override UploadTaskSplitter CreateUploadSplitter()
		{
			return Atlas.AtlasAddIn.CreateUploadSplitter();
		}

		protected override AddInUploadLogic GetUploadLogic()
		{
			return Atlas.GetUploadLogic();
		}

		
	}
}
