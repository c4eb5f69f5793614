/*
 * Receives messages from a private queue on the local machine through System.Messaging with binary
 * formatting, and sends replies to the queue named by each received message. LoadFromConfig must
 * run first, because it opens the queue that every other member uses. Each receive stores the
 * sender's response queue in a thread-static slot, and SendReply reads that slot, so a reply
 * reaches the right sender only when it is sent on the thread that received the request.
 */
using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Runtime.Messaging.Core;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using VALRELIO.Runtime.Common.Logging;

namespace VALRELIO.Runtime.Messaging.Core.Server.MSMQ {
    class MSMQMessageListener : AbstractMessageListener {

        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<MSMQMessageListener>();

        private System.Messaging.MessageQueue _messageQueue;
        [ThreadStatic]
        private static System.Messaging.MessageQueue _replyMessageQueue;

        public sealed override void LoadFromConfig(MessageListenerConfig listenerConfig, MessageQueueConfig queueConfig) {
            //{DNS or machineName}\private$\queueName
            var queueName = queueConfig.QueueName;
            var relativePath = "Private$\\" + queueName;

            _messageQueue = GetMessageQueue(relativePath);
            logger.WriteTraceLog(LogLevel.Info, m => m("成功打开接收消息队列【{0}】", relativePath));
        }

        /// <summary>
        /// 获取队列。
        /// </summary>
        /// <param name="relativePath">{DNS or machineName}\private$\queueName</param>
        /// <returns></returns>
        private System.Messaging.MessageQueue GetMessageQueue(string relativePath) {
            // The leading dot addresses the local machine, so a queue named orders opens
            // .\Private$\orders.
            var path = ".\\" + relativePath;
            return new System.Messaging.MessageQueue(path) {
                Formatter = new System.Messaging.BinaryMessageFormatter()
            };
        }

        public sealed override IAsyncResult BeginReceiveMessage(AsyncCallback callback) {
            // There is no timeout, so the callback fires only when a message arrives, and it must
            // pass the returned result to EndReceiveMessage.
            return _messageQueue.BeginReceive(System.Messaging.MessageQueue.InfiniteTimeout, null, callback);
        }

        public sealed override Message EndReceiveMessage(IAsyncResult ar) {
            var msmqMsg = _messageQueue.EndReceive(ar);

            // A body that is not a Message yields null rather than an exception.
            var msg = msmqMsg.Body as Message;
            if(msmqMsg.ResponseQueue != null) {
                ReplyMessageQueue = msmqMsg.ResponseQueue;
            } else {
                // The slot is cleared here so that a later SendReply on this thread does not
                // answer an earlier message's sender.
                ReplyMessageQueue = null;
            }
            return msg;
        }

        protected System.Messaging.MessageQueue ReplyMessageQueue {
            get { return _replyMessageQueue; }
            set { _replyMessageQueue = value; }
        }

        public sealed override void SendReply(ReplyMessage msg) {
            var queue = ReplyMessageQueue;
            // When the received message named no response queue, the reply is silently dropped.
            if (queue != null) {
                logger.WriteTraceLog(LogLevel.Debug, string.Format("开始处理reply数据,path为{0}", queue.Path));
                // The reply queue takes the receive queue's binary formatter, so the sender reads
                // the reply in the same format.
                queue.Formatter = _messageQueue.Formatter;
                var replyMsg = new System.Messaging.Message(msg) { Formatter = queue.Formatter };
                queue.Send(replyMsg);
            }
        }

        public sealed override Message ReceiveMessage() {
            var msmqMsg = _messageQueue.Receive();
            // This call blocks until a message arrives, and like EndReceiveMessage it records this
            // thread's reply target, which is null when none was set.
            ReplyMessageQueue = msmqMsg.ResponseQueue;
            return msmqMsg.Body as Message;
        }
    }
}
