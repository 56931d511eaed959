using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.Contracts.Contract
{
    /// <summary>
    /// Result of one query/formula pair of RunFormulaBatch: the formula's value, or the error
    /// that stopped it.
    /// </summary>
    [DataContract(Namespace = Constants.XML_NAMESPACE)]
    public class RunQueryResult
    {
        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }
    }
}
