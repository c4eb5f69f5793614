/*
 * Defines the listener contract for receiving messages and sending replies, and maps each message
 * queue type to the concrete listener class that handles it. The map is filled once in the static
 * constructor. GetListener creates a new listener of the mapped class on each call. For the
 * listeners shown, LoadFromConfig opens the queue that receiving needs, so it must run first.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Runtime.Messaging.Core.Kernel;
using VALRELIO.Runtime.Messaging.Core.Server.InProc;
using VALRELIO.Runtime.Messaging.Core.Server.MSMQ;
using VALRELIO.Runtime.Messaging.Core.Server.Rpc;
using System.Collections.Concurrent;
using VALRELIO.Runtime.Config.Runtime;

namespace VALRELIO.Runtime.Messaging.Core.Server
{
    public abstract class AbstractMessageListener : IMessageListener
    {
        private static Dictionary<MessageQueueType,Type> _sendTypeCache;

        public abstract void LoadFromConfig(MessageListenerConfig listenerConfig,MessageQueueConfig queueConfig);

        internal static IMessageListener GetListener(MessageQueueType queueType)
        {
            // An unmapped queue type throws KeyNotFoundException; the five mapped types are the
            // ones added in the static constructor.
            Type type = _sendTypeCache[queueType];
            // Each call builds a fresh instance through the class's parameterless constructor.
            return (IMessageListener)Activator.CreateInstance(type);
        }

        static AbstractMessageListener()
        {
            _sendTypeCache = new Dictionary<MessageQueueType, Type>();
            _sendTypeCache.Add(MessageQueueType.RpcSQLQueue, typeof(RpcSQLMessageListener));
            _sendTypeCache.Add(MessageQueueType.RpcMemoryQueue, typeof(RpcMemoryMessageListener));
            _sendTypeCache.Add(MessageQueueType.InProcSQLQueue, typeof(InProcSQLMessageListener));
            _sendTypeCache.Add(MessageQueueType.InProcMemoryQueue, typeof(InProcMemoryMessageListener));
            _sendTypeCache.Add(MessageQueueType.MSMQQueue, typeof(MSMQMessageListener));
        }

        /// <summary>
        /// 开始接受一个消息
        /// </summary>
        public abstract IAsyncResult BeginReceiveMessage(AsyncCallback callback);

        /// <summary>
        /// 结束接受
        /// </summary>
        public abstract Message EndReceiveMessage(IAsyncResult ar);

        /// <summary>
        /// 接收消息
        /// </summary>
        public abstract Message ReceiveMessage();

        /// <summary>
        /// 发送响应消息
        /// </summary>
        public abstract void SendReply(ReplyMessage msg);
    }
}
