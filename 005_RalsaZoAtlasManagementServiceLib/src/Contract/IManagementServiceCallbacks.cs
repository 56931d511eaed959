/*
 * Lets a client choose which notifications it receives: Subscribe takes an EventType bitmask, so
 * several kinds can be picked in one call, such as Error | Info.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace RalsaZo.Atlas.ManagementServiceLibrary.Shared.Contract
{
    /// <summary>
    /// Management service call back interface
    /// </summary>
    [ServiceContract]
    public interface IManagementServiceCallbacks
    {
        [OperationContract]
        void Subscribe(EventType mask);

        [OperationContract]
        void Unsubscribe();

        [OperationContract]
        void RaiseEvent(EventType eventToRaise, List<object> arguments);
    }

}
