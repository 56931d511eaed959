/*
 * Renames connections using an old-name to new-name dictionary. Each typed overload looks up the
 * connection's current name; when it is found, it assigns the new name and returns true, otherwise
 * it leaves the name and returns false. For example, with Sales mapped to SalesProd, a connection
 * named Sales becomes SalesProd and returns true, while Finance stays unchanged and returns false.
 */
using System;
using System.Collections.Generic;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections
{
    public class ReplaceDataConnectionVisitor
    {
        private readonly Dictionary<string, string> _replacements;

        public ReplaceDataConnectionVisitor(Dictionary<string, string> replacements)
        {
            _replacements = replacements;
        }

        public bool Replace(ReplaceDataConnection connection)
        {
            // The lookup uses the dictionary's own key comparer; a null name makes TryGetValue
            // throw.
            if (_replacements.TryGetValue(connection.Name, out var newValue))
            {
                connection.Name = newValue;
                return true;
            }

            return false;
        }

        public bool Replace(SimpleReplaceDataConnection connection)
        {
            if (_replacements.TryGetValue(connection.Name, out var newValue))
            {
                connection.Name = newValue;
                return true;
            }

            return false;
        }

        public bool Replace(ReplaceLabelDataConnection connection)
        {
            if (_replacements.TryGetValue(connection.Name, out var newValue))
            {
                connection.Name = newValue;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Dispatches by runtime type, checked simple, plain, then label; any other implementation
        /// throws with its type name.
        /// </summary>
        public bool Replace(IReplaceDataConnection connection)
        {
            if (connection is SimpleReplaceDataConnection c) return Replace(c);
            if (connection is ReplaceDataConnection conn) return Replace(conn);
            if (connection is ReplaceLabelDataConnection lbl) return Replace(lbl);

            throw new Exception("Unknown type: " + connection.GetType().Name);
        }
    }
}
