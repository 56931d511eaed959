/*
 * Plugs a supplied IErrorHandler into a WCF service host. When added as a service behavior,
 * ApplyDispatchBehavior registers this object with every plain ChannelDispatcher, and each fault
 * or error reported there is passed straight to the wrapped handler.
 */
using System.Collections.ObjectModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System;
using System.ServiceModel;

namespace RalsaZo.Atlas.Common.CustomWCFAttributes
{
    /// <summary>
    /// Add error handling to the services.
    /// </summary>
    public class ErrorHandlerBehavior : IServiceBehavior, IErrorHandler
    {
        #region Private fields

        /// <summary>
        /// Receives every ProvideFault and HandleError call; the constructor stores it without a
        /// null check.
        /// </summary>
        private IErrorHandler _errorHandler;

        #endregion

        public ErrorHandlerBehavior(IErrorHandler errorHandler)
        {
            _errorHandler = errorHandler;
        }

        #region IServiceBehavior implementation
        /// <summary>
        /// Nothing to validate; left empty as the interface requires.
        /// </summary>
        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription,ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcherBase channelDispatcherBase in serviceHostBase.ChannelDispatchers)
            {
                // Uses an exact type comparison, so dispatchers of a type derived from
                // ChannelDispatcher are skipped.
                if (channelDispatcherBase.GetType().Equals(typeof(ChannelDispatcher)))
                {
                    ChannelDispatcher channeldispatcher = (ChannelDispatcher)channelDispatcherBase;
                    channeldispatcher.ErrorHandlers.Add(this);
                }
            }
        }
        #endregion

        #region IErrorHandler implementation

        /// <summary>
        /// The wrapped handler may replace fault through the ref parameter, and that value is what
        /// WCF sends.
        /// </summary>
        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
           _errorHandler.ProvideFault(error, version, ref fault);
        }

        public bool HandleError(Exception error)
        {
            // The wrapped handler's return value goes back to WCF unchanged.
            return _errorHandler.HandleError(error);
        }

        #endregion
    }
}
