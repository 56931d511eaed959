/*
 * Immutable pair of a name and a configuration string, set once in the constructor.
 */
namespace RalsaZo.Atlas.Common.PCL.Batch.Visitors
{
	using RalsaZo.Atlas.Common.PCL.Batch.Statements;

	public class BatchStatementDescription
	{
		public string Name { get; }

		public string Configuration { get; }

		public BatchStatementDescription(string name, string configuration)
		{
			Name = name;
			Configuration = configuration;
		}
	}
}
