/*
 * Service-side error handler that packs ordinary exceptions into faults that
 * ExtendedClientMessageInspector can turn back into exceptions; FaultExceptions pass through WCF's
 * default handling.
 */
using System;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.Runtime.Serialization;

namespace TalleRia.InterActive.Internal
{
    public class ExtendedServiceErrorHandler : IErrorHandler
    {
        bool IErrorHandler.HandleError(Exception error)
        {
            if (error is FaultException)
            {
                return false;
            }
            return true;
        }
        void IErrorHandler.ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            if (!(error is FaultException))
            {
                FaultCode faultCode = new FaultCode("Sender");
                FaultReason reason = new FaultReason(error.Message);
                // The exception itself becomes the fault detail, serialized with
                // NetDataContractSerializer so that its type information travels with it.
                MessageFault messageFault = MessageFault.CreateFault(faultCode, reason, error, new NetDataContractSerializer());
                fault = Message.CreateMessage(version, messageFault, null);
            }
        }
    }
} 
