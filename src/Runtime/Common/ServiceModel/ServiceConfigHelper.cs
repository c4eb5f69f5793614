/*
 * Builds the WCF binding used by the runtime's services.
 */
using System.ServiceModel.Channels;
using System.Text;
using VALRELIO.Runtime.Messaging.Core.Instruments.Rpc.ServiceModel;

namespace VALRELIO.Runtime.Common.ServiceModel
{
    public static class ServiceConfigHelper
    {
        /// <summary>
        /// SOAP 1.1 text over HTTP, or HTTPS for ServiceMode.Https, taking messages of any size.
        /// </summary>
        public static Binding GetCustomBinding(ServiceMode mode)
        {
            var encoding = new TextMessageEncodingBindingElement(MessageVersion.Soap11, Encoding.UTF8);
            // Raised to int.MaxValue along with the transport limits, so the default quotas do not
            // reject large messages, such as the byte-array bodies the binary formatter produces.
            encoding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            encoding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            // Any mode other than Https gives plain HTTP.
            HttpTransportBindingElement transport = mode == ServiceMode.Https
                ? new HttpsTransportBindingElement()
                : new HttpTransportBindingElement();
            transport.MaxReceivedMessageSize = int.MaxValue;
            transport.MaxBufferSize = int.MaxValue;
            return new CustomBinding(encoding, transport);
        }
    }
}
