/*
 * Base class for batch statement view models. A subclass supplies its underlying Statement, and
 * GetDescription passes that statement to a shared description generator, which returns the name
 * and configuration labels that subclasses show.
 */
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Batch.Statements;
using RalsaZo.Atlas.Common.PCL.Batch.Visitors;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.Statements;

namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Common
{
    [BatchStatementImpl(Description = "Need to implement subclass for each Statement type.")]
    public abstract class CommonStatementViewModel : ViewModelBase
    {
        public abstract string InspectorTitle { get; }
	    public abstract string StatementName { get; }
	    public abstract string ConfigDescription { get; }

		public abstract Statement GetStatement();

	    protected BatchStatementDescription GetDescription()
	    {
		    // The description is rebuilt from the statement's current state on every call, so the
		    // labels follow the latest edits.
		    return _descriptor.GetLabels(GetStatement());
	    }

	    private readonly BatchStatementDescriptionGenerator _descriptor = new BatchStatementDescriptionGenerator();
	}
}
