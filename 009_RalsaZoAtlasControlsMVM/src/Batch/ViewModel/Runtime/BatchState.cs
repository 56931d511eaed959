/*
 * States of a batch run: not started, running, completed, or stopped with or without errors.
 */
namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Runtime
{
	public enum BatchState
	{
		NotStarted,
		Completed,
		StoppedWithErrors,
		StoppedNoErrors,
		Running
	}
}
