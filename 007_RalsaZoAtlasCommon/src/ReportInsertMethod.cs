/*
 * Builds the display label for one report insert type from an array of label parts. The parts stay
 * as given. Label stays empty until SysLabelUpdate or LabelsUpdate fills it, and each call
 * overwrites the previous result.
 */
using System.Collections.Generic;
using System.Text;
using RalsaZo.Atlas.Common.PCL;
using ReportInsertType = RalsaZo.Atlas.Common.PCL.ReportInsertType;

namespace RalsaZo.Atlas.Common
{
    public class ReportInsertMethod
    {
        private readonly bool _singleReportOnly;
        private readonly string[] _sysLabel;
        private readonly ReportInsertType _insertType;

        private string _label = string.Empty;

        public ReportInsertMethod(ReportInsertType insertType, string[] sysLabel, bool singleReportOnly)
        {
            _sysLabel = sysLabel;
            _insertType = insertType;
            _singleReportOnly = singleReportOnly;
        }

        public string Label
        {
            get { return _label; }
        }

        public void SysLabelUpdate(string[] values)
        {
            // Joins the given strings as they are and ignores the stored parts; a null element
            // adds nothing.
            _label = string.Concat(values);
        }

        public string[] Labels
        {
            get { return _sysLabel; }
        }

        public bool SingleReportOnly
        {
            get { return _singleReportOnly; }
        }

        internal void LabelsUpdate(Dictionary<string, string> labels)
        {
            // Each part found as a key is replaced by its mapped text, and other parts are copied
            // as they are; parts {"@X", " – ", "@Y"} with map {"@X":"A", "@Y":"B"} give "A – B".
            var newLabel = new StringBuilder();
            foreach (var part in _sysLabel)
            {
                if (labels.ContainsKey(part))
                {
                    newLabel.Append(labels[part]);
                }
                else
                {
                    newLabel.Append(part);
                }
            }
            _label = newLabel.ToString();
        }
    }
}
