/*
 * Drag lifecycle: BeginDrag builds a WPF DataObject from a data context, and then EndDrag or
 * CancelDrag finishes the drag.
 */
using System.Windows;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
	public interface IDragDropCallback
	{
		DataObject BeginDrag(object dataContext);
		void EndDrag();
		void CancelDrag();
	}
}
