using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace myCorsService
{
    /// <summary>
    /// Answers the browser's CORS preflight (OPTIONS) with 200 and the allowed origin, methods and
    /// headers; every other request passes untouched.
    /// </summary>
    class MessageInspector : IDispatchMessageInspector
    {
        private ServiceEndpoint _serviceEndpoint;

        public MessageInspector(ServiceEndpoint serviceEndpoint)
        {
            _serviceEndpoint = serviceEndpoint;
        }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            object property;
            if (!request.Properties.TryGetValue(HttpRequestMessageProperty.Name, out property)
                || ((HttpRequestMessageProperty)property).Method != "OPTIONS")
                return null;

            // The preflight is answered in BeforeSendReply, which runs only after an operation has
            // run: the request is swapped for an empty call of the echo, so that the operation the
            // preflight names does not run (Mono picks it by the URI alone, whatever the method).
            var state = new StateMessage() { Message = Message.CreateMessage(request.Version, null) };
            request = Message.CreateMessage(request.Version, null);
            request.Headers.To = new Uri(_serviceEndpoint.Address.Uri.ToString().TrimEnd('/') + "/EchoWithPost");
            return state;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            var state = correlationState as StateMessage;
            if (state == null)
                return;

            reply = state.Message;
            var httpProp = new HttpResponseMessageProperty() { StatusCode = HttpStatusCode.OK };
            httpProp.Headers["Access-Control-Allow-Origin"] = "*";
            httpProp.Headers.Add("Access-Control-Allow-Methods", "POST, GET, OPTIONS");
            httpProp.Headers.Add("Access-Control-Allow-Headers", "Content-Type, Accept, Authorization, X-Requested-With");
            reply.Properties[HttpResponseMessageProperty.Name] = httpProp;
        }
    }
}
