/*
 * Configures the RPC listener for memory persistence: its own receive queue is opened in memory
 * mode, and InitRpcService points the RPC queue service's factories at memory-mode queues.
 */
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Messaging.Core.Instruments;
using VALRELIO.Runtime.Messaging.Core.Instruments.InProc;
using VALRELIO.Runtime.Messaging.Core.Instruments.Rpc;
using VALRELIO.Runtime.Messaging.Core.Instruments.Rpc.ServiceModel;
using System;

namespace VALRELIO.Runtime.Messaging.Core.Server.Rpc
{
    internal class RpcMemoryMessageListener : RpcMessageListener
    {
        /// <summary>
        /// Per-thread reply queue, set on receive and read by SendReply on the same thread.
        /// </summary>
        [ThreadStatic]
        private static VALRELIOMessageQueue _replyMessageQueue;

        protected override VALRELIOMessageQueue ResponseQueue
        {
            get
            {
                return _replyMessageQueue;
            }
            set
            {
                _replyMessageQueue = value;
            }
        }

        /// <summary>
        /// 创建发送队列
        /// </summary>
        protected sealed override RpcMessageQueue GetMessageQueue(RemoteQueueKey2 key)
        {
            var queue = GetMessageQueue(key, PersistentMode.Memory);
            return queue;
        }

        protected override void InitRpcService()
        {
            // These factories are assigned through the type name, so they are shared process-wide;
            // each call replaces them, and the last listener initialized decides them.
            RpcMessageQueueService._getRpcResponseQueueInstance = key =>
            {
                var queue = RpcMessageQueue.Open(key, PersistentMode.Memory);
                return queue;
            };

            RpcMessageQueueService._getLocalSendQueueInstance = key =>
            {
                var queue = MemoryMessageQueue.Open(key);
                return queue;
            };
        }
    }
}
