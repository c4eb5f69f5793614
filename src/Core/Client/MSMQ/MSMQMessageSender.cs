/*
 * Sends through System.Messaging queues addressed by host name and path. Queue names get a
 * Private$\ prefix, keys pair host and name, and each key opens a MessageQueue using
 * BinaryMessageFormatter, wrapped in MSMQTransportQueue. Port overloads ignore the port and go
 * through the host-name paths of the base class.
 */
using System;
using System.Messaging;
using VALRELIO.Runtime.Messaging.Core.Instruments;

namespace VALRELIO.Runtime.Messaging.Core.Client.MSMQ
{
    /// <summary>
    /// 微软消息队列消息发送者
    /// </summary>
    public class MSMQMessageSender : AbstractMessageSender
    {
        public MSMQMessageSender()
            : base()
        { }
        
        protected override QueueKey CreateQueueKey(string hostName, string queueName)
        {
            return new RemoteQueueKey(hostName, queueName);
        }

        protected override string GetRealQueueName(string queueName)
        {
            string path = queueName;
            // Turns the name into a private-queue path; e.g. "orders" becomes Private$\orders, and
            // the reply queue becomes Private$\orders_reply.
            string ret = @"Private$\" + path; 
            return ret;
        }

        protected override ITransportQueue CreateTransportQueue(QueueKey key)
        {
            // Exact type check: only a RemoteQueueKey, not a subclass, is accepted.
            if (key.GetType() != typeof(RemoteQueueKey))
            {
                throw new NotSupportedException();
            }
            RemoteQueueKey remoteKey = (RemoteQueueKey)key;

            //寻址方式采用name path,可业评估是否同时允许format name client addressing和 direct os addressing的方式.
            string path = remoteKey.HostName + @"\" + remoteKey.QueueName;
            // With the default host the path is .\Private$\orders, the System.Messaging form for a
            // private queue on the local machine.
            var queue = new MessageQueue(path)
            {
                Formatter = new System.Messaging.BinaryMessageFormatter()
            };
            return new MSMQTransportQueue(queue, TimeToReachQueue);
        }

        protected override ReplyMessage GetReplyMessage(ITransportData transportData)
        {
            return (ReplyMessage)transportData.Message;
        }

        protected override ITransportData CreateTransportData(Message msg, ITransportQueue responseQueue)
        {
            // The reply queue must be the MSMQTransportQueue made by CreateTransportQueue; its
            // inner MessageQueue travels with the message.
            MSMQTransportQueue valrelioQueue = (MSMQTransportQueue)responseQueue;

            return new MSMQTransportData(msg, valrelioQueue.InnerQueue);
        }

        /// <summary>
        /// The port is ignored; the call waits like any synchronous host-name send.
        /// </summary>
        protected override void InnerSendMessage(Message msg, string hostName, int port)
        {
            ((Kernel.IMessageSender)this).SendMessage(msg, hostName);
        }

        protected override void InnerSendMessageAsync(Message msg, string hostName, int port)
        {
            ((Kernel.IMessageSender)this).SendMessageAsync(msg, hostName);
        }

        protected override void InnerSendMessageAsync(Message msg, string hostName, int port, Action<ReplyMessage> action)
        {
            ((Kernel.IMessageSender)this).SendMessageAsync(msg, hostName, action);
        }
    }

    /// <summary>
    /// GTP内部使用的报文数据
    /// </summary>
    class MSMQTransportData : ITransportData
    {
        private Message _message;
        /// <summary>
        /// Queue that replies should go to; left null by the single-argument constructor.
        /// </summary>
        private System.Messaging.MessageQueue _replyQueue;

        Message ITransportData.Message
        {
            get { return _message; }
        }

        public MessageQueue ReplyQueue
        {
            get { return _replyQueue; }
            set { _replyQueue = value; }
        }

        public MSMQTransportData(Message msg)
        {
            _message = msg;
        }

        public MSMQTransportData(Message msg, MessageQueue replyQueue)
        {
            _message = msg;
            _replyQueue = replyQueue;
        }
    }
}
