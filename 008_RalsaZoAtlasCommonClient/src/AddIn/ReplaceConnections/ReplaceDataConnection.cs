/*
 * Wraps a data connection so that reading or writing Name goes straight through to the wrapped
 * connection, renaming it in place.
 */
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections
{
    public class ReplaceDataConnection : IReplaceDataConnection
    {
        public ReplaceDataConnection(IDataConnection connection)
        {
            Connection = connection;
        }

        private IDataConnection Connection { get; }

        public string Name
        {
            get => Connection.Name;
            set => Connection.Name = value;
        }
    }
}
