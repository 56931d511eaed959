/*
 * Suspends events raised by a collection and later resumes them.
 */
namespace RalsaZo.Atlas.Controls.MVM.Panes.Builders.Common
{
	public interface ICollectionEventsController
	{
		void SuspendEvents();
		void ResumeEvents();
	}

}
