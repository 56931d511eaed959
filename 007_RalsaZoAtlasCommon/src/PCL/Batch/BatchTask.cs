/*
 * Holds a batch of statements together with the tree of statement runs made from them. It also
 * keeps a title, instructions, metadata and a private overall status, all serialized as a data
 * contract. Run lookups walk the run tree depth-first, and the Get accessors create missing lists
 * or status on first use.
 */
namespace RalsaZo.Atlas.Common.PCL.Batch
{
	using System.Collections.Generic;

	using global::System.Linq;

	using RalsaZo.Atlas.Common.PCL.Batch.Statements;
	using RalsaZo.Atlas.Common.PCL.PresentationLayer;
	using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

	using global::System.Runtime.Serialization;

	[DataContract(Namespace = XmlNamespaces.JetUploader10, IsReference = true)]
	public class BatchTask : IQuery
	{
		public BatchTask()
		{
			
		}

		[DataMember]
		private ExecutionStatus Status { get; set; }
		
		
		public ExecutionStatus GetStatus()
		{
			// Status is private, so this is its only accessor.
			return Status ?? (Status = new ExecutionStatus());
		}
		
		private List<Statement> _statements = new List<Statement>();

		[DataMember]
		public string Instructions { get; set; }

		[DataMember]
		public MetaData MetaData { get; set; }

		[DataMember]
		public List<Statement> Statements
		{
			get
			{
				return _statements ?? (_statements = new List<Statement>());
			}
			set
			{
				_statements = value;
			}
		}
		
		public IEnumerable<Statement> GetAllStatements()
		{
			return Statements.SelectMany(statement => statement.GetAllStatements()).ToList();
		}
		
		[System.Runtime.Serialization.DataMember]
		public string Title { get; set; }

		[DataMember]
		public List<StatementRun> StatementRuns { get; set; } = new List<StatementRun>();
		
		public bool HasError()
		{
			return GetAllStatementRuns().Any(item => item.GetStatus().State == ExecutionState.Error);
		}
		
		public List<StatementRun> GetStatementRuns()
		{
			return StatementRuns ?? ( StatementRuns = new List<StatementRun>() );
		}
		
		public IEnumerable<StatementRun> GetAllStatementRuns()
		{
			// Walks the runs in pre-order: for runs A(B(C), D) it yields A, B, C, D. The walk is
			// lazy, so it reflects the tree at the time it is enumerated.
			foreach (var statementRun in GetStatementRuns().SelectMany(FlattenStatementRuns))
			{
				yield return statementRun;
			}
		}

		internal static IEnumerable<StatementRun> FlattenStatementRuns(StatementRun statementRun)
		{
			yield return statementRun;
			foreach (var s in statementRun.GetStatements().SelectMany(FlattenStatementRuns))
				yield return s;
		}

		public IEnumerable<StatementRun> GetRunsForStatement(Statement statement)
		{
			foreach (var statementRun in GetAllStatementRuns())
			{
				// Matches by id, not by reference, and one statement can have several runs.
				if (statementRun.Statement.GetId().Equals(statement.GetId()))
				{
						yield return statementRun;
				}
			}
		}
		
		public void BuildStatementRuns()
		{
			// Passes the live run list, not a copy, so any changes the call makes stay on this
			// task.
			StatementOperations.BuildStatementRuns(Statements, GetStatementRuns());
		}
	}
}
