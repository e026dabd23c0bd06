/*
 * Holds one WCF Message in a public, mutable field.
 */
using System.ServiceModel.Dispatcher;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;

namespace myCorsService
{
    class StateMessage
    {
        public Message Message;
    }
}
