/*
 * Tree drag-and-drop contract: CanDrop answers whether a drop is allowed, and Drop performs it,
 * with the same parameter type.
 */
namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector
{
	public interface ITreeDragDropCallback
	{
		bool CanDrop(TreeDragParameter parameter);
		void Drop(TreeDragParameter parameter);
	}
}
