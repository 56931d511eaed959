/*
 * A tree node with a settable logical parent and a handler for node messages.
 */
namespace RalsaZo.Atlas.Controls.MVM.Common
{
	public interface INode
	{
		INode LogicalParent { get; set; }
		void Handle(INodeMessage message);
	}
}
