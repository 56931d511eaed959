/*
 * Holds a named, labelled formatting style and a presence flag. Name and Label start as empty
 * strings rather than null, and Present starts false.
 */
using System;

namespace RalsaZo.Atlas.Common.PCL.Report
{
    public class FormatStyle
    {
        private bool _present;

        public string Label
        {
            get { return _label; }
            set { _label = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public bool Present
        {
            get { return _present; }
            set { _present = value; }
        }

        private String _name = String.Empty;
        private String _label = String.Empty;

        public FormatStyle()
        {
        }
    }
}
