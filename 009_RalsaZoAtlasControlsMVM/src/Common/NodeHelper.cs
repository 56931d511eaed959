/*
 * Extension methods for INode that set or clear a node's logical parent, and pass a message one
 * step up the chain. If the node has no parent, the message is dropped silently.
 */
using GalaSoft.MvvmLight;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
    public static class NodeHelper
    {
        public static void ParentHandle(this INode node, INodeMessage message)
        {
            if (node.LogicalParent != null)
                node.LogicalParent.Handle(message);
        }

        public static void LinkLogicalParent(this INode node, INode parent)
        {
            node.LogicalParent = parent;
        }

        public static void UnlinkLogicalParent(this INode node)
        {
            node.LogicalParent = null;
        }
    }
}
