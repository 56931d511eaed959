/*
 * Wraps a host task pane with visibility, docking, size and a view model slot.
 */
using System.Windows;

namespace RalsaZo.Atlas.Controls.MVM
{
	public interface IAtlasTaskPane
	{
		bool Visible { get; set; }

		/// <summary>
		/// Reports whether this wrapper belongs to the given host pane object.
		/// </summary>
		bool IsWrapperFor(object pane);

		void SetViewModel(object viewModel);
		object GetViewModel();
		Rect GetDimensions();

		PaneDock Dock { get; }

	}
}
