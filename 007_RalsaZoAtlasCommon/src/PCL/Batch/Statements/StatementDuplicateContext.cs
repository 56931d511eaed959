/*
 * Map from old ids to new ids; it is get-only, so callers fill it but cannot replace it.
 */
namespace RalsaZo.Atlas.Common.PCL.Batch.Statements
{
  using global::System.Collections.Generic;
  using global::System.Linq;
  using global::System.Text;
  using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

  public class StatementDuplicateContext
  {
    public Dictionary<string,string> OldIdToNewId { get; }= new Dictionary<string, string>();
  }
}
