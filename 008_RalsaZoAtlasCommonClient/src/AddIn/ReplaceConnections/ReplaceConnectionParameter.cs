/*
 * Holds an old and a new connection name, both set once in the constructor.
 */
namespace RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections
{
    public class ReplaceConnectionParameter
    {
        public ReplaceConnectionParameter(string oldName, string newName)
        {
            OldName = oldName;
            NewName = newName;
        }

        public string NewName { get; }

        public string OldName { get; }
    }
}
