/*
 * Update and OnQueryChanged both end in the subclass's OnQueryUpdated, so builder pages refresh
 * the same way whether they are reached through a pane item or as update listeners.
 */
using GalaSoft.MvvmLight;

namespace RalsaZo.Atlas.Controls.MVM.Panes.Builders
{
	public abstract class BuilderBaseViewModel : ViewModelBase, IUpdateListener
	{
		private string _title;

		public string Title
		{
			get
			{
				return _title;
			}
			set
			{
				Set(() => Title, ref _title, value);
			}
		}

		protected abstract void OnQueryUpdated();

		public void OnQueryChanged()
		{
			OnQueryUpdated();
		}

		public void Update()
		{
			OnQueryChanged();
		}
	}
}
