/*
 * Holds a named calculation text with a list of field names that starts empty and is changed
 * through Fields. FieldInCalculation wraps a name in square brackets, so "Amount" becomes
 * "[Amount]", the form a field takes inside the calculation.
 */
using System.Collections.Generic;

namespace RalsaZo.Atlas.CommonClient
{
    public class Expression
    {
        private const string _fieldStart = "[";

        private const string _fieldEnd = "]";

        private string _name = "";

        private List<string> _fields = new List<string>();

        private string _calculation = "";

        public Expression(string name, string calculation)
        {
            _name = name;
            _calculation = calculation;
        }

        public string Name
        {
            get { return _name; }
        }

        public List<string> Fields
        {
            get { return _fields; }
        }

        public string Calculation
        {
            get { return _calculation; }
        }

        public string FieldInCalculation(string field)
        {
            return string.Format("{0}{1}{2}", _fieldStart, field, _fieldEnd);
        }
    }
}
