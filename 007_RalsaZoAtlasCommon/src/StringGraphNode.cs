/*
 * Wraps a string as a graph node that compares case-insensitively and converts implicitly from
 * string.
 */
namespace RalsaZo.Atlas.Common
{
    public class StringGraphNode
    {
        public string Value { get; set; }

        public static implicit operator StringGraphNode(string text) 
        {
            return new StringGraphNode { Value = text };
        }

        public override bool Equals(object obj)
        {
            var graphNode = obj as StringGraphNode;
            return (graphNode != null) && (graphNode.Value.Equals(Value, System.StringComparison.InvariantCultureIgnoreCase));
        }

        public override int GetHashCode()
        {
            // Lower-casing matches the case-insensitive Equals, so "Abc" and "ABC" hash alike; a
            // null Value throws here.
            return Value.ToLowerInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return Value;
        }

    }
}
