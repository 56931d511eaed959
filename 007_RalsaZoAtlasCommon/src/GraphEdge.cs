/*
 * Directed edge of Graph<T>, running from Source, the prerequisite, to Target, the dependent.
 */
namespace RalsaZo.Atlas.Common
{
    public class GraphEdge<T>
    {
        public GraphEdge(T source, T target)
        {
            Source = source;
            Target = target;
        }

        public T Source { get; set; }

        public T Target { get; set; }
    }
}
