/*
 * Wraps a mail message in a Message tagged with the MessageType mail and passes it to the injected
 * client's SendAsync, without waiting on the send.
 */
using VALRELIO.Runtime.Messaging.Core;
using VALRELIO.Runtime.Messaging.Core.Kernel;

namespace VALRELIO.Runtime.Messaging
{
    class DefaultMailSender : IMailSender
    {
        private IMessageClient _client;
        public DefaultMailSender(IMessageClient client)
        {
            this._client = client;
        }
        public void SendMailAsync(VALRELIOMailMessage mail)
        {
            Message message = new Message();
            message.MessageType = "mail";
            message.Body = mail;
            this._client.SendAsync(message);
        }
    }
}
