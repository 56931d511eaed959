/*
 * Runs the dialog that edits one existing batch step, with Previous and Next to move through every
 * step of the batch. The constructor loads the given step. It then flattens the step tree, depth
 * first, into a fixed list that both navigation commands index into. Every load goes through
 * LoadStatement: it first asks about unsaved edits, then moves the checked and editing flags from
 * the old step to the new one and builds a fresh editor in editing mode. Save builds the step from
 * the current editor and hands it to the caller's callback, and closing the dialog runs the same
 * unsaved-changes prompt.
 */
namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.Forms
{
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using Atlas.Common.PCL;
    using Atlas.Common.PCL.Batch.Visitors;
    using Atlas.Controls.MVM.Batch.ViewModel.Inspector.Statements;
    using Atlas.Controls.MVM.Batch.ViewModel.Inspector.StepBuilders;
    using StatementBuilderHost = Atlas.Controls.MVM.Batch.ViewModel.Inspector.StepBuilders.StatementBuilderHost;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    public class EditBatchStepViewModel : ViewModelBase
    {
        private StatementViewModel _statement;
        private StatementBuilderBase _statementBuilder;

        /// <summary>
        /// Builds a design-time instance. Because the statement is null, the constructor's
        /// LoadStatement finds no current editor, so it shows no prompt and loads nothing. The
        /// empty top-level list leaves AllStatements empty, and only after that does the
        /// initializer assign the given builder.
        /// </summary>
        private static EditBatchStepViewModel CreateSample(StatementBuilderBase builder)
        {
            try
            {
                var ret = new EditBatchStepViewModel(null, null, null, null, null, () => new StatementViewModel[] { }, StatementBuilderHost.NullStatementBuilderHost.Sample)
                {
                    StatementBuilder = builder
                };

                return ret;
            }
            catch (Exception ex)
            {
                // The new exception carries the full text of the original exception, stack trace
                // included, as its message.
                throw new Exception(ex.ToString());
            }
        }

        public static EditBatchStepViewModel SampleUpload
        {
            get
            {
                return CreateSample(UploadStatementBuilder.Sample);
            }
        }

        public EditBatchStepViewModel(
            ShowDialogParameter dialogParameter,
            IAtlasController atlas,
            StatementViewModel statement,
            Action<StatementViewModel> onSaveCallback,
            PickControlDelegate pickCallback,
            Func<IEnumerable<StatementViewModel>> getTopLevelStatements,
            StatementBuilderHost.IStatementBuilderHost host
        )
        {
            this.DialogParameter = dialogParameter;
            this.Atlas = atlas;
            this.OnSaveCallback = onSaveCallback;
            this.PickCallback = pickCallback;
            this.GetTopLevelStatements = getTopLevelStatements;

            this.Host = host;

            // This runs while StatementBuilder is still null, so PromptUnsavedChanges never shows
            // a dialog during construction.
            this.LoadStatement(statement);

            // The list is taken once, so steps added to or removed from the batch after the dialog
            // opens are not in it and Previous and Next will not reach them.
            this.AllStatements = this.EnumerateStatements(this.GetTopLevelStatements()).ToList();
        }

        private List<StatementViewModel> AllStatements { get; }

        /// <summary>
        /// Flattens the tree recursively in pre-order, so each step comes before its children. For
        /// top-level A with children A1 and A2, followed by B, the order is A, A1, A2, B, which is
        /// the order Previous and Next follow.
        /// </summary>
        private IEnumerable<StatementViewModel> EnumerateStatements(IEnumerable<StatementViewModel> statements)
        {
            foreach (var stat in statements)
            {
                yield return stat;
                foreach (var childStat in this.EnumerateStatements(stat.Statements))
                {
                    yield return childStat;
                }
            }
        }

        [BatchStatementImpl(Description = "Need condition for each Statement type.")]
        private void LoadStatement(StatementViewModel statement)
        {
            // The prompt must run before any flag changes, so that a Cancel or a failed save
            // leaves the current step, its flags and its editor untouched.
            this.PromptUnsavedChanges(out var cancelNavigation);

            var prevStatement = this.Statement;

            // If statement is null and navigation is not cancelled, the old step still loses its
            // checked and editing flags but stays the current Statement with its old editor.
            if (!cancelNavigation && prevStatement != null)
            {
                prevStatement.IsChecked = false;
                prevStatement.IsEditing = false;
            }

            if (!cancelNavigation && statement != null)
            {
                this.Statement = statement;
                // The true argument builds the editor in editing mode, and the step being loaded
                // is passed as the selection statement.
                var factory = new StatementViewModelBuilderFactory(this.DialogParameter, this.Atlas, this.PickCallback, this.Statement, this.GetTopLevelStatements, true, this.Host);
                this.StatementBuilder = factory.BuildBuilder(this.Statement);
                // The flags are set only after the old step has been cleared, so at most one step
                // is marked as checked and editing at a time.
                this.Statement.IsChecked = true;
                this.Statement.IsEditing = true;
            }
        }

        /// <summary>
        /// Sets cancelNavigation to true only when the user picks Cancel, or picks Yes and the
        /// build fails. Picking No leaves it false, and the pending edits are lost once the caller
        /// replaces the builder.
        /// </summary>
        private void PromptUnsavedChanges(out bool cancelNavigation)
        {
            cancelNavigation = false;

            if (this.StatementBuilder != null && this.StatementBuilder.HasChanges())
            {
                var result = this.Atlas.View.ShowMessage("Save changes?", "Unsaved changes", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                switch (result)
                {
                    case MessageBoxResult.Yes:
                        // Only the success flag and the error message are read here. On failure
                        // the error is shown and navigation is cancelled, so the user keeps the
                        // edits.
                        if (!this.StatementBuilder.Build(out _, out var errorMessage))
                        {
                            this.Atlas.ShowErrorMessage(errorMessage);
                            cancelNavigation = true;
                            return;
                        }
                        break;
                    case MessageBoxResult.Cancel:
                        cancelNavigation = true;
                        break;
                }
            }
        }

        private ShowDialogParameter DialogParameter { get; }
        private IAtlasController Atlas { get; }
        private Action<StatementViewModel> OnSaveCallback { get; }
        private PickControlDelegate PickCallback { get; }
        private Func<IEnumerable<StatementViewModel>> GetTopLevelStatements { get; }
        private StatementBuilderHost.IStatementBuilderHost Host { get; }

        private StatementViewModel Statement
        {
            get => this._statement;
            set => this.Set(() => this.Statement, ref this._statement, value);
        }

        public StatementBuilderBase StatementBuilder
        {
            get => this._statementBuilder;
            set => this.Set(() => this.StatementBuilder, ref this._statementBuilder, value);
        }

        public RelayCommand SaveCommand
        {
            get
            {
                // Each read returns a new command, and its CanExecute checks whichever
                // StatementBuilder is current when it is evaluated.
                return new RelayCommand(this.ExecuteSaveCommand, this.CanExecuteSaveCommand);
            }
        }

        private void ExecuteSaveCommand()
        {
            try
            {
                // When Build returns false without throwing, no message is shown and the callback
                // is not called; only exceptions reach the error dialog.
                if (this.StatementBuilder.Build(out var statement, out _))
                {
                    statement.InvalidateBinding();
                    this.OnSaveCallback(statement);
                }
            }
            catch (Exception ex)
            {
                this.Atlas.ShowErrorMessage("Failed to save batch step", ex);
            }
        }

        private bool CanExecuteSaveCommand()
        {
            return this.StatementBuilder != null && this.StatementBuilder.CanBuildStep(out _);
        }

        /// <summary>
        /// Returns true to keep the dialog open: the user chose Cancel, or chose Yes and the save
        /// failed. Choosing No, or having no changes, lets the dialog close.
        /// </summary>
        public bool OnDialogClosing()
        {
            var cancelClose = false;

            if (this.StatementBuilder.HasChanges())
            {
                this.PromptUnsavedChanges(out cancelClose);
            }

            return cancelClose;
        }

        public RelayCommand PreviousCommand
        {
            get
            {
                return new RelayCommand
                (
                    () =>
                    {
                        try
                        {
                            // A step missing from the snapshot gives an index of -1, which the
                            // index > 0 check treats the same as the first step.
                            var index = this.AllStatements.IndexOf(this.Statement);
                            if (index > 0)
                            {
                                // LoadStatement can still refuse the move if the user cancels the
                                // unsaved-changes prompt.
                                this.LoadStatement(this.AllStatements[index - 1]);
                            }
                        }
                        catch (Exception ex)
                        {
                            this.Atlas.ShowErrorMessage("Unexpected error when navigating.", ex);
                        }
                    },
                    () =>
                    {
                        try
                        {
                            // The command is enabled from the second step onward; with four steps,
                            // indexes 1 to 3.
                            return this.AllStatements.IndexOf(this.Statement) > 0;
                        }
                        catch
                        {
                            return false;
                        }
                    }
                );
            }
        }

        public RelayCommand NextCommand
        {
            get
            {
                return new RelayCommand
                (
                    () =>
                    {
                        try
                        {
                            var index = this.AllStatements.IndexOf(this.Statement);
                            // Only indexes 0 to Count - 2 move forward. With four steps, index 3
                            // (the last step) and -1 (a step not in the list) do nothing.
                            if (index >= 0 && index < this.AllStatements.Count - 1)
                            {
                                this.LoadStatement(this.AllStatements[index + 1]);
                            }
                        }
                        catch (Exception ex)
                        {
                            this.Atlas.ShowErrorMessage("Unexpected error when navigating.", ex);
                        }
                    },
                    () =>
                    {
                        try
                        {
                            var index = this.AllStatements.IndexOf(this.Statement);
                            return index >= 0 && index < this.AllStatements.Count - 1;
                        }
                        catch
                        {
                            return false;
                        }
                    }
                );
            }
        }
    }
}
