/*
 * Directed dependency graph whose edges run from a prerequisite to the node that needs it. Sort
 * orders nodes topologically by repeatedly taking nodes with no incoming edges. NodesDependingOn
 * follows edges forward from start nodes. Node and edge lookups are linear scans using Equals.
 */
using System.Collections.Generic;
using System.Linq;

namespace RalsaZo.Atlas.Common
{
    public class Graph<T>
    {
        private readonly List<T> _nodes = new List<T>();
        private readonly List<GraphEdge<T>> _edges = new List<GraphEdge<T>>();

        public List<GraphEdge<T>> Edges => _edges;

        public List<T> Nodes => _nodes;

        public void DependsOn(T a, T b)
        {
            // DependsOn(a, b) means a needs b, stored as the edge b→a. An existing b→a edge is not
            // added again.
            if(Edges.All(edge => !edge.Source.Equals(b) || !edge.Target.Equals(a)))
            {
                AddNode(b);
                AddNode(a);
                Edges.Add(new GraphEdge<T>(b, a));
            }

        }

        public void AddNode(T node)
        {
            if (!Nodes.Contains(node))
            {
                Nodes.Add(node);
            }
        }
        
        private static IEnumerable<T> FindRootNodes(IList<T> nodes, IList<GraphEdge<T>> edges)
        {
            return nodes.Where(n => edges.All(e => !e.Target.Equals(n)));
        }
        
        private static bool IsNodeRoot(List<GraphEdge<T>> edges, T node)
        {
            return edges.All(e => !e.Target.Equals(node));
        }

        public List<T> Sort()
        {
            var edges = Edges.ToList();
            var result = new List<T>();
            var nodes = Nodes.ToList();
            // Roots are nodes with no incoming edges. Because a stack is used, the last root found
            // is taken first.
            var roots =  new Stack<T>(FindRootNodes(nodes, edges));
            while (roots.Any())
            {
                var node = roots.Pop();
                nodes.Remove(node);
                result.Add(node);

                foreach (var edge in edges.Where(e => e.Source.Equals(node)).ToArray())
                {
                    edges.Remove(edge);
                    var child = edge.Target;
                    // A child becomes a root once its last incoming edge has been removed.
                    if (IsNodeRoot(edges, child))
                    {
                        roots.Push(child);
                    }
                }
            }

            // Nodes left here sit on or behind a cycle. They are appended in insertion order
            // instead of throwing, so for A→B and B→A the result equals Nodes.
            result.AddRange(nodes);

            return result;
        }

        /// <summary>
        /// Returns all nodes that depend directly or indirectly on the node passed in, including the passed-in node.
        /// </summary>
        public List<T> NodesDependingOn(params T[] startNodes)
        {
            var edges = Edges.ToList();
            var result = new List<T>();
            var stack = new Stack<T>();
            
            // Pushing in reverse makes the first start node pop first.
            foreach (var node in startNodes.Reverse())
            {
                stack.Push(node);
            }

            while (stack.Any())
            {
                var node = stack.Pop();
                // Each edge is followed once, since it is removed. A node reached by two paths is
                // still added once per path: for A→B, A→C, B→D, C→D the result is A, C, D, B, D.
                result.Add(node);
                foreach (var edge in edges.Where(e => e.Source.Equals(node)).ToArray())
                {
                    edges.Remove(edge);
                    stack.Push(edge.Target);
                }
            }

            return result;
        }
    }
}
