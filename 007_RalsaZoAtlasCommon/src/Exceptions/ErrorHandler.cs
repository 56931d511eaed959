using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace RalsaZo.Atlas.Common.Exceptions
{
    public class ErrorHandler : IErrorHandler
    {
        /// <summary>
        /// Fault exceptions that are already typed are passed on with their own action. Any other
        /// exception is wrapped as an ExceptionDetail fault, which sends only the exception's message to
        /// the client, without its stack trace or inner exceptions.
        /// </summary>
        public void ProvideFault(System.Exception error, MessageVersion version, ref Message fault)
        {
            
            if (error is FaultException<ServiceNotActivatedFault>)
            {
                var messageFault = ((FaultException<ServiceNotActivatedFault>)error).CreateMessageFault();
                fault = Message.CreateMessage(version, messageFault, ((FaultException<ServiceNotActivatedFault>)error).Action);
            }
            else if (error is FaultException<ExceptionDetail> == false)
            {
                var faultException = new FaultException<ExceptionDetail>(new ExceptionDetail(new System.Exception(error.Message)), new FaultReason(error.Message));
                var faultExceptionMessage = faultException.CreateMessageFault();
                fault = Message.CreateMessage(version, faultExceptionMessage, faultException.Action);
            }
            else
            {
                var faultExceptionMessage = ((FaultException<ExceptionDetail>)error).CreateMessageFault();
                fault = Message.CreateMessage(version, faultExceptionMessage, ((FaultException<ExceptionDetail>)error).Action);
            }

        }

        /// <summary>
        /// Returning false leaves the session and instance context to the normal error handling.
        /// </summary>
        public bool HandleError(System.Exception error)
        {
            return false;
        }
    }
}
