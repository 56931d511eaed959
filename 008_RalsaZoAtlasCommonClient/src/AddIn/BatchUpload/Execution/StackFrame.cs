/*
 * Acts as a cursor over a list of statement runs copied at construction, with an optional parent
 * statement and an error flag. FetchNextStatement returns the run at NextIndex and advances it.
 * Once NextIndex reaches the count, HasNextStatement is false and fetching gives null.
 */
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Common.PCL.Batch.Statements;

namespace RalsaZo.Atlas.CommonClient.AddIn.BatchUpload.Execution
{
    public class StackFrame
    {
        public StackFrame(IEnumerable<StatementRun> statements)
        {
            Statements = statements.ToList();
        }

        public StackFrame(StatementRun parentStatement, IEnumerable<StatementRun> statements) : this(statements)
        {
            ParentStatement = parentStatement;
        }

        public int NextIndex { get; set; }

        public List<StatementRun> Statements { get; }
        public StatementRun ParentStatement { get; }
        public bool IsError { get; set; }

        public bool HasNextStatement()
        {
            return NextIndex < Statements.Count;
        }

        public bool FetchNextStatement(out StatementRun statement)
        {
            if (HasNextStatement())
            {
                statement = Statements[NextIndex];
                NextIndex++;
                return true;
            }

            statement = null;
            return false;
        }
    }
}
