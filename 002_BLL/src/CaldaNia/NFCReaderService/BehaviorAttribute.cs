/*
 * Registers a message inspector on each endpoint it is applied to as an endpoint behavior, passing
 * that endpoint to a new myCorsService.MessageInspector added to the dispatch runtime. The class
 * also implements the operation behavior interface, but every operation hook and every other
 * endpoint hook is empty.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Web;

namespace CaldaNia.NFCReaderService
{
    public class BehaviorAttribute : Attribute, IEndpointBehavior, IOperationBehavior
    {
        public void Validate(ServiceEndpoint endpoint) { }
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            // A new inspector is created on each dispatcher this runs for, so two endpoints get
            // two separate inspectors.
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(new myCorsService.MessageInspector(endpoint));
        }
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }

        public void Validate(OperationDescription operationDescription) { }
        /// <summary>
        /// Applying the attribute to an operation alone adds no inspector, because all
        /// operation-level hooks are empty.
        /// </summary>
        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation) { }
        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation) { }
        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters) { }
    }
}
