/*
 * Sends a short message by wrapping it in a Message of type sm and posting it asynchronously
 * through a client that is created from the messaging provider on every call.
 */
using VALRELIO.Runtime.Messaging.Core;
using VALRELIO.Runtime.Messaging.Core.Kernel;

namespace VALRELIO.Runtime.Messaging {
    
    internal class DefaultSMSender : ISMSender {

        private IMessageClient _client;

        internal DefaultSMSender(IMessageClient client) {
            this._client = client;
        }
        public void SendSMMessageAsync(GTPSMMessage sm) {
            var provider = MessagingProviderManager.GetProvider("messaging");
            var client = provider.CreateClient();
            var request = new Message {
                MessageType = "sm",
                Body = sm
            };
            client.SendAsync(request);
        }
    }
}
