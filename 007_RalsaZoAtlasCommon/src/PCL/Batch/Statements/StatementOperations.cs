/*
 * Helpers over statement trees and their run trees. GetStatementsInScope walks a statement list
 * depth first to collect what comes before a target. BuildStatementRuns rebuilds a run tree so it
 * mirrors a statement tree, reusing runs whose ids still line up. TraverseStatementRunParents
 * climbs a run's Parent links. The remaining methods store or read a save output file name in an
 * ExecutionStatus data dictionary under a private key, and check that a run is non-null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaZo.Atlas.Common.PCL.Batch.Statements
{
    public static class StatementOperations
    {
        /// <summary>
        /// Returns the statements visible from the target: each of its ancestors plus every earlier
        /// sibling of the target and of those ancestors, outermost level first, matched by
        /// reference. Example: for [A, B(C, D), E], target D yields A, B, C, while target E yields
        /// A, B, because C and D are dropped with their finished level. A target that is not in the
        /// tree yields nothing. The whole walk runs on the first MoveNext.
        /// </summary>
        public static IEnumerable<T> GetStatementsInScope<T>(List<T> statements, T statement) where T : IStatement
        {
            // Holds one queue of pending siblings per open nesting level; stackStack pairs each
            // with a list of the items already passed at that same level.
            Stack<Queue<T>> queueStack = new Stack<Queue<T>>();
            queueStack.Push(new Queue<T>(statements));

            Stack<List<T>> stackStack = new Stack<List<T>>();
            stackStack.Push(new List<T>());

            while (queueStack.Any())
            {
                Queue<T> currentQueue = queueStack.Peek();
                if (!currentQueue.Any())
                {
                    // The level is finished, so its passed items are discarded as well and a
                    // completed subtree never reaches the result; once the outermost level
                    // empties, both stacks are empty.
                    queueStack.Pop();
                    stackStack.Pop();
                    continue;
                }

                T item = currentQueue.Dequeue();
                if (ReferenceEquals(item, statement))
                {
                    break;
                }

                stackStack.Peek()
                          .Add(item);

                // Children not of type T are skipped. The item was recorded before its children
                // are pushed, so an ancestor of the target stays in its own level's list.
                var itemStatements = item.GetStatements()
                                         .OfType<T>()
                                         .ToList();
                if (itemStatements.Any())
                {
                    queueStack.Push(new Queue<T>(itemStatements));
                    stackStack.Push(new List<T>());
                }
            }

            // Stack enumeration runs top to bottom, so reversing it emits the outermost level
            // first.
            foreach (List<T> list in stackStack.Reverse())
            {
                foreach (T t in list)
                {
                    yield return t;
                }
            }
        }

        /// <summary>
        /// Yields ancestors nearest first, excluding the run itself; a null run or a root run
        /// yields nothing.
        /// </summary>
        public static IEnumerable<StatementRun> TraverseStatementRunParents(StatementRun statementRun)
        {
            if (statementRun == null)
                yield break;

            StatementRun current = statementRun.Parent;
            while (current != null)
            {
                yield return current;

                current = current.Parent;
            }
        }

        /// <summary>
        /// Makes statementRuns mirror statements position by position, recursing into children. The
        /// run at the same index is reused, and repointed at the new statement object, only while
        /// ids match; after the first mismatch, every later position gets a fresh run. Example:
        /// runs for ids [a, b, c] against statements [a, x, c] keep a and create new runs for x and
        /// c. Surplus runs are dropped.
        /// </summary>
        public static void BuildStatementRuns(ICollection<Statement> statements, ICollection<StatementRun> statementRuns)
        {
            bool wasCleared = false;
            List<StatementRun> newStatementRuns = new List<StatementRun>();
            for (int index = 0; index < statements.Count; index++)
            {
                Statement statement = statements.ElementAt(index);
                StatementRun statementRun = null;
                if (!wasCleared && index < statementRuns.Count)
                {
                    statementRun = statementRuns.ElementAt(index);
                    if (statementRun.Statement.GetId() != statement.GetId())
                    {
                        statementRun = null;
                        wasCleared = true;
                    }
                    else
                    {
                        statementRun.Statement = statement;
                    }
                }

                if (statementRun == null)
                {
                    statementRun = statement.CreateStatementRun();
                }

                newStatementRuns.Add(statementRun);

                // Fresh runs start with no children, so their whole subtree is created anew.
                BuildStatementRuns(statement.Statements, statementRun.GetStatements());
            }

            // Contents are replaced only at the end, so the index lookups above still read the old
            // runs. On a NotifyCollection, Clear fires no remove callback, while each Add sets
            // Parent.
            statementRuns.Clear();
            foreach (var item in newStatementRuns)
            {
                statementRuns.Add(item);
            }
        }

        private static class ExecutionStatusDataConstantKeys
        {
            internal const string SAVESTATEMENT_OUTPUT_FILENAME = "OUTPUT_FILENAME";
        }

        public static void SetSaveStatementOutputFileName(ExecutionStatus executionStatus, string filename)
        {
            if (executionStatus == null)
                throw new Exception("executionStatus cannot be null.");

            Dictionary<string, string> d = executionStatus.GetData();
            // A null or empty name removes the entry, after which GetSaveStatementOutputFileName
            // reports false.
            if (string.IsNullOrEmpty(filename))
            {
                if (d.ContainsKey(ExecutionStatusDataConstantKeys.SAVESTATEMENT_OUTPUT_FILENAME))
                    d.Remove(ExecutionStatusDataConstantKeys.SAVESTATEMENT_OUTPUT_FILENAME);
            }
            else
            {
                d[ExecutionStatusDataConstantKeys.SAVESTATEMENT_OUTPUT_FILENAME] = filename;
            }
        }

        public static bool GetSaveStatementOutputFileName(ExecutionStatus executionStatus, out string filename)
        {
            if (executionStatus == null)
                throw new Exception("executionStatus cannot be null.");

            // filename comes back null when the key is absent.
            return executionStatus.GetData()
                                  .TryGetValue(ExecutionStatusDataConstantKeys.SAVESTATEMENT_OUTPUT_FILENAME, out filename);
        }

        public static bool CanRunStatement(StatementRun statementRun, out string error)
        {
            // Only a null run is rejected; every non-null run passes with a null error.
            if (statementRun == null)
            {
                error = "statementRun is null";
                return false;
            }

            error = null;
            return true;
        }
    }
}
