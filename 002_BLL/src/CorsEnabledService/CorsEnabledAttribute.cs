using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace CorsEnabledService
{
    /// <summary>
    /// Marks an operation whose replies carry Access-Control-Allow-Origin. As an operation behavior
    /// it lands in OperationDescription.Behaviors, where EnableCorsEndpointBehavior finds it; it does
    /// nothing itself.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class CorsEnabledAttribute : Attribute, IOperationBehavior
    {
        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation) { }
        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation) { }
        public void Validate(OperationDescription operationDescription) { }
    }
}
