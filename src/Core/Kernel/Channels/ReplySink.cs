/*
 * Sends a reply for each processed message through the provider's listener. The reply's error is
 * the context's first uncleared error, and its body is whatever an earlier sink stored in
 * MessageContext.Items under the message's type.
 */
using System;

using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Logging;

namespace VALRELIO.Runtime.Messaging.Core.Kernel.Channels
{
    internal class ReplySink : MessageSink
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<MessageChannel>(); 

        private AbstractMessagingProvider _provider;

        public ReplySink(AbstractMessagingProvider provider)
        {
            this._provider = provider;
        }

        #region IMessageSink 成员

        public override void Process(Message msg)
        {
            Exception err = MessageContext.Current.Error;
            bool hasError = err != null;
            ReplyMessage reply = new ReplyMessage(msg.UniqueId, hasError, err);
            // Null when no earlier sink stored a result under this type.
            reply.Body = MessageContext.Current.Items[msg.MessageType];
            //为了方便处理，将类型设置为MessageChannel.ReplyChannelName
            reply.MessageType = MessageChannel.ReplyChannelName;
            this._provider.Engine.Listener.SendReply(reply);
        }

        #endregion
    }
}
