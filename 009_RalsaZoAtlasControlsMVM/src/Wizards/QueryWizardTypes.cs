/*
 * Declares the callback signature for a snippet chosen in a QueryWizard, and the states a wizard
 * can be in.
 */
using RalsaZo.Atlas.CommonClient;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary;
using RalsaZo.Atlas.Controls.MVM.Wizards.SuggestionsManager;
using RalsaZo.Atlas.Controls.MVM.Wizards.TableSelector;

namespace RalsaZo.Atlas.Controls.MVM.Wizards
{
    /// <summary>
    /// Passes the wizard itself along with the snippet and its QueryPresentationType, so one
    /// handler can tell which wizard raised it.
    /// </summary>
    public delegate void WizardSnippetSelectedDelegate(QueryWizard wizard, RalsaZo.Atlas.Common.PCL.PresentationLayer.AtlasSnippet snippet, QueryPresentationType queryType);


    public enum WizardState
    {
        New,
        Merge,

        // This is similar to Merge but should not be Saved
        MasterAdd,
    }


}
