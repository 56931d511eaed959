/*
 * Attribute that attaches a free-text Description note to code.
 */
namespace RalsaZo.Atlas.Common.PCL.Batch.Visitors
{
	using global::System;

	public class BatchStatementImplAttribute : Attribute
	{
		public string Description { get; set; }
	}
}
