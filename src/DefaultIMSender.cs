/*
 * Turns each kind of IM body into a transport Message and sends it through the injected client.
 * Every method builds a fresh Message, sets a constant MessageType tag (im, imPopup, imCountChange
 * or imCancelMsg) naming the body kind and stores the body object as is. It then calls SendAsync
 * without awaiting or checking any result, so the methods do not wait on the send.
 */
using VALRELIO.Runtime.Messaging.Core;
using VALRELIO.Runtime.Messaging.Core.Kernel;

namespace VALRELIO.Runtime.Messaging
{
    class DefaultIMSender : IIMSender
    {
        /// <summary>
        /// Shared by all four methods; set once in the constructor and never replaced.
        /// </summary>
        private IMessageClient _client;

        internal DefaultIMSender(IMessageClient client)
        {
            this._client = client;
        }
        public void SendIMMessageAsync(GTPIMMessage im)
        {
            Message message = new Message();
            message.MessageType = "im";
            message.Body = im;
            this._client.SendAsync(message);
        }

        public void SendIMPopupMessageAsync(GTPIMPopupMessage imPopup)
        {
            Message message = new Message();
            message.MessageType = "imPopup";
            message.Body = imPopup;
            this._client.SendAsync(message);
        }
        public void SendIMCountChangeMessageAsync(GTPIMCountChangeMessage countChange)
        {
            Message message = new Message();
            message.MessageType = "imCountChange";
            message.Body = countChange;
            this._client.SendAsync(message);
        }

        public void SendIMCancelMsgAsync(GTPIMCancelMessage cancelMsg)
        {
            Message message = new Message();
            message.MessageType = "imCancelMsg";
            message.Body = cancelMsg;
            this._client.SendAsync(message);
        }
    }
}
