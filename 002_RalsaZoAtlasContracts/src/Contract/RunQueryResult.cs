using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.Contracts.Contract
{
    /// <summary>
    /// Result of one query/formula pair of RunFormulaBatch; nothing here reads its contents.
    /// </summary>
    [DataContract(Namespace = Constants.XML_NAMESPACE)]
    public class RunQueryResult
    {
    }
}
