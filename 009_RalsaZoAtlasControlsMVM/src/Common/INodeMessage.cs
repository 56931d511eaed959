/*
 * Marker for a message that a node hands to INode.Handle and passes up or down the node tree.
 */
namespace RalsaZo.Atlas.Controls.MVM.Common
{
    public interface INodeMessage
    {
    }
}
