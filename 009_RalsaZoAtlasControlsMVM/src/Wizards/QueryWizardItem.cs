/*
 * Wizard step whose help follows its content. Help comes from content that implements IHelpSource
 * and otherwise falls back to HelpViewModel.Empty, so it is never null.
 */
using GalaSoft.MvvmLight.Messaging;

using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Controls.MVM.Common;
using System.Linq.Expressions;

namespace RalsaZo.Atlas.Controls.MVM.Wizards
{
    public class QueryWizardItem : WizardItem
    {
        public QueryWizardItem(Wizard wizard) : base(wizard)
        {
        }

        protected override void OnContentChanged()
        {
            base.OnContentChanged();
            // Help is computed rather than stored, so without this notification the view would
            // keep the previous content's help.
            RaisePropertyChanged(() => Help);
        }

        public HelpViewModel Help
        {
            get
            {
                var hs = Content as IHelpSource;
                return hs?.Help ?? HelpViewModel.Empty;
            }
        }

    }
}
