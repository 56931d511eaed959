using System;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace RalsaZo.Atlas.Common.CustomWCFAttributes
{
    /// <summary>
    /// Contains methods to apply behaviors to DataContractSerializer
    /// </summary>
    public static class DataContractSerializerBehavior
    {
        /// <summary>
        /// Increases the maximum number of items in object graph to Int32.MaxValue. The aim is to resolve exceptions like:
        ///     * Maximum number of items that can be serialized or deserialized in an object graph is '65536'.
        ///     * Maximum number of items that can be serialized or deserialized in an object graph is '4011596'.
        /// for every contract operation of ChannelFactory's endpoint.
        /// </summary>
        /// <param name="channelFactory">Channel Factory for which this behavior will be applied</param>
        public static void ApplyMaxItemsInObjectGraphBehavior(ChannelFactory channelFactory)
        {
            // Only the contract operations of this one endpoint are changed. Call this before the
            // factory opens, because behaviours are read at that point.
            foreach (OperationDescription operationDescription in channelFactory.Endpoint.Contract.Operations)
            {
                ApplyMaxItemsInObjectGraphBehavior(operationDescription);
            }
        }

        /// <summary>
        /// Increases the maximum number of items in object graph to Int32.MaxValue. The aim is to resolve exceptions like:
        ///     * Maximum number of items that can be serialized or deserialized in an object graph is '65536'.
        ///     * Maximum number of items that can be serialized or deserialized in an object graph is '4011596'.
        /// for every contract operation of ServiceDescription's endpoint.
        /// </summary>
        /// <param name="serviceDescription">Service description for which this behavior will be applied</param>
        public static void ApplyMaxItemsInObjectGraphBehavior(ServiceDescription serviceDescription)
        {
            // Covers every endpoint the service exposes. Operations shared between endpoints are
            // simply set again.
            foreach (ServiceEndpoint endpoint in serviceDescription.Endpoints)
            {
                foreach (OperationDescription operationDescription in endpoint.Contract.Operations)
                {
                    ApplyMaxItemsInObjectGraphBehavior(operationDescription);
                }
            }
        }

        private static void ApplyMaxItemsInObjectGraphBehavior(OperationDescription operation)
        {
            // Operations that use a different serializer have no such behaviour and are left as
            // they are.
            DataContractSerializerOperationBehavior dcsOperationBehavior = operation.Behaviors.Find<DataContractSerializerOperationBehavior>() as DataContractSerializerOperationBehavior;
            if (dcsOperationBehavior != null)
            {
                dcsOperationBehavior.MaxItemsInObjectGraph = Int32.MaxValue;
            }
        }
    }
}
