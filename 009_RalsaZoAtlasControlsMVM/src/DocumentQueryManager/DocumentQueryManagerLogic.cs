/*
 * Declares a cleanup operation that takes a document query manager and a string predicate.
 */
using System;

namespace RalsaZo.Atlas.Controls.MVM.DocumentQueryManager
{
	public class DocumentQueryManagerLogic
	{
		public void RemoveUnusedQueries(IDocumentQueryManager document, Predicate<string> isContentExist)
		{
		}
	}
}
