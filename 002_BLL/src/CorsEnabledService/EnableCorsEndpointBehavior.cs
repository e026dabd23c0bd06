/* This is used for enabling CORS in WCF WebHttp  */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;

namespace CorsEnabledService
{
    /// <summary>
    /// Enable CrossOrigin requests for the endpoint via this behavior.
    /// </summary>
    class EnableCorsEndpointBehavior : IEndpointBehavior
    {
        /// <summary>
        /// No binding parameters, client-side setup or validation are needed, so these hooks stay
        /// empty.
        /// </summary>
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }
        /// <summary>
        /// Runs while the service side is built and adds one CorsEnabledMessageInspector that knows
        /// which operations opted in.
        /// </summary>
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            // Keeps only the contract operations whose behaviors include a CorsEnabledAttribute;
            // the list is built once here, so an attribute added to an operation later is not
            // seen.
            List<OperationDescription> corsEnabledOperations = endpoint.Contract.Operations
                .Where(o => o.Behaviors.Find<CorsEnabledAttribute>() != null)
                .ToList();

            // The inspector is added even when no operation carries the attribute, in which case
            // it receives an empty list.
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(new CorsEnabledMessageInspector(corsEnabledOperations));
        }
        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
