/*
 * Implements receiving and replying on top of one queue set by SetMessageQueue. Each receive
 * unwraps the transport message's body into a Message and records that message's response queue in
 * ResponseQueue, which the subclasses shown keep per thread. SendReply then sends to whatever
 * queue was recorded on the calling thread.
 */
using VALRELIO.Runtime.Messaging.Core.Instruments;
using VALRELIO.Runtime.Messaging.Core.Instruments.InProc;
using System;
using System.Messaging;
using VALRELIO.Runtime.Messaging.Core.Instruments.Rpc;
using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Runtime.Common.Logging;

namespace VALRELIO.Runtime.Messaging.Core.Server
{
    internal abstract class VALRELIOMessageListener : AbstractMessageListener
    {
        private VALRELIOMessageQueue _messageQueue;

        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<VALRELIOMessageListener>();

        /// <summary>
        /// 相应队列
        /// </summary>
        protected abstract VALRELIOMessageQueue ResponseQueue { get; set; }

        /// <summary>
        /// 设置消息队列
        /// </summary>
        protected void SetMessageQueue(VALRELIOMessageQueue queue)
        {
            _messageQueue = queue;
        }

        /// <summary>
        /// 开始接受一个消息
        /// </summary>
        public sealed override IAsyncResult BeginReceiveMessage(AsyncCallback callback)
        {
            // InfiniteTimeout makes the receive wait until a message arrives; no state object is
            // passed.
            return _messageQueue.BeginReceive(MessageQueue.InfiniteTimeout, null, callback);
        }

        /// <summary>
        /// 结束接收
        /// </summary>
        public sealed override Message EndReceiveMessage(IAsyncResult ar)
        {
            VALRELIOMessage msg = _messageQueue.EndReceive(ar);
            // The result is null when the body is not a Message.
            Message actualMsg = msg.Body as Message;

            VALRELIOMessageQueue responseQueue = msg.GetResponseQueue();
            // Clearing the queue when there is none stops a later SendReply on this thread from
            // replying to an earlier message's sender.
            if (responseQueue != null)
            {
                ResponseQueue = responseQueue;
            }
            else
            {
                ResponseQueue = null;
            }
            return actualMsg;
        }

        /// <summary>
        /// 发送响应消息
        /// </summary>
        /// <param name="msg">消息</param>
        public sealed override void SendReply(ReplyMessage msg)
        {
            var queue = ResponseQueue;
            // Without a recorded response queue, the reply is dropped silently.
            if (queue != null)
            {
                VALRELIOMessage target = new VALRELIOMessage(msg);
                queue.Send(target);                          
            }
        }

        /// <summary>
        /// Like EndReceiveMessage, this blocking receive sets ResponseQueue for this thread's reply.
        /// </summary>
        public sealed override Message ReceiveMessage()
        {
            VALRELIOMessage valrelioMessage = _messageQueue.Receive();
            ResponseQueue = valrelioMessage.GetResponseQueue();
            return valrelioMessage.Body as Message;
        }
    }
}
