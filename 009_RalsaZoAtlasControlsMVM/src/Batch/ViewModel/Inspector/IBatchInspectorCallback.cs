/*
 * Host services for the batch inspector: the controller, the BatchTask being edited, navigation,
 * popups, and two save entry points, SaveAndRun and SaveAndReturn, which both take the task to
 * store.
 */
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Controls.MVM.Common;

namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector
{
	public interface IBatchInspectorCallback
	{
		IAtlasController Atlas { get; }
		BatchTask BatchTask { get; }
		Navigation Navigation { get; }
		void SaveAndRun(BatchTask batchTask);
		void SaveAndReturn(BatchTask batchTask);
		void ShowPopup(ShowDialogParameter parameter);
	}
}
