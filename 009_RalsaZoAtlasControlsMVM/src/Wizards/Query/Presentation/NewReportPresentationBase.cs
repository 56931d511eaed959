/*
 * Abstract base that gives every report presentation one NewReportProperties instance, created
 * with the object and never replaced.
 */
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.Query.Presentation
{
    public abstract class NewReportPresentationBase : NewPresentationBase
    {
        public NewReportProperties Properties { get; } = new NewReportProperties();
        protected NewReportPresentationBase()
        {

        }
    }
}
