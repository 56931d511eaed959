/*
 * Clears the runtime's Statements collection and fills it with view models built from the batch
 * task. The compact form follows the statement definitions and shows one chosen run per statement.
 * The detailed form shows every statement run with its nested runs and their depth.
 */
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Common.PCL.Batch.Statements;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Runtime
{
    public class BatchRuntimeStatementHierarchyBuilder
    {
        public BatchRuntimeStatementHierarchyBuilder(BatchRuntimeViewModel runtime)
        {
            this.Runtime = runtime;
            this.StatementViewModelBuilder = new StatementViewModelBuilder(this.Runtime);
        }

        private BatchRuntimeViewModel Runtime { get; }
        private StatementViewModelBuilder StatementViewModelBuilder { get; }

        public void Build(bool isDetailedView)
        {
            this.Runtime.Statements.Clear();

            if (isDetailedView)
            {
                this.BuildDetailsView();
            }
            else
            {
                this.BuildCompactView();
            }
        }

        private void BuildCompactView()
        {
            BatchTask batchTask = this.Runtime.BatchTask;
            // BuildStatementViewModels yields lazily and AddRange enumerates it, so the runs are
            // looked up at this point.
            this.Runtime.Statements.AddRange(items: this.BuildStatementViewModels(batchTask.Statements));
        }

        private void BuildDetailsView()
        {
            List<StatementRun> stats = this.Runtime.BatchTask.GetStatementRuns();
            this.Runtime.Statements.AddRange(stats.Select(stat => this.BuildStatementViewModel(stat)));
        }

        /// <summary>
        /// Recurses through the run's own nested runs, giving each child a depth one greater than
        /// its parent's, starting at 0 for top-level runs.
        /// </summary>
        private StatementViewModel BuildStatementViewModel(StatementRun statementRun, int depth = 0)
        {
            if (statementRun == null)
            {
                throw new Exception($"{nameof(statementRun)} cannot be null.");
            }

            StatementViewModel statementViewModel = this.StatementViewModelBuilder.BuildViewModel(statementRun);
            statementViewModel.Depth = depth;

            foreach (StatementRun statement in statementRun.GetStatements())
            {
                StatementViewModel childViewModel = this.BuildStatementViewModel(statement, depth+1);
                statementViewModel.Statements.Add(childViewModel);
            }

            return statementViewModel;
        }

        private IEnumerable<StatementViewModel> BuildStatementViewModels(List<Statement> collection)
        {
            BatchTask batchTask = this.Runtime.BatchTask;
            foreach (Statement statement in collection)
            {
                List<StatementRun> runs = batchTask.GetRunsForStatement(statement).ToList();
                // Prefers the latest run whose state is Error, Ready or Running, and otherwise
                // takes the latest run; for runs in the order Error, then one in any other state,
                // the Error run is shown even though it is not the latest.
                StatementRun lastStatementRun = runs.LastOrDefault(run => run.GetStatus().State == ExecutionState.Error || run.GetStatus().State == ExecutionState.Ready || run.GetStatus().State == ExecutionState.Running) ?? runs.LastOrDefault();
                if (lastStatementRun == null)
                {
                    // A statement with no runs is left out together with all of its child
                    // statements.
                    continue;
                }

                StatementViewModel viewModel = this.StatementViewModelBuilder.BuildViewModel(lastStatementRun);
                // Child statements are built from their own definitions, and unlike the detailed
                // view, no Depth is set here.
                List<StatementViewModel> children = this.BuildStatementViewModels(statement.Statements).ToList();
                viewModel.Statements.AddRange(children);
                yield return viewModel;
            }
        }
    }
}
