/*
 * Holds a two-way lookup choice, formula or named range, in a single bool, so IsNamedRange is
 * always the opposite of IsFormula.
 */
using System.Linq.Expressions;
using GalaSoft.MvvmLight;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.Query
{
    public class NewLookupQueryProperties : ViewModelBase, IQueryProperties
    {
        private bool _isFormula;

        public bool IsFormula
        {
            get => _isFormula;
            set
            {
                // IsNamedRange is notified here whenever IsFormula changes. The
                // IsNamedRange setter raises its own notification.
                if (Set(() => IsFormula, ref _isFormula, value))
                {
                    RaisePropertyChanged(() => IsNamedRange);
                }
            }
        }

        public bool IsNamedRange
        {
            get => !IsFormula;
            set
            {
                IsFormula = !value;
                RaisePropertyChanged<bool>(() => IsNamedRange);
            }
        }

        public void LoadFrom(NewLookupQueryProperties properties)
        {
            IsFormula = properties.IsFormula;
        }
    }
}
