/*
 * Builds a tree of report nodes. Each node is labelled by its Data and holds its source rows, its
 * per-value-group results and its children keyed by label. AddChild inserts a node into the
 * parent's NodeCollection and sets the child's Parent. FindChild looks a child up by label.
 * NodeCollection keys items by Data and substitutes a private sentinel for null, so a child
 * labelled null can still be stored and found.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.Common.PCL.Report
{
    public class Node : INode
    {
        private readonly object _data;
        private readonly NodeCollection<Node> _children = new NodeCollection<Node>();
        private readonly Dictionary<ValueColumnGroup, ValueResult> _values = new Dictionary<ValueColumnGroup, ValueResult>();
        
        public Node()
        {
        }
        
        public Node(object data)
        {
            _data = data;
        }

        public object Data => _data;

        public NodeCollection<Node> Children => _children;

        public IList<IList<object>> DataRows { get; set; }
        
        public Node ColumnNode { get; set; }
        
        /// <summary>
        /// Children are keyed by Data, so adding a second child with an equal label throws from
        /// KeyedCollection before Parent is set.
        /// </summary>
        public void AddChild(Node node)
        {
            Children.AddNode(node);
            node.Parent = this;
        }

        public override string ToString()
        {
            return (Data ?? "(null)").ToString();
        }

        // parent node
        public Node Parent { get; set; }

        public Dictionary<ValueColumnGroup, ValueResult> Values => _values;
        
        public int NumRows { get; set; }
        
        /// <summary>
        /// Returns null when no child carries the label. A null label matches a child whose Data is
        /// null.
        /// </summary>
        public Node FindChild(object labelData)
        {
            if (Children.ContainsKey(labelData))
            {
                return Children.GetByKey(labelData);
            }
            
            return null;
        }
         
    }

    public interface INode
    {
        object Data { get; }
        NodeCollection<Node> Children { get; }
    }

    public class NodeCollection<T> : KeyedCollection<object, T> where T : INode
    {
        /// <summary>
        /// There is one sentinel per closed generic type. KeyedCollection rejects null keys, so
        /// null Data and null lookups both map to this object.
        /// </summary>
        private static object NULL_KEY = new object();
        
        protected override object GetKeyForItem(T item)
        {
            return item.Data ?? NULL_KEY;
        }

        public T GetByKey(object key)
        {
            return base[key ?? NULL_KEY];
        }

        public bool ContainsKey(object key)
        {
            return base.Contains(key ?? NULL_KEY);
        }
        
        public void AddNode(T node)
        {
            base.Add(node);
        }
    }
}
