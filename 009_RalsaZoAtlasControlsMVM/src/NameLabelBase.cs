/*
 * Base for named view models that shows a label, falling back to a bracketed name when no label is
 * set, and carries the shared application state.
 */
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;

namespace RalsaZo.Atlas.Controls.MVM
{
    public abstract class NameLabelBase : ViewModelBase
    {
        public string Name { get; set; }

        private string _label;
        public string Label
        {
            get
            {
                if (!string.IsNullOrEmpty(_label))
                {
                    return _label;
                }
                // A null or empty label falls back to the name: with Name "Amount", Label returns
                // "(Amount)".
                return $"({Name})";
            }

            set
            {
                _label = value;
            }
        }

        public ApplicationState State { get; set; }
    }
}
