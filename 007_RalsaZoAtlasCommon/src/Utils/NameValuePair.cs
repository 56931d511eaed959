namespace RalsaZo.Atlas.Common.Utils
{

    //<summary>A simple class to hold any value type and a name property.</summary>
    public class NameValuePair<T>
    {
        //<summary>Creates new NameValuePair with name and value properties.</summary>
        public NameValuePair(string name, T value)
        {
            Name = name;
            Value = value;
        }

        //<summary>Name of name/value pair.</summary>
        public string Name { get; set; }

        //<summary>Value of name/value pair.</summary>
        public T Value { get; set; }

        //<summary>Returns a string representation of name/value pair.</summary>
        public override string ToString()
        {
            // Only the name is shown, and the value is never included. A null name gives an empty
            // string rather than null.
            return Name ?? "";
        }
    }
}
