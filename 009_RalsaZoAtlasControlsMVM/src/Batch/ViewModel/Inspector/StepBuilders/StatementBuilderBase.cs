/*
 * Abstract base for panels that build or edit one batch step. A subclass checks its input with
 * CanBuildStep, reports differences from the stored step with HasChanges, and produces the step
 * view model with Build. It reaches host services through the IStatementBuilderHost given at
 * construction. SampleUpload returns an upload builder filled with sample queries.
 */
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.PCL.Batch.Visitors;
using RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.Statements;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.StepBuilders.StatementBuilderHost;

namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.StepBuilders
{
    [BatchStatementImpl(Description = "Need to extend for each Statement type.")]
    public abstract class StatementBuilderBase : ViewModelBase, IHelpSource
    {
        public static StatementBuilderBase SampleUpload
        {
            get
            {
                return UploadStatementBuilder.Sample;
            }
        }


        protected StatementBuilderBase(IStatementBuilderHost host)
        {
            Host = host;
        }


        public abstract string Title { get; }

        protected IStatementBuilderHost Host { get; }

        public abstract bool Build(out StatementViewModel statement, out string error);

        public abstract bool CanBuildStep(out string error);

        public abstract bool HasChanges();

        public HelpViewModel Help
        {
            // Always null, so no builder offers help content through this base.
            get { return null; }
        }
    }
}
