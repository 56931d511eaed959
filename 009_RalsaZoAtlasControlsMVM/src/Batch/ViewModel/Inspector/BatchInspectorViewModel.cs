/*
 * Holds an editable tree of batch steps as view models and turns it back into a BatchTask when the
 * user saves. The constructor loads an existing task's title, metadata and steps. The add, edit,
 * remove and duplicate commands all place or find steps through the current check-box selection,
 * walking it depth-first. Saving rebuilds the Statement tree from the view models and copies the
 * previous step runs unless steps were reordered. It then checks every run, asks before
 * overwriting same-titled tasks, and hands the task to the run or return callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Common.PCL.Batch.Statements;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.Forms;
using RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.StepBuilders.StatementBuilderHost;
using RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.Statements;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Panes;

namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector
{
    public class BatchInspectorViewModel : ViewModelBase, IUpdateListener, IHelpSource,ITreeDragDropCallback
    {
        /// <summary>
        /// Pairs the statements and error texts collected while building a batch; GetError joins
        /// the texts with Environment.NewLine, so ["a","b"] becomes "a", a line break, then "b".
        /// </summary>
        class BuildBatchTaskError
        {
            public List<StatementViewModel> Statements { get; } = new List<StatementViewModel>();
            public List<string> Errors { get; } = new List<string>();

            public string GetError()
            {
                return string.Join(Environment.NewLine, Errors);
            }
        }

        /// <summary>
        /// Top-level steps only; nested steps live in each parent's own Statements collection, and
        /// every step's ParentStatement points at its parent or is null at the root.
        /// </summary>
        public ObservableCollection<StatementViewModel> Statements { get; } = new ObservableCollection<StatementViewModel>();

        private object StatementsLockObject { get; } = new object();

        public BatchInspectorViewModel(IBatchInspectorCallback callback)
        {
            // Lets WPF bindings read and write Statements under StatementsLockObject when the
            // collection is changed off the UI thread.
            BindingOperations.EnableCollectionSynchronization(Statements, StatementsLockObject);
            // The weak-event manager subscribes without the collection holding a strong reference
            // to this view model.
            CollectionChangedEventManager.AddHandler(Statements, OnStatementsCollectionChanged);


            StatementViewModelBuilder = new StatementViewModelBuilder(this);
            // callback is dereferenced without a null check, so it is required; its Atlas may be
            // null, as CreateSample passes nulls, and then no Help is created.
            Navigation = callback.Navigation;
            SaveAndRunCallback = callback.SaveAndRun;
            SaveAndReturnCallback = callback.SaveAndReturn;
            ShowPopupCallback = callback.ShowPopup;
            Atlas = callback.Atlas;
            if (Atlas != null)
            {
                Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.Batch.Inspector);
            }
            PropertiesEditor = new BatchPropertiesEditorViewModel(Atlas);
            if (callback.BatchTask != null)
            {
                BatchTask = callback.BatchTask;
                PropertiesEditor.Title = callback.BatchTask.Title;
                // Older tasks without MetaData keep only their Instructions, which are copied into
                // an otherwise empty metadata editor.
                if (callback.BatchTask.MetaData != null)
                {
                    PropertiesEditor.MetaData.Load(callback.BatchTask.MetaData);
                }
                else
                {
                    PropertiesEditor.MetaData.Instructions = callback.BatchTask.Instructions;
                }
                Statements.AddRange(callback.BatchTask.Statements.Select(BuildStatementViewModel));
            }
        }
        /// <summary>
        /// The task being edited, or null for a new batch; BuildBatchTask and HasExecutedStatements
        /// read its statement runs.
        /// </summary>
        private BatchTask BatchTask { get; set; }
        /// <summary>
        /// Any change to the top-level collection clears ParentStatement on every top-level step,
        /// so a step placed at the root loses its old parent link.
        /// GetContainingCollectionForStatement and the scope checks rely on that link.
        /// </summary>
        private void OnStatementsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var statement in Statements)
            {
                statement.ParentStatement = null;
            }
        }


        public RalsaZo.Atlas.Controls.MVM.Common.Navigation Navigation { get; }
        private Action<BatchTask> SaveAndRunCallback { get; }
        private Action<BatchTask> SaveAndReturnCallback { get; }
        private Action<ShowDialogParameter> ShowPopupCallback { get; }

        public bool IsInspectorMode { get; set; }

        /// <summary>
        /// Design-time instance: every callback member is null, so Atlas and Help are null and
        /// saving or picking ranges would fail.
        /// </summary>
        public static BatchInspectorViewModel CreateSample()
        {
            return new BatchInspectorViewModel(new BatchInspectorCallback(null,null,null,null,null,null))
            {
                BackCommand = new RelayCommand(() => { })
            };
        }
        public string Title { get; set; }

        public IAtlasController Atlas { get; }

        public void Update()
        {
        }
        
        /// <summary>
        /// Removes the step from its parent's child list, or from the root list when it has no
        /// parent; returning false stops the remaining removals in RemoveSelectionCommand.
        /// </summary>
        public bool RemoveStatement(StatementViewModel statement)
        {
            if(!CheckCanRemoveStatement(statement))return false;
            GetContainingCollectionForStatement(statement).Remove(statement);
            return true;
        }

        bool CheckCanRemoveStatement(StatementViewModel statement)
        {
            // Allows every removal, so RemoveSelectionCommand never stops early.
            return true;
        }

        ObservableCollection<StatementViewModel> GetContainingCollectionForStatement(StatementViewModel statement)
        {
            return statement.ParentStatement != null ? statement.ParentStatement.Statements : Statements;
        }

        /// <summary>
        /// Lazy pre-order walk: a step comes before its children, so A with children A1 and A2
        /// followed by B yields A, A1, A2, B.
        /// </summary>
        IEnumerable<StatementViewModel> EnumerateStatements(IEnumerable<StatementViewModel> statements)
        {
            foreach (var statement in statements)
            {
                yield return statement;
                foreach (var child in EnumerateStatements(statement.Statements))
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// With clearOthers, only top-level steps are reset to None; nested steps keep their
        /// highlight.
        /// </summary>
        public void SetStatementHighlight(StatementViewModel statement, StatementHighlight highlight,bool clearOthers)
        {
            if (statement == null) return;
            statement.Highlight = highlight;
            if (!clearOthers) return;
            foreach (var stat in Statements)
            {
                if (stat == statement) continue;
                stat.Highlight = StatementHighlight.None;
            }
        }

        void PickRange(string label, ShowDialogParameter parameter, Action<string> callback, bool absoluteReference = true)
        {
            // The dialog is hidden so the user can select cells in the sheet, and shown again
            // after the callback has received the picked address, or after either has failed.
            parameter.Hide();
            try
            {
                var result = Atlas.Core.PickRange(label, absoluteReference);
                callback(result);
            }
            finally
            {
                parameter.Unhide();
            }
        }

        void OnSaveAndRun()
        {
            SaveBatch(SaveAndRunCallback);
        }

        void OnSaveAndReturn()
        {
            SaveBatch(SaveAndReturnCallback);
        }

        /// <summary>
        /// BuildBatchTask returns null after it has already shown its own error or validation
        /// message, so nothing further happens then.
        /// </summary>
        void SaveBatch(Action<BatchTask> callback)
        {
            var task = BuildBatchTask();
            if (task != null)
            {
                var cancel = false;
                //  Check if the title is unique. If not, ask the user what to do

                if (!IsInspectorMode)
                {
                    // string.Equals here is ordinal and case-sensitive, so "Monthly" does not
                    // match an existing "monthly". In inspector mode the check is skipped
                    // entirely.
                    var otherTasks = Atlas.GetBatchTasks().Where(item => item.Title.Equals(task.Title)).ToList();
                    if (otherTasks.Any())
                    {
                        var message = $"The batch task '{task.Title}' already exists. Overwrite?";
                        var title = "Confirm overwrite";
                        if (Atlas.View.ShowMessage(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                            MessageBoxResult.Yes)
                        {
                            // On Yes, every task with the same title is deleted before the
                            // callback saves the new one.
                            foreach (var other in otherTasks)
                            {
                                Atlas.DeleteBatchTask(other);
                            }
                        }
                        else
                        {
                            cancel = true;
                        }
                    }
                }

                if (!cancel)
                {
                    callback(task);
                }
            }
        }

        /// <summary>
        /// Builds a fresh BatchTask from the editor state, then validates each run in order and
        /// stops at the first one that cannot run.
        /// </summary>
        BatchTask BuildBatchTask()
        {
            var result = new BatchTask
            {
                Title = PropertiesEditor.Title
            };
            result.MetaData = new MetaData();
            // The new task starts with no runs, so the only runs added before BuildStatementRuns
            // are the ones copied from the previous task.
            result.GetStatementRuns().Clear();
            PropertiesEditor.MetaData.UpdateModel(result.MetaData);
            //  Build the statements
            try
            {
                result.Statements.AddRange(Statements.Select(BuildStatement));
                // Previous runs, and with them step statuses, are carried over only when the steps
                // were not reordered and an existing task was loaded.
                if (!IsStepsReordered && BatchTask != null)
                {
                    result.GetStatementRuns().AddRange(BatchTask.GetStatementRuns());
                }
                result.BuildStatementRuns();
            }
            catch (Exception x)
            {
                // Any exception while building aborts the save; result becomes null so validation
                // is skipped.
                Atlas.View.ShowErrorMessage("Failed to build batch statements", x); 
                result = null;
            }

            string failureMessage = null;
            if (result != null)
            {
                //  Check if everything is ok
                foreach (var run in result.GetAllStatementRuns())
                {
                    if (!StatementOperations.CanRunStatement(run, out failureMessage))
                    {
                        //  Find the viewmodel corresponding with this statement
                        var failedStatement = EnumerateStatements(Statements).FirstOrDefault(stat => stat.Id.Equals(run.Statement.GetId()));
                        if (failedStatement != null)
                        {
                            // The error highlight is visible only while the message box is open
                            // and is reset once the user closes it.
                            failedStatement.Highlight = StatementHighlight.Error;
                        }

                        Atlas.View.ShowMessage($"Cannot build batch task.\n{failureMessage}", "Validation error",
                            MessageBoxButton.OK, MessageBoxImage.Exclamation);

                        if (failedStatement != null)
                        {
                            failedStatement.Highlight = StatementHighlight.None;
                        }
                        return null;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reuses the view model's own Statement object and, for steps that allow nesting, replaces
        /// its child list with the recursively rebuilt children. Calling it again gives the same
        /// structure, and the tree reflects the current view model order.
        /// </summary>
        Statement BuildStatement(StatementViewModel statementViewModel)
        {
            var statement = statementViewModel.Statement;
            if (statementViewModel.IsNestingAllowed)
            {
                statement.Statements.Clear();
                foreach (var stat in statementViewModel.Statements)
                {
                    var childStatement = BuildStatement(stat);
                    statement.Statements.Add(childStatement);
                }
            }
            return statement;
        }

        StatementViewModelBuilder StatementViewModelBuilder { get; }
        StatementViewModel BuildStatementViewModel(Statement statement)
        {
            return StatementViewModelBuilder.BuildViewModel(statement);
        }
        
        public RelayCommand BackCommand { get; set; }

        /// <summary>
        /// Each read of these properties creates a new RelayCommand, so a binding keeps whichever
        /// instance it read.
        /// </summary>
        public RelayCommand SaveAndRunCommand => new RelayCommand(OnSaveAndRun);

        public RelayCommand SaveAndReturnCommand => new RelayCommand(OnSaveAndReturn);

        public RelayCommand AddBatchStepCommand => new RelayCommand(OnExecuteAddBatchStepCommand);

        void OnExecuteAddBatchStepCommand()
        {
            try
            {
                AddNewStep();
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage("Failed to add new batch step.",ex);
            }
        }

        void ShowBatchEditorDialog(ShowDialogParameter parameter)
        {
            // Every step editor dialog opens at 600 by 700.
            ShowPopupCallback(parameter.SetSize(600, 700));
        }

        /// <summary>
        /// The location is worked out from the selection when the step is added, not when the add
        /// dialog was opened. The new step is then the only checked step, so the next insert goes
        /// after it.
        /// </summary>
        void OnAddStep(StatementViewModel statement)
        {
            //  Insert in the correct position
            GetNewStepInsertLocation(out _, out var index, out var collection);
            statement.ParentHost = this;
            collection.Insert(index, statement);
            SelectStatements(statement);
        }

        void SelectStatements(params  StatementViewModel[] statements)
        {
            foreach (var statement in GetSelectedStatements().ToList())
            {
                statement.IsChecked = false;
            }
            foreach (var statement in statements)
            {
                statement.IsChecked = true;
            }
        }

        /// <summary>
        /// Insert after the last checked step in pre-order, inside that step's own collection. With
        /// top-level steps A, B, C, D and A and C checked, the index is 3 in Statements. With
        /// nothing checked it is 4, the end of Statements. A selected step that is not found in its
        /// collection also falls back to the end.
        /// </summary>
        void GetNewStepInsertLocation(out StatementViewModel insertAfterStep ,out int insertIndex, out ObservableCollection<StatementViewModel> collection)
        {
            collection = null;
            insertIndex = -1;
            insertAfterStep = null;
            var lastSelectedStep = GetSelectedStatements().ToList().LastOrDefault();
            //  The new statement should be inserted after the last selected statement
            //      If no statement is selected, insert the statement at the end (last position in the list)
            insertAfterStep = lastSelectedStep;
            if (lastSelectedStep != null)
            {
                // Uses the same parent-or-root rule as GetContainingCollectionForStatement.
                var containingCollection = lastSelectedStep.ParentStatement?.Statements ?? Statements;
                collection = containingCollection;
                var collectionIndex = containingCollection.IndexOf(lastSelectedStep);
                if (collectionIndex >= 0)
                {
                    insertIndex = collectionIndex + 1;
                }
            }

            if (collection == null)
            {
                collection = Statements;
            }
            if (insertIndex < 0)
            {
                insertIndex = collection.Count;
            }
        }

        /// <summary>
        /// Set once the user agrees to reset statuses in CanDrop; from then on BuildBatchTask no
        /// longer copies the old statement runs.
        /// </summary>
        bool IsStepsReordered { get; set; }

        /// <summary>
        /// Gets the show properties command.
        /// </summary>
        public RelayCommand ShowPropertiesCommand => new RelayCommand(() =>
        {
            try
            {
                var parameter = ShowDialogParameter.CreatePaneModal(PropertiesEditor);
                ShowPopupCallback(parameter);
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to edit batch properties",ex);
            }
        });

        public void OnInspectUploadStatement(UploadStatementViewModel uploadStatement)
        {
            try
            {
                // Upload templates are inspected in their own popup, which gets this view model
                // and the same popup callback.
                new InspectBatchUploadTemplate(Atlas,this,ShowPopupCallback).Inspect(uploadStatement);
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage("Failed to inspect upload", ex);
            }
        }

        /// <summary>
        /// Design-time data: one append upload step under the batch-processing label.
        /// </summary>
        private static BatchInspectorViewModel Sample
        {
            get
            {
                var sample = CreateSample();
                sample.Title = AtlasLabel.Instance.BatchProcressing;
                sample.Statements.Add(new UploadStatementViewModel
                {
                    Common =
                    {
                        UploadQuery = new UploadQuery
                        {
                            Title = "Append query",
                            QueryType = QueryType.Insert,
                            UploadTemplates = {new UploadTemplate(new ServerQuery{QueryType = QueryType.Insert})}
                        }
                    },
                });
                return sample;
            }
        }

        public BatchPropertiesEditorViewModel PropertiesEditor { set; get; }

        public HelpViewModel Help { get; }

        /// <summary>
        /// Inspector mode also disables the duplicate-title check in SaveBatch.
        /// </summary>
        public string PaneTitle => IsInspectorMode ? "Batch" : "New Batch";

        public string BatchStepsTitle => "BATCH STEPS";

        public string SaveButtonToolTipText => "Save the batch task and return to the batch list";
        
        /// <summary>
        ///     Gets the edit statement command.
        /// </summary>
        public RelayCommand<StatementViewModel> EditStatementCommand => new RelayCommand<StatementViewModel>(
            statement =>
            {
                try
                {
                    EditStep(statement);
                }
                catch (Exception ex)
                {
                    Atlas.ShowErrorMessage("Unexpected error when editing statement.",ex);
                }
            }, statement =>
            {
                // && binds tighter than ||, so this is true when exactly one step is checked, or
                // when none are checked and a step was passed. With two checked steps it is false
                // even with a parameter.
                var numberOfSelectedStatements = GetSelectedStatements().Count();
                return numberOfSelectedStatements == 1 || numberOfSelectedStatements == 0 && statement != null;
            });

        /// <summary>
        ///     Gets the remove selection command.
        /// </summary>
        public RelayCommand<StatementViewModel> RemoveSelectionCommand => new RelayCommand<StatementViewModel>(
            (statement) =>
            {
                try
                {
                    // Checked steps take precedence over the clicked step; the list is copied
                    // before removing so the tree can change while the loop runs.
                    var selectedStatements = GetSelectedStatements().ToList();
                    if (!selectedStatements.Any())
                    {
                        selectedStatements.Add(statement);
                    }
                    foreach (var selectedStatement in selectedStatements)
                    {
                        if (!RemoveStatement(selectedStatement)) break;
                    }
                }
                    catch (Exception ex)
                    {
                    Atlas.ShowErrorMessage("Unexpected error when removing statements.", ex);
                }
            }
            , statement =>
            {
                return statement != null || GetSelectedStatements().Any();
            });

        /// <summary>
        ///     Gets the duplicate selection command.
        /// </summary>
        public RelayCommand<StatementViewModel> DuplicateSelectionCommand => new RelayCommand<StatementViewModel>(
            (statement) =>
            {
                try
                {
                    // As with removal, the clicked step is used only when nothing is checked.
                    var selectedStatements = GetSelectedStatements().ToList();
                    if (!selectedStatements.Any())
                    {
                        selectedStatements.Add(statement);
                        statement.IsChecked = true;
                    }

                    // One context is shared by every copy made in this command.
                    var context = new StatementDuplicateContext();
                    foreach (var selectedStatement in selectedStatements)
                    {
                        //  Build a statement structure based on the viewmodel
                        //      This will build a proper copy
                        var baseStatement = BuildStatement(selectedStatement);
                        var newStatement = baseStatement.Duplicate(context);
                        var newViewModel = BuildStatementViewModel(newStatement);
                        // Each copy is inserted after the last checked step and then becomes the
                        // only checked one. Checked A and B at indices 0 and 1 give A, B, A', B'.
                        newViewModel.ParentStatement = selectedStatement.ParentStatement;
                        OnAddStep(newViewModel);
                    }
                }    
                catch (Exception ex)
                {
                    Atlas.ShowErrorMessage("Unexpected error when duplicating statements.", ex);
                }
            }
            , statement =>
            {
                var selectedStatements = GetSelectedStatements().ToList();
                if (selectedStatements.Any())
                {
                    //  Make sure we only duplicate statements within the same scope
                    return selectedStatements.Select(item => item.ParentStatement).Distinct().Count() == 1;
                }
                return statement != null;
            });

        IEnumerable<StatementViewModel> GetSelectedStatements()
        {
            // Includes checked steps at any depth, in pre-order.
            return EnumerateStatements(Statements).Where(item => item.IsChecked);
        }

        public void OnIsCheckedChanged()
        {
            RaisePropertyChanged(() => IsSingleSelectedStatement);
        }

        /// <summary>
        /// Counts checked steps across the whole tree, not only the top level.
        /// </summary>
        public bool IsSingleSelectedStatement => GetSelectedStatements().Count() == 1;

        void AddNewStep()
        {
            var parameter = ShowDialogParameter.CreateWidePaneModal(null);
            // Only the step to insert after is passed to the add dialog's builders; the actual
            // position is recomputed in OnAddStep when the step is added.
            GetNewStepInsertLocation(out var insertAfterStatementStep, out _, out _);
            var model = new AddBatchStepViewModel(new NewStatementBuilderFactory(parameter ,Atlas , (label , callback)=>
            {
                //  Pick a range
                PickRange(label, parameter, (result) =>
                {
                    callback(result);
                });
            },insertAfterStatementStep,() => Statements , CreateStatementBuilderHost(insertAfterStatementStep,parameter)),Atlas,OnAddStep);
            parameter.SetViewModel(model)
                .SetTitle("Add batch step");
            ShowBatchEditorDialog(parameter);
        }

        /// <summary>
        /// Makes the edited step the only checked one, so commands and OnAddStep work on it while
        /// the dialog is open.
        /// </summary>
        public void EditStep(StatementViewModel statement)
        {
            //  Unselect any other selected statements first
            foreach (var stat in EnumerateStatements(Statements))
            {
                stat.IsChecked = false;
            }

            //  Check the statement
            statement.IsChecked = true;
            statement.IsEditing = true;
            try
            {
                var parameter = ShowDialogParameter.CreateWidePaneModal(null);
                var builder = new EditBatchStepViewModel(parameter, Atlas, statement,
					(result) =>
					{
						//  Close the editor
						parameter.Close();
					},
                    //  Pick range 
                    (label, callback) =>
                    {
                        PickRange(label, parameter, (result) =>
                        {
                            callback(result);
                        });
                    }
                    , () => Statements,
                    CreateStatementBuilderHost(statement, parameter));
                parameter.SetViewModel(builder)
                    .SetTitle("Edit Step")
                    .OnClosing(builder.OnDialogClosing);
                ShowBatchEditorDialog(parameter);
            }
            finally
            {
                // IsEditing is cleared even when building or showing the dialog throws.
                statement.IsEditing = false;
            }
        }

        /// <summary>
        /// Gives nested step builders the step that was selected and a range picker tied to this
        /// dialog, so that dialog is hidden during picking.
        /// </summary>
        IStatementBuilderHost CreateStatementBuilderHost(StatementViewModel selectionStatement, ShowDialogParameter parameter)
        {
            return new BatchInspectorStatementBuilderHost(this, selectionStatement,
                //  Pick range callback
                (label, callback) =>
                {
                    PickRange(label , parameter ,(result) =>
                    {
                        callback(result);
                    });
                });

        }

        bool ITreeDragDropCallback.CanDrop(TreeDragParameter parameter)
        {
            try
            {
                // Every dragged step must have the same ParentStatement, null meaning the root, or
                // the drop is refused with a message.
                var commonParents = parameter.Sources.Cast<StatementViewModel>().ToList()
                    .Select(item => item.ParentStatement).Distinct().ToList();
                if (commonParents.Count > 1)
                {
                    Atlas.View.ShowMessage("Cannot drag steps from different scopes.", "Batch",
                        MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
                
                // Asks only before the first reorder of a task with run statuses. Agreeing sets
                // IsStepsReordered, so the old runs are dropped on save and later drags skip the
                // prompt. Without executed steps the flag stays false.
                if (!IsStepsReordered)
                {
                    if (HasExecutedStatements())
                    {
                        var builder = new StringBuilder();
                        builder.AppendLine("This batch task contains one or more executed steps.");
                        builder.AppendLine("Reordering the steps will reset all statuses.");
                        builder.AppendLine("Do you wish to continue?");
                        if (MessageBoxResult.No == Atlas.View.ShowMessage(builder.ToString(), "Confirm Reorder Batch Steps", MessageBoxButton.YesNo, MessageBoxImage.Asterisk))
                        {
                            return false;
                        }

                        IsStepsReordered = true;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Errors are reported here and the drop is refused rather than rethrown into the
                // drag-drop code.
                Atlas.View.ShowMessage("Unexpected error during drag drop.\r\nReason: " + ex.Message, "Batch",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
        }

        bool HasExecutedStatements()
        {
            // A run counts as executed when its state is anything other than Ready; a new batch
            // has none.
            return BatchTask != null && BatchTask.GetAllStatementRuns().Any(item => item.GetStatus().State != ExecutionState.Ready);
        }

        void ITreeDragDropCallback.Drop(TreeDragParameter parameter)
        {
        }
    }
}
