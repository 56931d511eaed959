/*
 * Holds a control's resolved values. The Values getter creates an empty list whenever none is set,
 * and GetTextValues joins the values, so ["A","B"] gives "A,B".
 */
using System.Collections.Generic;

namespace RalsaZo.Atlas.CommonClient.AddIn.Common
{
    public class ResolveControlResult
    {
        private List<object> _values;

        public List<object> Values
        {
            get => _values ?? (_values = new List<object>());
            set => _values = value;
        }

        public bool IsResolved { get; set; }

        public string GetTextValues()
        {
            return string.Join(",", Values);
        }
    }
}
