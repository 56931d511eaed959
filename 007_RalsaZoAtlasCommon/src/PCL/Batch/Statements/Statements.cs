/*
 * Defines the serializable statement tree: an abstract Statement with a GUID id, child statements
 * and a lazily created status, a concrete UploadStatement, and a record of upload row counts. Ids
 * tie statements to runs in BuildStatementRuns. Duplicate copies a tree and gives every node in
 * the copy a new id, recording each old-to-new pair in the context. KnownType lets the serializer
 * accept an UploadStatement where a Statement is declared.
 */
using RalsaZo.Atlas.Common.PCL.Batch.Visitors;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.Batch.Statements
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    [KnownType(typeof(UploadStatement))]
    [BatchStatementImpl(Description = "Need to add KnownType for each Statement type")]
    public abstract class Statement : IStatement
    {
        [DataMember]
        public string Id { get; set; } = NewId();

        private static string NewId()
        {
            // Format N gives 32 hex digits with no hyphens.
            return Guid.NewGuid()
                       .ToString("N");
        }

        public string GetId()
        {
            // Assigns a new id when Id is null, e.g. after deserializing data that lacks one,
            // since the property initializer does not run then.
            return Id ?? (Id = NewId());
        }

        public Statement Clone() => ObjectCopier.Clone(this);

        private List<Statement> _statements;

        [DataMember]
        public List<Statement> Statements
        {
            get { return _statements ?? (_statements = new List<Statement>()); }
            set { _statements = value; }
        }

        public IEnumerable<Statement> GetAllStatements()
        {
            List<Statement> allStatements = new List<Statement>
            {
                this
            };

            // Pre-order: each statement precedes its descendants, so A(B(C), D) gives A, B, C, D.
            allStatements.AddRange(Statements.SelectMany(statement => statement.GetAllStatements())
                                             .ToList());

            return allStatements;
        }

        private ExecutionStatus _status;

        [DataMember]
        public ExecutionStatus Status
        {
            // Lazily created, so callers never see a null status, even after deserialization
            // without one.
            get { return _status ?? (_status = new ExecutionStatus()); }
            set { _status = value; }
        }

        [BatchStatementImpl(Description = "Need to return instance for every Statement type")]
        public static Statement[] GetKnownStatementInstances()
        {
            return new Statement[] { new UploadStatement() };
        }

        private void OnDuplicate(StatementDuplicateContext context)
        {
            string oldId = GetId();
            string newId = NewId();
            // The context collects every old-to-new id pair of the tree; a repeated old id
            // overwrites its earlier entry.
            context.OldIdToNewId[oldId] = Id = newId;

            foreach (Statement statement in Statements)
            {
                statement.OnDuplicate(context);
            }

            // The hook runs after all descendants have new ids, so an override can look up any id
            // of its subtree in OldIdToNewId.
            OnAfterDuplicate(context);
        }

        protected virtual void OnAfterDuplicate(StatementDuplicateContext context)
        {
        }

        public Statement Duplicate(StatementDuplicateContext context)
        {
            Statement clone = (Statement)ObjectCopier.Clone(this);
            clone.OnDuplicate(context);
            return clone;
        }

        public StatementRun CreateStatementRun()
        {
            // The run gets its own new ExecutionStatus, separate from the statement's Status.
            return new StatementRun(this, new ExecutionStatus());
        }

        IEnumerable<IStatement> IStatement.GetStatements()
        {
            // Exposes children as IStatement for the walk in GetStatementsInScope.
            return Statements;
        }
    }

    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class UploadStatement : Statement
    {
        /// <summary>
        /// Computed from SplitByColumnFieldKey and not serialized; a null or empty key means no
        /// split.
        /// </summary>
        public bool IsSplitByColumn => !string.IsNullOrEmpty(this.SplitByColumnFieldKey);

        [DataMember]
        public string SplitByColumnFieldKey { get; set; }

        [DataMember]
        public string SplitByValue { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public UploadQuery UploadQuery { get; set; }

        [DataMember]
        public bool SkipIfNoData { get; set; }

        public UploadStatement()
        {
        }

        public UploadStatement(UploadQuery uploadQuery)
        {
            UploadQuery = uploadQuery;
        }

        public override string ToString()
        {
            return $"Upload '{Title}'";
        }
    }

    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class UploadExecutionStatus
    {
        [DataMember]
        public int DeletedRecords { get; set; }

        [DataMember]
        public int InsertedRecords { get; set; }

        [DataMember]
        public int UpdatedRecords { get; set; }
    }
}
