/*
 * Shows a progress view model with an action to run once it loads and a canClose predicate, and
 * closes asynchronously through a Task.
 */
using RalsaZo.Atlas.Controls.MVM.Common;
using System;
using System.Threading.Tasks;

namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Runtime
{
	public interface IProgressWindow
	{
		void Show(ProgressViewModel progressViewModel, Action loadedAction, Func<bool> canClose);
		System.Threading.Tasks.Task CloseAsync();
	}
}
