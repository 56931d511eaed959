/*
 * Exposes a single WPF command for an item's action.
 */
using System.Windows.Input;

namespace RalsaZo.Atlas.Controls.MVM.Panes
{
	public interface IActionCommand
	{
		ICommand ActionCommand { get; }
	}
}
