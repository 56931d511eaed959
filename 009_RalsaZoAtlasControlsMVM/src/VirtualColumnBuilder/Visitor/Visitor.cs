/*
 * Collects, in depth-first order, the nested-expression, column-variable and column-value nodes of
 * a syntax tree. Each is paired with its parent when that parent is a custom format node.
 */
using System.Collections.Generic;
using RalsaZo.Atlas.CommonClient.Compiler;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Visitor
{
    public class Visitor
    {
        public List<VisitorToken> Tokens { get; } = new List<VisitorToken>();

        public void Visit(AstNode node)
        {
            if (node == null)
                return;
            var nested = node as NestedExpressionNode;
            var variable = node as ColumnVariableNode;
            var value = node as ColumnValueNode;
            var format = node.Parent as CustomFormatNode;

            if(nested != null)
            {
                Tokens.Add(new VisitorToken(node, format));
                return;
            }

            if (variable != null)
            {
                Tokens.Add(new VisitorToken(node, format));
                return;
            }

            if (value != null)
            {
                Tokens.Add(new VisitorToken(node, format));
                return;
            }

            // Children are walked only for nodes of none of the three kinds, so a column inside a
            // nested expression is not emitted separately. Tokens is never cleared, so repeated
            // Visit calls append.
            foreach (var child in node.Children)
            {
                Visit(child);
            }
        }

    }
}
