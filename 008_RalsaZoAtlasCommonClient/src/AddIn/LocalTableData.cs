/*
 * Wraps a settable list of object arrays. Data stays null until it is assigned.
 */
using System.Collections.Generic;

namespace RalsaZo.Atlas.CommonClient.AddIn
{
    public class LocalTableData
    {
        public List<object[]> Data
        {
            get;
            set;
        }

        public LocalTableData()
        {
        }
    }
}
