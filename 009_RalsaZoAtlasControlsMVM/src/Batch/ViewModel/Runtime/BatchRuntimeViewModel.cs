/*
 * Drives the runtime screen of a batch: it wraps a BatchTask and a BatchRunnerLogic, builds a tree
 * of StatementViewModel objects through BatchRuntimeStatementHierarchyBuilder, and turns the
 * statement states into a BatchState that decides which pane commands are offered. Run, resume and
 * skip go through RunBatchAction and RunBatchActionWithProgress. The callbacks OnBatchStarting,
 * OnStatementExecuting, OnStatementExecuted and OnBatchCompleted then update each statement's
 * status, recompute the state and save the batch. GetStatementViewModel maps a StatementRun back
 * to its view model, and Describe renders the runs as indented text for the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Dynamic;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Common.PCL.Batch.Statements;
using RalsaZo.Atlas.Common.PCL.Batch.Visitors;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.CommonClient.AddIn.BatchUpload.Execution;
using RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Runtime.Commands;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Common.Converters;
using RalsaZo.Atlas.Controls.MVM.Panes;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;

namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Runtime
{
  public class BatchRuntimeViewModel : ViewModelBase, IUpdateListener, IHelpSource
  {
    /// <summary>
    /// Each read returns a new builder holding a freshly built sample, so chains such as
    /// Sample.Running.WithDetailedView.ViewModel never share state between callers.
    /// </summary>
    public static SampleBuilder Sample => new SampleBuilder();

    public class SampleBuilder
    {
      private BatchRuntimeViewModel runtime;

      public SampleBuilder()
      {
        runtime = CreateSample();
      }

      public BatchRuntimeViewModel ViewModel => runtime;

      /// <summary>
      /// The builder's properties are getters with side effects that return the builder itself,
      /// which lets them be chained fluently; each one mutates the single runtime instance built in
      /// the constructor.
      /// </summary>
      public SampleBuilder WithDetailedView
      {
        get
        {
          runtime.IsDetailedView = true;
          return this;
        }
      }

      /// <summary>
      /// Setting RunningState also rebuilds PaneCommands through the property setter, so these
      /// state presets change the visible buttons as well as the label.
      /// </summary>
      public SampleBuilder StoppedWithErrors
      {
        get
        {
          runtime.RunningState = BatchState.StoppedWithErrors;
          return this;
        }
      }

      public SampleBuilder StoppedWithoutErrors
      {
        get
        {
          runtime.RunningState = BatchState.StoppedNoErrors;
          return this;
        }
      }

      public SampleBuilder Running
      {
        get
        {
          runtime.RunningState = BatchState.Running;
          return this;
        }
      }

      public SampleBuilder NotStarted
      {
        get
        {
          runtime.RunningState = BatchState.NotStarted;
          return this;
        }
      }

      public SampleBuilder Completed
      {
        get
        {
          runtime.RunningState = BatchState.Completed;
          return this;
        }
      }

      /// <summary>
      /// Replaces the metadata with an empty MetaDataViewModel, dropping the instructions and
      /// external link loaded from the sample task.
      /// </summary>
      public SampleBuilder NoMetaData
      {
        get
        {
          runtime.MetaData = new MetaDataViewModel();
          return this;
        }
      }

      /// <summary>
      /// Bypasses the state-to-button mapping in RunningState and shows all four actions at once;
      /// setting a state afterwards clears this list again.
      /// </summary>
      public SampleBuilder WithAllButtons
      {
        get
        {
          runtime.PaneCommands.Clear();
          runtime.PaneCommands.Add(runtime.RunAction);
          runtime.PaneCommands.Add(runtime.ResumeAction);
          runtime.PaneCommands.Add(runtime.SkipAction);
          runtime.PaneCommands.Add(runtime.ResetAction);

          return this;
        }
      }

      private static UploadStatement CreateUploadStatement(string title, QueryType type)
      {
        return new UploadStatement
        {
          Title = title,
          UploadQuery = new UploadQuery
          {
            QueryType = type
          }
        };
      }

      /// <summary>
      /// Builds a task with three top-level uploads plus one parent ("Main") with three children,
      /// wraps it with the private constructor, then overwrites the states of the flattened view
      /// models so that every status style appears at least once.
      /// </summary>
      private static BatchRuntimeViewModel CreateSample()
      {
        try
        {
          var sampleInstructions =
            "Lorem ipsum dolor sit amet, consectetur adipiscing elit. " +
            "Integer eget sapien quis est ornare sagittis. Nullam non convallis nunc, vitae iaculis nisl. Phasellus et pretium massa. " +
            "Donec mollis nec magna vitae posuere. Sed venenatis lectus in leo commodo ornare. Praesent quis risus a massa eleifend venenatis. ";

          var batchTask = new BatchTask
          {
            Title = "Batch task title"
          };

          // Adds a top-level statement and its run, and gives the run a status with fixed record
          // counts, errors and warnings; it also sets the batch metadata on every call.
          StatementRun AddStatementToBatch(Statement statement, ExecutionState state)
          {
            batchTask.Statements.Add(statement);
            var run = statement.CreateStatementRun();
            run.Status = new ExecutionStatus
            {
              State = state,
              UploadStatus = new UploadExecutionStatus
              {
                InsertedRecords = 1,
                UpdatedRecords = 2,
                DeletedRecords = 3
              },
              ErrorMessages =
              {
                "Error 1",
                "Error 2",
                "Error 3"
              },
              WarningMessages =
              {
                "Warning 1",
                "Warning 2",
                "Warning 3"
              }
            };
            batchTask.GetStatementRuns().Add(run);
            batchTask.MetaData = new MetaData
            {
              ExternalLink = "http://vendor.example",
              ExternalLinkLabel = "Read more",
              Instructions = sampleInstructions
            };
            return run;
          }

          // Adds a child statement under an existing run, keeping the run tree and the statement
          // tree in step, and also registers the child run in the task's top-level run list.
          StatementRun AddStatement(StatementRun parent, Statement statement, ExecutionState state)
          {
            var run = statement.CreateStatementRun();
            parent.GetStatements().Add(run);
            parent.Statement.Statements.Add(statement);
            run.GetStatus().State = state;
            batchTask.GetStatementRuns().Add(run);

            return run;
          }

          batchTask.Instructions = sampleInstructions;

          AddStatementToBatch(CreateUploadStatement("Upload", QueryType.Properties), ExecutionState.Success);

          var mainCycle = AddStatementToBatch(CreateUploadStatement("Main", QueryType.Filtered), ExecutionState.Success);
          AddStatement(mainCycle, CreateUploadStatement("(10) Item", QueryType.Properties), ExecutionState.Success);
          AddStatement(mainCycle, CreateUploadStatement("(20) Item", QueryType.List), ExecutionState.Success);
          AddStatement(mainCycle, CreateUploadStatement("(30) Item", QueryType.Param), ExecutionState.Success);

          AddStatementToBatch(CreateUploadStatement("Executed upload (failed)", QueryType.Properties), ExecutionState.Error);
          AddStatementToBatch(CreateUploadStatement("Executed upload (Success)", QueryType.Properties), ExecutionState.Success);

          var vm = new BatchRuntimeViewModel(batchTask);
          vm.BackCommand = new RelayCommand(() => { });
          vm.Update();

          // Only the view model at flattened index 2 starts with its status expanded.
          var expandedIndexes = new[] {2 };
          var statements = vm.GetAllStatementViewModels().ToList();
          for (var statementIndex = 0; statementIndex < statements.Count; statementIndex++)
          {
            var isRunning = false;
            var statement = statements[statementIndex];

            if (expandedIndexes.Contains(statementIndex))
            {
              statement.IsStatusExpanded = true;
            }

            var status = statement.Status;
            // States are assigned around the middle of the flattened list; with seven view models,
            // 7/2 is 3, so indexes 0 to 2 become Success, 3 Warning, 4 running, 5 Error and 6
            // Ready.
            if (statementIndex < statements.Count/2)
            {
              status.State = ExecutionState.Success;
            }
            else if (statementIndex == statements.Count/2)
            {
              status.State = ExecutionState.Warning;
            }
            else if (statementIndex == statements.Count/2 + 1)
            {
              isRunning = true;
            }
            else if (statementIndex == statements.Count/2 + 2)
            {
              status.State = ExecutionState.Error;
            }
            else
            {
              status.State = ExecutionState.Ready;
            }

            // UpdateStatus runs before IsRunning is set, so the running flag set below is applied
            // after the status refresh.
            statement.UpdateStatus();

            if (isRunning)
            {
              statement.Status.IsRunning = true;
            }
          }

          // The last two top-level statements are then overridden: the last becomes a clean
          // success with a success message and no messages, and the one before it becomes an
          // error, both expanded.
          var count = vm.Statements.Count;
          var lastStatement = vm.Statements[count - 1];
          var penMustSecondLastStatmentlast = vm.Statements[count - 2];

          var lastStatemtnStatus = lastStatement.Status.StatusModel;
          lastStatemtnStatus.WarningMessages.Clear();
          lastStatemtnStatus.ErrorMessages.Clear();
          lastStatemtnStatus.State = ExecutionState.Success;
          lastStatemtnStatus.SuccessMessage = "JN001";
          penMustSecondLastStatmentlast.Status.StatusModel.State = ExecutionState.Error;

          lastStatement.UpdateStatus();
          penMustSecondLastStatmentlast.UpdateStatus();

          lastStatement.IsStatusExpanded = true;
          penMustSecondLastStatmentlast.IsStatusExpanded = true;

          return vm;
        }
        catch (Exception ex)
        {
          // The exception is rethrown with its full ToString text as the message, so the inner
          // stack trace survives in the message itself.
          throw new Exception(ex.ToString());
        }
      }
    }

    /// <summary>
    /// Runtime constructor: requires a controller for the execution host and for saving, plus a
    /// popup callback used by ShowMoreStatus.
    /// </summary>
    public BatchRuntimeViewModel(IAtlasController atlas, BatchTask batchTask, Action<ShowDialogParameter> showPopupCallback)
    {
      Atlas = atlas;

      BatchTask = batchTask;

      // Statement runs are built only when the task has none, so runs that already carry statuses
      // from an earlier session are kept and the screen resumes from them.
      if (!batchTask.GetStatementRuns().Any())
      {
        BatchTask.BuildStatementRuns();
      }

      ShowPopupCallback = showPopupCallback;

      // Metadata comes from the task's MetaData when present; otherwise only the task's plain
      // Instructions are shown.
      MetaData = new MetaDataViewModel();
      if (BatchTask.MetaData != null)
      {
        MetaData.Load(BatchTask.MetaData);
      }
      else
      {
        MetaData.Instructions = BatchTask.Instructions;
      }

      // The runner shares the same BatchTask instance, so status changes made while it executes
      // are the ones read by GetStoppedState and Describe.
      var batchStatementExecutionHost = Atlas.AtlasAddIn.GetBatchStatementExecutionHost();
      BatchRunner = new BatchRunnerLogic(BatchTask, batchStatementExecutionHost);

      if (Atlas != null)
      {
        Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.Batch.Runtime);
      }
    }

    /// <summary>
    /// Used only by the sample builder; it sets no controller, runner, help or popup callback.
    /// </summary>
    private BatchRuntimeViewModel(BatchTask batchTask)
    {
      BatchTask = batchTask;

      MetaData = new MetaDataViewModel();
      if (BatchTask.MetaData != null)
      {
        MetaData.Load(BatchTask.MetaData);
      }
      else
      {
        MetaData.Instructions = BatchTask.Instructions;
      }
    }

    public HelpViewModel Help { get; set; }
    public ObservableCollection<StatementViewModel> Statements { get; } = new ObservableCollection<StatementViewModel>();
    public ObservableCollection<CommandViewModel> PaneCommands { get; } = new ObservableCollection<CommandViewModel>();
    public MetaDataViewModel MetaData { get; set; }
    public Action<BatchTask> InspectBatchTaskCallback { get; set; }

    public RelayCommand InspectCommand
    {
      get
      {
        // A new command is created on every read; the catch reports a failing inspect callback
        // as an inspect failure.
        return new RelayCommand(() =>
        {
          try
          {
            InspectBatchTaskCallback.Invoke(BatchTask);
          }
          catch (Exception ex)
          {
            Atlas.View.ShowErrorMessage("Failed to inspect batch task", ex);
          }
        });
      }
    }

    public IAtlasController Atlas { get; private set; }
    public BatchTask BatchTask { get; private set; }
    public Action<ShowDialogParameter> ShowPopupCallback { get; set; }

    private BatchState _runningState;
    /// <summary>
    /// Every assignment clears and refills PaneCommands, even when the value is unchanged; Running
    /// matches no case and leaves the pane with no commands.
    /// </summary>
    public BatchState RunningState
    {
      get { return _runningState; }
      set
      {
        Set(() => RunningState, ref _runningState, value);
        PaneCommands.Clear();
        switch (value)
        {
          case BatchState.NotStarted:
            PaneCommands.Add(RunAction);
            break;
          case BatchState.Completed:
            PaneCommands.Add(ResetAction);
            break;
          case BatchState.StoppedWithErrors:
            PaneCommands.Add(ResumeAction);
            PaneCommands.Add(ResetAction);
            PaneCommands.Add(SkipAction);
            break;
          case BatchState.StoppedNoErrors:
            PaneCommands.Add(ResumeAction);
            PaneCommands.Add(ResetAction);
            break;
        }

        // RunningStateLabel is derived, so its change is raised by hand after the state is stored.
        RaisePropertyChanged(() => RunningStateLabel);
      }
    }

    public string RunningStateLabel
    {
      get
      {
        switch (RunningState)
        {
          case BatchState.NotStarted:
            return "Ready to run";
          case BatchState.Completed:
            return "Batch completed";
          case BatchState.StoppedWithErrors:
            return "Errors during batch run";
          case BatchState.StoppedNoErrors:
            return "Batch stopped";
          case BatchState.Running:
            return "Running batch";
          default:
            // Any BatchState value outside the five handled here makes the label getter throw.
            throw new ArgumentOutOfRangeException();
        }
      }
    }

    /// <summary>
    /// Each read creates a new command wrapper around a freshly created RelayCommand, so the pane
    /// holds different instances after every state change.
    /// </summary>
    public SkipCommand SkipAction => new SkipCommand
    {
      Command = SkipCommand
    };

    public ResumeCommand ResumeAction => new ResumeCommand
    {
      Command = ResumeCommand
    };

    public ResetCommand ResetAction => new ResetCommand
    {
      Command = ResetCommand
    };

    public RunCommand RunAction => new RunCommand
    {
      Command = RunCommand
    };

    /// <summary>
    /// Reduces all runs, nested ones included, to one state, checking in order. For example,
    /// [Success, Ready] gives StoppedNoErrors, [Success, Error, Ready] gives
    /// StoppedWithErrors, and an empty list gives NotStarted because All is true on no elements.
    /// </summary>
    private BatchState GetStoppedState()
    {
      var states = BatchTask.GetAllStatementRuns().Select(statement => statement.Status.State).ToList();

      if (states.All(state => state == ExecutionState.Ready))
      {
        return BatchState.NotStarted;
      }

      // Warnings count as finished, so a batch made only of Success and Warning runs is Completed.
      if (states.All(state => state == ExecutionState.Success || state == ExecutionState.Warning))
      {
        return BatchState.Completed;
      }

      if (!states.Any(state => state == ExecutionState.Error))
      {
        return BatchState.StoppedNoErrors;
      }

      return BatchState.StoppedWithErrors;
    }

    public BatchRunnerLogic BatchRunner { get; }

    /// <summary>
    /// Rebuilds the statement tree first, so the state is recomputed against fresh view models.
    /// </summary>
    public void Update()
    {
      BuildAllStatements();

      RunningState = GetStoppedState();
    }

    public void BuildAllStatements()
    {
      // The builder receives this view model and fills its Statements collection; the detailed
      // flag decides which shape of tree it produces.
      var builder = new BatchRuntimeStatementHierarchyBuilder(this);
      builder.Build(IsDetailedView);
    }

    private bool _isDetailedView;

    public bool IsDetailedView
    {
      get { return _isDetailedView; }
      set
      {
        // Set returns true only when the value actually changes, so setting the same value does
        // not trigger a rebuild.
        if (Set(() => IsDetailedView, ref _isDetailedView, value))
        {
          BuildAllStatements();
        }
      }
    }

    private IEnumerable<StatementViewModel> GetAllStatementViewModels()
    {
      return FlattenStatements(Statements);
    }

    /// <summary>
    /// Depth-first, parent before children: a statement A with children B and C yields A, B, C. It
    /// is lazy, so callers that change the tree while iterating should copy the result first.
    /// </summary>
    internal static IEnumerable<StatementViewModel> FlattenStatements(IEnumerable<StatementViewModel> statements)
    {
      foreach (var statement in statements)
      {
        yield return statement;
        foreach (var child in FlattenStatements(statement.Statements))
        {
          yield return child;
        }
      }
    }

    /// <summary>
    /// Collapses only the top-level statements before the tree is rebuilt, then recomputes the
    /// state, saves and refreshes the run-time text, which becomes empty when the state is
    /// NotStarted.
    /// </summary>
    private void OnReset()
    {
      foreach (var statementViewModel in Statements)
      {
        statementViewModel.IsStatusExpanded = false;
      }
      BuildAllStatements();
      RunningState = GetStoppedState();
      SaveBatch();

      RaisePropertyChanged(() => TotalRunTimeText);
    }

    /// <summary>
    /// Chooses the error path when any run, nested ones included, ended in Error; both paths
    /// recompute the state, save the batch and refresh the run time.
    /// </summary>
    public void OnBatchCompleted()
    {
      if (BatchTask.GetAllStatementRuns().Select(statementRun => statementRun.GetStatus().State).Distinct().Any(status => status == ExecutionState.Error))
      {
        OnRunBatchError();
      }
      else
      {
        OnRunBatchSuccess();
      }
    }

    private void OnRunBatchSuccess()
    {
      RunningState = GetStoppedState();
      SaveBatch();

      RaisePropertyChanged(() => TotalRunTimeText);
    }

    public void OnBatchStarting()
    {
      RunningState = BatchState.Running;
    }

    private void OnRunBatchError()
    {
      RunningState = GetStoppedState();
      SaveBatch();

      RaisePropertyChanged(() => TotalRunTimeText);
    }

    /// <summary>
    /// After the status is refreshed from the model, a failed statement is expanded so its messages
    /// are visible without a click; the running flag is cleared last.
    /// </summary>
    public void OnStatementExecuted(StatementViewModel statement)
    {
      if (statement != null)
      {
        statement.UpdateStatus();
        if (statement.Status.State == ExecutionState.Error)
        {
          statement.IsStatusExpanded = true;
        }

        statement.Status.IsRunning = false;
      }
    }

    private StatementViewModel _currentStatement;

    public StatementViewModel CurrentStatement
    {
      get { return _currentStatement; }
      set
      {
        Set(() => CurrentStatement, ref _currentStatement, value);
      }
    }

    /// <summary>
    /// Opens a 600 by 440 window for one statement's status, not docked beside the pane, through
    /// the popup callback given to the runtime constructor.
    /// </summary>
    public void ShowMoreStatus(StatementViewModel statement)
    {
      var statusDetailVM = new BatchStatusDialogViewModel(Atlas, statement.Status.StatusModel);
      var modallyParameter = ShowDialogParameter.CreateWindow(statusDetailVM).SetTitle("Batch Details").DockBesidePane(false).SetSize(600, 440);
      ShowPopupCallback(modallyParameter);
    }

    public RelayCommand BackCommand { get; set; }

    /// <summary>
    /// Saving is attempted first, and a save failure is only reported; navigation still happens.
    /// The command can execute only when BackCommand exists and can execute.
    /// </summary>
    public RelayCommand GoBackCommand
    {
      get
      {
        return new RelayCommand(() =>
        {
          try
          {
            SaveBatch();
          }
          catch (Exception ex)
          {
            Atlas.View.ShowErrorMessage("Failed to save batch", ex);
          }
          BackCommand.Execute(null);
        }, () => BackCommand?.CanExecute(null) == true);
      }
    }

    private void SaveBatch()
    {
      var batch = BatchTask;
      Atlas.SaveBatchTask(batch);
    }

    public RelayCommand ResetCommand
    {
      get
      {
        // The runner is reset before OnReset so that the rebuilt tree and the recomputed state
        // read the cleared statuses.
        return new RelayCommand(() =>
        {
          try
          {
            BatchRunner.Reset();
            OnReset();
          }
          catch (Exception ex)
          {
            Atlas.View.ShowErrorMessage("Unexpected error when resetting the batch", ex);
          }
        });
      }
    }

    public RelayCommand ResumeCommand
    {
      get
      {
        return new RelayCommand(() =>
        {
          try
          {
            // Resume, run and skip differ only in which runner method is passed; RunBatchAction
            // supplies progress and its own error reporting.
            RunBatchAction(BatchRunner.RunResume);
          }
          catch (Exception ex)
          {
            Atlas.View.ShowErrorMessage("Unexpected error when resuming the batch", ex);
          }
        });
      }
    }

    public RelayCommand RunCommand
    {
      get
      {
        return new RelayCommand(() =>
        {
          try
          {
            RunBatchAction(BatchRunner.RunRestart);
          }
          catch (Exception ex)
          {
            Atlas.View.ShowErrorMessage("Unexpected error when running the batch", ex);
          }
        });
      }
    }

    private void RunBatchAction(RunBatchActionDelegate action)
    {
      // The wrapper receives this view model so the runner's callbacks reach OnBatchStarting,
      // OnStatementExecuting, OnStatementExecuted and OnBatchCompleted.
      var batchAction = new RunBatchActionWithProgress(this, action);
      try
      {
        batchAction.Run();
      }
      catch (Exception ex)
      {
        Atlas.ShowErrorMessage("Error while running batch action.", ex);
      }
    }

    /// <summary>
    /// Returns null for a null run. Otherwise it tries, in order, the run's position in the tree,
    /// identity of the status object, identity of the run, and finally equal statement ids.
    /// </summary>
    public StatementViewModel GetStatementViewModel(StatementRun statementRun)
    {
      StatementViewModel statementViewModel = null;

      if (statementRun != null)
      {
        var statementViewModels = GetAllStatementViewModels().ToList();

        var batchTask = BatchRunner.BatchTask;
        var indexes = new List<int>();
        var allStatements = batchTask.GetAllStatementRuns().ToList();

        // The positional lookup is tried only when the flattened view model count equals the count
        // of all runs; otherwise it goes straight to the fallbacks.
        if (statementViewModels.Count.Equals(allStatements.Count))
        {
          // Records the path of child indexes to the run: the deepest index is added first, then
          // each parent's index is inserted at the front. A run that is the second child of the
          // first top-level run gives [0, 1].
          bool FindIndices(IList<StatementRun> runs, StatementRun run, List<int> indices)
          {
            for (var i = 0; i < runs.Count; i++)
            {
              var statement = runs[i];
              if (statement == run)
              {
                indices.Add(i);
                return true;
              }

              if (FindIndices(statement.Statements, run, indices))
              {
                indices.Insert(0, i);
                return true;
              }
            }

            return false;
          }

          if (FindIndices(batchTask.StatementRuns, statementRun, indexes))
          {
            var viewModels = Statements;
            // Walks the same path down the view model tree; an index beyond the available children
            // abandons the positional match.
            foreach (var index in indexes)
            {
              if (index < viewModels.Count)
              {
                statementViewModel = viewModels[index];
                viewModels = statementViewModel.Statements;
              }
              else
              {
                statementViewModel = null;
                break;
              }
            }
          }
        }

        if (statementViewModel == null)
        {
          // Has no break, so when several view models share the status object, the last one wins.
          foreach (var candidate in statementViewModels)
          {
            if (candidate.Status.StatusModel == statementRun.GetStatus())
            {
              statementViewModel = candidate;
            }
          }
        }

        if (statementViewModel == null)
        {
          foreach (var model in statementViewModels)
          {
            if (model.StatementRun == statementRun)
            {
              statementViewModel = model;
              break;
            }
          }
        }

        if (statementViewModel == null)
        {
          foreach (var model in statementViewModels)
          {
            // Matches by statement id, for view models whose run object differs from the one
            // passed in.
            if (model.StatementRun.Statement.GetId() == statementRun.Statement.GetId())
            {
              statementViewModel = model;
              break;
            }
          }
        }
      }

      return statementViewModel;
    }

    public RelayCommand SkipCommand
    {
      get
      {
        return new RelayCommand(() =>
        {
          try
          {
            RunBatchAction(BatchRunner.RunSkip);
          }
          catch (Exception ex)
          {
            Atlas.View.ShowErrorMessage("Unexpected error when skipping the batch", ex);
          }
        });
      }
    }

    public RelayCommand BrowseExternalCommand
    {
      get
      {
        return new RelayCommand(() =>
        {
          try
          {
            // On .NET Framework, Process.Start with a URL string opens it through the shell; the
            // command is disabled while the link is null or empty.
            Process.Start(MetaData.ExternalLink);
          }
          catch (Exception ex)
          {
            Atlas.ShowErrorMessage("Failed to browse external link", ex);
          }
        }, () => !string.IsNullOrEmpty(MetaData.ExternalLink));
      }
    }

    public void OnStatementExecuting(StatementViewModel statement)
    {
      if (statement != null)
      {
        CurrentStatement = statement;
        statement.Status.IsRunning = true;
      }
    }

    /// <summary>
    /// Empty unless the batch has stopped or completed; otherwise it shows the formatted total run
    /// time.
    /// </summary>
    public string TotalRunTimeText
    {
      get
      {
        return RunningState == BatchState.StoppedWithErrors || RunningState == BatchState.StoppedNoErrors || RunningState == BatchState.Completed
                 ? GetTotalRunTime() is TimeSpan totalRunTime ? "Completed in " + FriendlyTimeConverter.FormatTimeSpan(totalRunTime) : string.Empty
                 : string.Empty;
      }
    }

    /// <summary>
    /// Prefers the batch's own elapsed time. When that is zero, it sums the elapsed times of runs
    /// that ended in Success or Error, so runs of 1200 ms and 800 ms give 2 seconds; when no run
    /// qualifies, zero is returned.
    /// </summary>
    private TimeSpan? GetTotalRunTime()
    {
      var batchRunTime = BatchTask.GetStatus().ElapsedTime;
      if (batchRunTime == TimeSpan.Zero)
      {
        var elapsedTimesInMilliseconds =
          BatchTask.GetAllStatementRuns()
                   .Where(statementRun => statementRun.GetStatus().State == ExecutionState.Success
                                          || statementRun.GetStatus().State == ExecutionState.Error)
                   .Select(statementRun => statementRun.GetStatus().ElapsedTime.TotalMilliseconds)
                   .ToList();

        if (elapsedTimesInMilliseconds.Any())
        {
          var combinedElapsedTimeInMilliseconds = elapsedTimesInMilliseconds.Sum();
          return TimeSpan.FromMilliseconds(combinedElapsedTimeInMilliseconds);
        }
      }

      return batchRunTime;
    }

    /// <summary>
    /// Expands every statement in the flattened tree, nested ones included, unlike OnReset, which
    /// touches only top-level statements.
    /// </summary>
    public RelayCommand ExpandAllStatusCommand => new RelayCommand(() =>
    {
      try
      {
        foreach (var statementViewModel in GetAllStatementViewModels())
        {
          statementViewModel.IsStatusExpanded = true;
        }
      }
      catch (Exception ex)
      {
        Atlas.ShowErrorMessage("Unexpected error when collapsing statuses.", ex);
      }
    });
    public RelayCommand CollapseAllStatusCommand => new RelayCommand(() =>
    {
      try
      {
        foreach (var statementViewModel in GetAllStatementViewModels())
        {
          statementViewModel.IsStatusExpanded = false;
        }
      }
      catch (Exception ex)
      {
        Atlas.ShowErrorMessage("Unexpected error when collapsing statuses.", ex);
      }
    });

    public RelayCommand CopyToClipboardCommand => new RelayCommand(() =>
    {
      try
      {
        CopyBatchTaskStatusToClipboard();
        Atlas.View.ShowMessage("Copied to clipboard.", "Clipboard", MessageBoxButton.OK, MessageBoxImage.Information);
      }
      catch (Exception ex)
      {
        Atlas.ShowErrorMessage("Unexpected error when copying to clipboard.", ex);
      }
    });

    /// <summary>
    /// Describes the top-level runs, and their children through recursion, as lines joined with
    /// CRLF.
    /// </summary>
    private void CopyBatchTaskStatusToClipboard()
    {
      var batchTask = BatchRunner.BatchTask;
      var output = string.Join("\r\n", Describe(batchTask.GetStatementRuns()));
      Clipboard.SetText(output);
    }

    /// <summary>
    /// Each run gives a name-and-configuration line, then its status lines and a blank line, then
    /// its children indented two more spaces per level; at depth 2 the indent is four spaces.
    /// </summary>
    internal static IEnumerable<string> Describe(IEnumerable<StatementRun> runs, int depth = 0)
    {
      var indent = new string(' ', depth * 2);
      foreach (var run in runs)
      {
        var state = run.GetStatus().State;
        var d = new BatchStatementDescriptionGenerator().GetLabels(run.Statement);
        yield return indent + d.Name + " " + d.Configuration;

        // Lines whose data is null or empty are dropped, so a run without a start or end time
        // shows only its state and total; times use the ss.ff format string.
        var lines = new[]
                    {
                      new {title = "State : ", data = state.ToString()},
                      new {title = "Start : ", data = run.GetStatus().StartTime?.ToString("ss.ff")},
                      new {title = "End   : ", data = run.GetStatus().EndTime?.ToString("ss.ff")},
                      new {title = "Total : ", data = run.GetStatus().ElapsedTime.ToString()}
                    }.Where(item => !string.IsNullOrEmpty(item.data))
                     .Select(item => item.title + item.data)
                     .ToList();

        foreach (var line in lines)
        {
          yield return indent + "- " + line;
        }

        yield return "";

        foreach (var line in Describe(run.Statements, depth + 1))
        {
          yield return line;
        }
      }
    }
  }
}
