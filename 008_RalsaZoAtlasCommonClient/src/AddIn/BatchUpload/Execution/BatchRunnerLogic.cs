/*
 * Drives a batch task. It prepares statement runs for a restart, resume or skip, then walks them
 * with a stack of frames, streaming BatchRunEventArgs as it goes. Each statement gets a runner
 * from StatementRunnerFactory, whose operation is drained with progress reports when a total
 * estimate exists. A statement in error unwinds the stack, and each completed frame sets its
 * parent statement's state. Runtime variables live in a case-insensitive dictionary that is
 * cleared at each run start and is read by expression resolvers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Common.PCL.Batch.Statements;
using RalsaZo.Atlas.Common.PCL.Batch.Visitors;
using RalsaZo.Atlas.CommonClient.AddIn.BatchOperations;

namespace RalsaZo.Atlas.CommonClient.AddIn.BatchUpload.Execution
{
    public class BatchRunnerLogic
    {
        public BatchRunnerLogic(BatchTask batchTask, IBatchStatementExecutionHost host)
        {
            Host = host;
            BatchTask = batchTask;
            StatementRunnerFactory = new StatementRunnerFactory(host);
        }

        /// <summary>
        /// Callback that can be assigned to receive status chagne updates
        /// </summary> 
        public Action<string> ReportStatus { get; set; }
        private IBatchStatementExecutionHost Host { get; }

        /// <summary>
        /// Puts the task back to a fresh state. It clears the batch status, passes each top-level
        /// statement through the reset visitor, then discards and rebuilds the statement runs.
        /// </summary>
        public void Reset()
        {
            BatchTask.GetStatus().Reset();

            var visitor = new BatchRunnerLogicResetStatementVisitor();
            foreach (var statement in BatchTask.Statements)
            {
                visitor.Reset(statement);
            }

            BatchTask.GetStatementRuns().Clear();
            BatchTask.BuildStatementRuns();
        }

        /// <summary>
        /// Resume reruns Ready statements and failed ones reset to Ready. Succeeded, Incomplete and
        /// Skipped statements are passed over.
        /// </summary>
        public IEnumerable<BatchRunEventArgs> RunResume(CancellationToken cancelToken)
        {
            // This marking happens at call time, because this method has no yield; only the
            // returned RunBatchTask sequence is lazy. A state outside the four handled ones throws
            // ArgumentOutOfRangeException before anything runs.
            foreach (var statementRun in BatchTask.GetAllStatementRuns())
            {
                switch (statementRun.GetStatus().State)
                {
                    case ExecutionState.Success:
                    case ExecutionState.Incomplete:
                    case ExecutionState.Skipped:
                        statementRun.IsSkip = true;
                        break;
                    case ExecutionState.Error:
                        // An errored statement is rerun: its skip flag is cleared, its state goes
                        // back to Ready and its old messages are dropped.
                        MarkStatementReady(statementRun);
                        break;
                    case ExecutionState.Ready:
                        statementRun.IsSkip = false;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            return RunBatchTask(cancelToken);

            void MarkStatementReady(StatementRun statementRun)
            {
                statementRun.IsSkip = false;
                statementRun.GetStatus().State = ExecutionState.Ready;
                statementRun.GetStatus().ClearMessages();
            }
        }

        public IEnumerable<BatchRunEventArgs> RunRestart(CancellationToken cancelToken)
        {
            // Reset runs immediately on this call, before the returned sequence is enumerated.
            Reset();
            return RunBatchTask(cancelToken);
        }

        public IEnumerable<BatchRunEventArgs> RunSkip(CancellationToken cancelToken)
        {
            // This is the same marking as resume except for errors. An errored statement and,
            // recursively, every child run under it become Skipped, so the whole subtree is passed
            // over.
            foreach (var statementRun in BatchTask.GetAllStatementRuns())
            {
                switch (statementRun.GetStatus().State)
                {
                    case ExecutionState.Success:
                    case ExecutionState.Incomplete:
                    case ExecutionState.Skipped:
                        statementRun.IsSkip = true;
                        break;
                    case ExecutionState.Error:
                        SkipStatement(statementRun);
                        break;
                    case ExecutionState.Ready:
                        statementRun.IsSkip = false;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            return RunBatchTask(cancelToken);

            void SkipStatement(StatementRun statementRun)
            {
                statementRun.IsSkip = true;
                statementRun.GetStatus().State = ExecutionState.Skipped;
                foreach (var child in statementRun.GetStatements())
                {
                    SkipStatement(child);
                }
            }
        }

        private IEnumerable<BatchRunEventArgs> ExecuteStatement(StatementRun statementRun,
            IBatchOperation operation, CancellationToken cancelToken)
        {
            // A negative estimate, as BatchOperationDecorator gives without an estimator, means no
            // progress: Evaluate consumes the operation silently. Otherwise each step is counted,
            // a Progress event is yielded at most once per 250 ms, and one final event carries the
            // plain count.
            var estimateTotalCount = operation.EstimateRunTotal(cancelToken);
            if (estimateTotalCount < 0)
            {
                operation.Evaluate(cancelToken);
                yield break;
            }

            var lastUpdate = DateTime.Now;
            var startTime = lastUpdate;
            var count = 0;

            // One event object is reused for every report, so a consumer that keeps a reference
            // sees it change with later reports.
            var progressArg = new BatchRunEventArgs(BatchRunEvent.Progress, statementRun);
            foreach (var stillGoing in operation.Run(cancelToken))
            {
                // Counted before the report, so the count shown includes the current item.
                count++;

                if ((DateTime.Now - lastUpdate).TotalMilliseconds > 250)
                {
                    lastUpdate = DateTime.Now;
                    var totalTime = (DateTime.Now - startTime).TotalSeconds;
                    // Example: 100 items in 20 s gives a rate of 5/s, and with 300 estimated gives
                    // 20 / 100 × 200 = 40 s left. The count is at least 1 here.
                    var rate = count / totalTime;
                    var timeLeft = totalTime / count * (estimateTotalCount - count);
                    var text = $"{count:N0} of {estimateTotalCount:N0} | {rate:N2}/s | {timeLeft:N2} s left";
                    progressArg.SetProgress(count, estimateTotalCount, text);
                    yield return progressArg;
                }
            }

            progressArg.SetProgress(count, estimateTotalCount, $"{count:N0} of {estimateTotalCount:N0}");
            yield return progressArg;
        }

        public BatchTask BatchTask { get; }

        private StatementRunnerFactory StatementRunnerFactory { get; }

        /// <summary>
        /// Holds frames of statement runs, and the top frame is the current one. Within this class
        /// only RunBatchTask pushes a frame, the root one.
        /// </summary>
        public Stack<StackFrame> Stack { get; } = new Stack<StackFrame>();

        /// <summary>
        /// Null whenever the stack is empty, as before the first run or after a run that fully
        /// unwound.
        /// </summary>
        public StackFrame CurrentFrame => Stack.Any() ? Stack.Peek() : null;

        /// <summary>
        /// Serves as the shared loop behind all three run modes, and nothing in it runs until the
        /// first MoveNext. It resets status and variables, records the active document name,
        /// rebuilds statement runs and seeds the stack with a root frame. It then yields
        /// BatchExecuting and takes statements from the top frame one at a time.
        /// </summary>
        private IEnumerable<BatchRunEventArgs> RunBatchTask(CancellationToken cancelToken)
        {
            var batchTask = BatchTask;

            var batchStatus = batchTask.GetStatus();
            batchStatus.Reset();
            batchStatus.StartTime = DateTime.Now;
            //Adding new method for resetting attribute variable to run batch.
            ResetVariables();
            //For adding Environment Variables            
            InitializeEnvironmentVariables();

            batchTask.BuildStatementRuns();

            var rootFrame = new StackFrame(batchTask.GetStatementRuns());
            Stack.Clear();
            Stack.Push(rootFrame);

            yield return new BatchRunEventArgs(BatchRunEvent.BatchExecuting);

            while (Stack.Any())
            {
                var currentFrame = Stack.Peek();

                // Fetching advances the frame's cursor. When the frame is exhausted, nothing runs
                // this pass and the unwinding step below pops the frame.
                if (currentFrame.FetchNextStatement(out var statementRun))
                {
                    var wasCancelled = cancelToken.IsCancellationRequested;

                    if (statementRun.IsSkip)
                    {
                        // Cancelling on a skipped statement leaves the loop at once. No
                        // StatementExecuted event follows, any remaining frames stay on the stack,
                        // and control goes to the batch end.
                        if (wasCancelled) break;
                    }
                    else
                    {
                        yield return
                            new BatchRunEventArgs(BatchRunEvent.StatementExecuting, statementRun);
                        statementRun.GetStatus().StartTime = DateTime.Now;

                        // A statement reached after cancellation is not run. It is recorded as an
                        // error with the cancellation message first, and that error then unwinds
                        // the stack like any other.
                        if (wasCancelled)
                        {
                            statementRun.GetStatus().State = ExecutionState.Error;
                            statementRun.GetStatus().ErrorMessages.Insert(0, "Cancelled by user.");
                        }
                        else
                        {
                            // A fresh runner is created for each statement, and its operation's
                            // progress events are relayed to the caller as they come.
                            var operation = StatementRunnerFactory.Create(statementRun)
                                .Execute(new StatementRunners.RunStatementParameter(this, statementRun));
                            foreach (var eventArg in ExecuteStatement(statementRun, operation, cancelToken))
                                yield return eventArg;
                        }

                        statementRun.GetStatus().EndTime = DateTime.Now;

                        if (statementRun.GetStatus().State == ExecutionState.Error)
                        {
                            currentFrame.IsError = true;
                        }
                    }

                    yield return new BatchRunEventArgs(BatchRunEvent.StatementExecuted, statementRun);
                }

                // If the top frame is in error, every frame is popped, because returnToParent
                // never changes inside the loop; that empties the stack and ends the batch. For
                // example, an error in the first of two root statements means the second never
                // runs. Otherwise exhausted frames are popped until one with statements left is on
                // top.
                if (Stack.Any())
                {
                    var currentFrame2 = Stack.Peek();
                    var returnToParent = currentFrame2.IsError;
                    var stackFrameWasRemoved = Stack.Any();

                    while (stackFrameWasRemoved)
                    {
                        currentFrame2 = Stack.Peek();

                        if (returnToParent || !currentFrame2.HasNextStatement())
                        {
                            currentFrame2 = Stack.Pop();
                            foreach (var eventArg in OnStackFrameCompleted(currentFrame2))
                                yield return eventArg;
                            stackFrameWasRemoved = Stack.Any();
                        }
                        else
                        {
                            stackFrameWasRemoved = false;
                        }
                    }
                }
            }

            batchStatus.EndTime = DateTime.Now;
            yield return new BatchRunEventArgs(BatchRunEvent.BatchExecuted);
        }

        private IEnumerable<BatchRunEventArgs> OnStackFrameCompleted(StackFrame frame)
        {
            // Only a frame with a parent statement reports back. The parent's runner is told the
            // frame finished, the parent takes the state derived from its children, and start and
            // end events let listeners refresh it.
            var parentStatement = frame.ParentStatement;

            if (parentStatement != null)
            {
                StatementRun statementRun = frame.ParentStatement;
                StatementRunnerFactory.Create(statementRun)
                    .OnFrameCompleted(new StatementRunners.RunStatementParameter(this, statementRun));
                parentStatement.GetStatus().State = GetCompletedFrameExecutionState(frame);

                yield return new BatchRunEventArgs(BatchRunEvent.StatementExecuting, statementRun);
                yield return new BatchRunEventArgs(BatchRunEvent.StatementExecuted, statementRun);
            }
        }

        /// <summary>
        /// Any Error among the children wins, then any Skipped. Otherwise the result is Incomplete,
        /// including for a null or empty frame. For example, children in Success and Skipped give
        /// Skipped.
        /// </summary>
        private ExecutionState GetCompletedFrameExecutionState(StackFrame frame)
        {
            if (frame == null || frame.Statements.Any() == false) return ExecutionState.Incomplete;

            var states = frame.Statements
                .Select(item => item.GetStatus().State)
                .Distinct()
                .ToList();

            if (states.Contains(ExecutionState.Error)) return ExecutionState.Error;
            if (states.Contains(ExecutionState.Skipped)) return ExecutionState.Skipped;
            return ExecutionState.Incomplete;
        }

        private IEnumerable<Statement> EnumerateStatements(IEnumerable<Statement> statements)
        {
            foreach (var statement in statements)
            {
                yield return statement;

                foreach (var child in EnumerateStatements(statement.Statements))
                    yield return child;
            }
        }

        public StatementExpressionResolver GetResolver()
        {
            // The resolver receives TryGetVariable as a delegate, so it reads the live dictionary
            // rather than a copy.
            return new StatementExpressionResolver(Host.GetControlResolver(), TryGetVariable);
        }

        #region Runtime Variable Section

        /// <summary>
        /// Keys match case-insensitively, so setting "Total" and then reading "total" finds the
        /// same entry.
        /// </summary>
        public Dictionary<string, object> Variables { get; } =
            new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        private void ResetVariables()
        {
            Variables.Clear();
        }

        public void SetVariable(string key, object value)
        {
            Variables[key] = value;
        }

        public void DeleteVariable(string key)
        {
            Variables.Remove(key);
        }


        public bool HasVariable(string key)
        {
            return Variables.ContainsKey(key);
        }

        public bool TryGetVariable(string key, out object value)
        {
            var contained = Variables.TryGetValue(key, out var temp);
            value = contained ? temp : null;
            return contained;
        }

        public T GetVariable<T>(string key)
        {
            // Throws ArgumentException when the key is absent. The cast also throws when the
            // stored value cannot be converted to T.
            if (!TryGetVariable(key, out var value)) throw new ArgumentException("Variable '" + key + "' not found.");
            return (T) value;
        }

        public string DocumentFilename { get; set; }

        private void InitializeEnvironmentVariables()
        {
            // The filename is captured once per run, before the statement runs are rebuilt.
            DocumentFilename = Host.GetActiveDocumentFilename();
        }

        #endregion
    }

    /// <summary>
    /// Used by Reset. Each statement is dispatched through Visit, and the upload statement override
    /// clears its child statements.
    /// </summary>
    [BatchStatementImpl(Description = "When a statement is Reset inside BatchRunnerLogic")]
    internal class BatchRunnerLogicResetStatementVisitor : StatementVisitorBase<bool>
    {
        public void Reset(Statement statement)
        {
            Visit(statement);
        }

        private bool ResetChildren(Statement statement)
        {
            foreach (var child in statement.Statements) Reset(child);

            return true;
        }

        public override bool Visit(UploadStatement statement)
        {
            statement.Statements.Clear();
            return ResetChildren(statement);
        }
    }
}
