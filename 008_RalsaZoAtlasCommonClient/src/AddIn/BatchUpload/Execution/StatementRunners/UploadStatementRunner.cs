using RalsaZo.Atlas.CommonClient.AddIn.Upload.UploadSplitter;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Common.PCL.Batch.Statements;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.CommonClient.AddIn.Upload;
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.CommonClient.AddIn.BatchOperations;
using RalsaZo.Atlas.Common.PCL.Batch.Visitors;

namespace RalsaZo.Atlas.CommonClient.AddIn.BatchUpload.Execution.StatementRunners
{
    public class UploadStatementRunner : StatementRunnerBase
    {
        public UploadStatementRunner(IUploadStatementRunnerHost host, UploadStatement statement) : base(statement)
        {
            Host = host;
        }

        private IUploadStatementRunnerHost Host { get; }

        /// <summary>
        /// Rebuilds the child upload statements from the split. Children that had succeeded or were
        /// running keep their status, matched by title.
        /// </summary>
        private void VisitSplitUpload(BatchRunnerLogic program, UploadStatement statement,
            StatementRun statementRun)
        {
            try
            {
                // Collect the status of the child statement as we will be regenerating them now.
                Dictionary<string, StatementRun> childStatus =
                    statementRun.GetStatements().Where(item =>
                        {
                            // Only upload children are kept; other statement types are left out of
                            // the status map.
                            if (!(item.Statement is UploadStatement))
                            {
                                return false;
                            }

                            ExecutionState state = item.GetStatus().State;
                            switch (state)
                            {
                                case ExecutionState.Success:
                                case ExecutionState.Running:
                                    return true;
                                case ExecutionState.Ready:
                                case ExecutionState.Error:
                                    return false;
                                default:
                                    // A new ExecutionState value lands here and fails the whole
                                    // split through the catch below.
                                    throw new ArgumentOutOfRangeException($"Unexpected state {state}.");
                            }
                        })
                        .ToDictionary(item => ((UploadStatement) item.Statement).Title, item => item);

                // Split the statement.
                SplitTaskResult result = Host.SplitUploadStatement(statement);
                if (result.ResolveResult.HasErrors)
                {
                    OnError(statementRun, TransactionLogHelper.GetErrorMessage(result.ResolveResult.Logs));
                }
                else
                {
                    // A null SplitResult leaves the existing children and the state untouched, and
                    // no success is set.
                    if (result.SplitResult != null)
                    {
                        // The statements and their runs are cleared together so the two lists stay
                        // index-aligned.
                        statement.Statements.Clear();
                        statementRun.GetStatements().Clear();
                        foreach (SplitTemplate item in result.SplitResult.SplitItems)
                        {
                            UploadStatement splitUpload = new UploadStatement()
                            {
                                Title = item.Title,
                                UploadQuery = item.UploadQuery,
                                SplitByValue = item.SplitByValue
                            };
                            StatementRun newChildStatementRun = splitUpload.CreateStatementRun();
                            statement.Statements.Add(splitUpload);
                            statementRun.GetStatements().Add(newChildStatementRun);

                            // Restore the status to associate it with the new child statement.
                            //Note. We DO NOT check whether the UploadStatement should really 'SkipIfNoDataOrColumn' here
                            //because we need to trigger the IDLERUNNER since we are regenerating the child statement, otherwise
                            //this will be stuck at 'Running' and 'Pending' states.
                            if (childStatus.TryGetValue(item.Title, out StatementRun newStatus))
                            {
                                newChildStatementRun.IsSkip = newStatus.IsSkip;
                                newChildStatementRun.Status = newStatus.GetStatus();
                            }

                            // store the result of the split in var so we can use
                            // it in GetVariableValue() related to [Split Column(text)] MACRO                            
                            var uploadData = item.UploadData;
                            // Rows are stored under the child's title; GetUploadData later looks
                            // them up by that same title.
                            SetUploadData(program, splitUpload, uploadData);
                        }

                        // A child frame is pushed only when the split produced children, so an
                        // empty split just succeeds.
                        if (statement.Statements.Any())
                        {
                            StackFrame childFrame = new StackFrame(statementRun, statementRun.GetStatements());
                            program.Stack.Push(childFrame);
                        }

                        // Success here means the split worked; each child upload reports its own
                        // result when its frame runs.
                        OnSuccess(statementRun);
                    }
                }
            }
            catch (Exception e)
            {
                OnError(statementRun, e);
            }
        }

        private void VisitNormalUpload(BatchRunnerLogic Program,
            UploadStatement statement, StatementRun StatementRun)
        {
            ResolveUploadResult result;
            UploadQuery uploadQuery = statement.UploadQuery;

            // Stored split rows take priority; without them the query is resolved and run, and
            // SkipIfNoData applies.
            if (GetUploadData(Program, statement, out IList<IQueryResult> uploadData))
            {
                result = Host.RunUpload(uploadQuery, uploadData);
            }
            else
            {
                result = Host.RunUpload(uploadQuery, statement.SkipIfNoData);
            }

            // Counts are summed over every log. For example, logs with 3 and 2 inserts give 5.
            int recordsInserted = result.Logs.Sum(r => r.InsertedRecords);
            int recordsUpdated = result.Logs.Sum(r => r.UpdatedRecords);
            int recordsDeleted = result.Logs.Sum(r => r.DeletedRecords);

            // set the upload status
            List<string> errorMessages = result.Logs.SelectMany(item =>
                item.ErrorMessages.SelectMany(rec => rec.Value)).ToList();
            List<string> warningMessages =
                result.Logs.SelectMany(item => item.WarningMessages.SelectMany(rec => rec.Value))
                    .ToList();

            // XXX : ideally this should be a call back to the Editor UI since it the Editor that 
            //       keeps track of the state of the statements and should do the updating
            //       but because we have a separate BatchStatementRunner (non-editor), we need
            //       to do the updating in here
            var statementStatus = StatementRun.GetStatus();
            statementStatus.UploadStatus = new UploadExecutionStatus
            {
                InsertedRecords = recordsInserted,
                UpdatedRecords = recordsUpdated,
                DeletedRecords = recordsDeleted
            };

            // Old messages are cleared first so a re-run does not add to the previous run's lists.
            statementStatus.ClearMessages();
            statementStatus.ErrorMessages.AddRange(errorMessages);
            statementStatus.WarningMessages.AddRange(warningMessages);
            statementStatus.SuccessMessage = result.GetReturnFieldValue();

            if (result.HasErrors)
            {
                // this will utlitmately call the 'Errer status message' property. 
                // so we don't need to worry ourselves here            
                OnError(StatementRun); //Error Message will be retrieved from the audit
            }
            else
            {
                OnSuccess(StatementRun);
            }
        }

        private void SetUploadData(BatchRunnerLogic Program, UploadStatement splitUpload,
            IList<IQueryResult> uploadData)
        {
            // store the result of the split in var so we can use
            // it in GetVariableValue() related to [Split Column(text)] MACRO
            Program.SetVariable(splitUpload.Title, uploadData);
        }

        private bool GetUploadData(BatchRunnerLogic Program, UploadStatement statement,
            out IList<IQueryResult> uploadData)
        {
            if (Program.TryGetVariable(
                statement.Title, // XXX : name of the data must the same as the [Upload] Statement title
                out object data))
            {
                // If the variable holds another type, this gives null but still returns true, so a
                // null list goes to RunUpload.
                uploadData = data as IList<IQueryResult>;
                return true;
            }

            uploadData = null;
            return false;
        }

        public override IBatchOperation Execute(RunStatementParameter parameter)
        {
            Statement statement = parameter.StatementRun.Statement;
            UploadStatement upload = statement as UploadStatement;

            if (upload != null)
            {
                // Errors thrown while the operation runs are recorded on the statement run instead
                // of escaping.
                return new BatchOperationDecorator(() =>
                {
                    try
                    {
                        if (upload.IsSplitByColumn)
                        {
                            VisitSplitUpload(parameter.Program, upload, parameter.StatementRun);
                        }
                        else
                        {
                            VisitNormalUpload(parameter.Program, upload, parameter.StatementRun);
                        }
                    }
                    catch (Exception e)
                    {
                        OnError(parameter.StatementRun, e);
                    }
                });
            }

            // Reached only when the run's statement is not an UploadStatement.
            throw new Exception("Expected UploadStatement but was '" + statement.GetType().Name + "'");
        }
    }
}
