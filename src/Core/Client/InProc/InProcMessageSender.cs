/*
 * Base for in-process senders: queue keys carry only the queue name, so host names are ignored,
 * and each host-and-port overload falls back to the default queue. Subclasses only choose how a
 * VALRELIOMessageQueue is opened.
 */
using System;
using VALRELIO.Runtime.Messaging.Core.Instruments;

namespace VALRELIO.Runtime.Messaging.Core.Client.InProc
{
    internal abstract class InProcMessageSender : AbstractMessageSender
    {
        protected abstract VALRELIOMessageQueue GetMessageQueue(LocalQueueKey key);
        protected sealed override ITransportQueue CreateTransportQueue(QueueKey key)
        {
            // Exact type check, so a subclass of LocalQueueKey is rejected with
            // NotSupportedException.
            if (key.GetType() != typeof(LocalQueueKey))
            {
                throw new NotSupportedException();
            }
            VALRELIOMessageQueue msgQueue = GetMessageQueue((LocalQueueKey)key);
            return new VALRELIOTransportQueue(msgQueue, TimeToReachQueue);
        }

        protected override QueueKey CreateQueueKey(string hostName, string queueName)
        {
            // hostName is dropped, so sends to "srv1" and to "srv2" reach the same local queue.
            return new LocalQueueKey(queueName);
        }

        protected sealed override ITransportData CreateTransportData(Message msg, ITransportQueue responseQueue)
        {
            // responseQueue must be the VALRELIOTransportQueue built by CreateTransportQueue, or
            // this cast throws.
            VALRELIOTransportQueue valrelioQueue = (VALRELIOTransportQueue)responseQueue;
            return new TransportData(msg, valrelioQueue.InnerQueue);
        }

        protected sealed override ReplyMessage GetReplyMessage(ITransportData transportData)
        {
            return (ReplyMessage)transportData.Message;
        }

        protected override void InnerSendMessage(Message msg, string hostName, int port)
        {
            ((Kernel.IMessageSender)this).SendMessage(msg);
        }

        protected override void InnerSendMessageAsync(Message msg, string hostName, int port)
        {
            ((Kernel.IMessageSender)this).SendMessageAsync(msg);
        }

        protected override void InnerSendMessageAsync(Message msg, string hostName, int port, Action<ReplyMessage> action)
        {
            ((Kernel.IMessageSender)this).SendMessageAsync(msg, action);
        }


    }
}
