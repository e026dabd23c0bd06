using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace CorsEnabledService
{
    /// <summary>
    /// Adds Access-Control-Allow-Origin: * to the replies of the operations it was handed.
    /// </summary>
    class CorsEnabledMessageInspector : IDispatchMessageInspector
    {
        private List<string> corsEnabledOperationNames;

        public CorsEnabledMessageInspector(List<OperationDescription> corsEnabledOperations)
        {
            this.corsEnabledOperationNames = corsEnabledOperations.Select(o => o.Name).ToList();
        }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            // .NET has already picked the operation and left its name in the message; Mono picks it
            // only after the inspectors, so the endpoint's selector is asked here and the mark it
            // leaves is taken away again, or the dispatcher's own call would refuse the message.
            object operationName;
            if (!request.Properties.TryGetValue(WebHttpDispatchOperationSelector.HttpOperationNamePropertyName, out operationName))
            {
                operationName = OperationContext.Current.EndpointDispatcher.DispatchRuntime.OperationSelector.SelectOperation(ref request);
                request.Properties.Remove(WebHttpDispatchOperationSelector.HttpOperationSelectorUriMatchedPropertyName);
            }
            return corsEnabledOperationNames.Contains(operationName as string);
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            if (reply == null || !(correlationState is bool) || !(bool)correlationState)
                return;

            object property;
            HttpResponseMessageProperty httpProp;
            if (reply.Properties.TryGetValue(HttpResponseMessageProperty.Name, out property))
                httpProp = (HttpResponseMessageProperty)property;
            else
            {
                httpProp = new HttpResponseMessageProperty();
                reply.Properties.Add(HttpResponseMessageProperty.Name, httpProp);
            }
            httpProp.Headers["Access-Control-Allow-Origin"] = "*";
        }
    }
}
