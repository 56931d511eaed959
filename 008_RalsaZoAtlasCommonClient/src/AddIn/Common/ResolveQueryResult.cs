/*
 * Accumulates the outcomes of reference resolution: the unresolved reference texts and a NoData
 * flag. GetError returns empty when nothing is missing, and otherwise lists the texts joined by ",
 * ".
 */
using System.Collections.Generic;
using System.Linq;

namespace RalsaZo.Atlas.CommonClient.AddIn.Common
{
    public class ResolveQueryResult
    {
        private readonly List<string> _missingReferences = new List<string>();

        public bool NoData { get; set; }
        
        public List<string> MissingReferences => _missingReferences;

        public string GetError()
        {
            if (!MissingReferences.Any()) return string.Empty;

            return $"Missing references: {string.Join(", ", MissingReferences)}";
        }
    }
}
