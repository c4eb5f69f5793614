/*
 * Receives messages either by blocking on ReceiveMessage or through the
 * BeginReceiveMessage/EndReceiveMessage pair, is configured from listener and queue settings, and
 * sends ReplyMessage replies.
 */
using System;
using VALRELIO.Runtime.Messaging.Core;
using VALRELIO.Runtime.Config.Runtime;

namespace VALRELIO.Runtime.Messaging.Core.Kernel
{
    public interface IMessageListener
    {
        Message ReceiveMessage();
        IAsyncResult BeginReceiveMessage(AsyncCallback callback);
        Message EndReceiveMessage(IAsyncResult ar);
        void LoadFromConfig(MessageListenerConfig listenerConfig, MessageQueueConfig queueConfig);
        void SendReply(ReplyMessage msg);
    }
}
