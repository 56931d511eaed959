/*
 * Window operations for view models: close, hide, unhide, and queue an action on the WPF
 * dispatcher at a chosen priority, returning a Task.
 */
using System;
using System.Windows.Threading;

namespace RalsaZo.Atlas.Controls.MVM
{
	public interface IWindow
	{
		void Close();
		void Hide();
		void Unhide();
		System.Threading.Tasks.Task DispatcherBeginInvoke(Action action, DispatcherPriority priority);
	}
}
