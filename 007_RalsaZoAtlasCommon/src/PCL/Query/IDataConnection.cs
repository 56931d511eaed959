/*
 * A named data connection with string attributes and a read-only IsLocal flag.
 */
using System.Collections.Generic;

namespace RalsaZo.Atlas.Common.PCL.Query
{
    public interface IDataConnection
    {
        string Name { get; set; }

        Dictionary<string, string> Attributes { get; set; }

        bool IsLocal { get; }
    }
}
