/*
 * Declares one WCF operation that returns the data platform and takes no session id.
 */
using RalsaZo.Atlas.Common.PCL;
using System.ServiceModel;

namespace RalsaZo.Atlas.Contracts.Contract
{
    [ServiceContract]
    public interface ICommonServerService
    {
        [OperationContract]
        DataPlatform GetDataPlatform();
    }
}
