/*
 * Listens on an in-memory local queue and keeps the reply queue per thread.
 */
using VALRELIO.Runtime.Messaging.Core.Instruments;
using VALRELIO.Runtime.Messaging.Core.Instruments.InProc;
using VALRELIO.Runtime.Messaging.Core.Instruments.Rpc;
using VALRELIO.Runtime.Messaging.Core.Server.Rpc;
using System;
using System.Collections.Concurrent;
using System.Messaging;

namespace VALRELIO.Runtime.Messaging.Core.Server.InProc
{
    internal class InProcMemoryMessageListener : InProcMessageListener
    {

        /// <summary>
        /// ThreadStatic gives each thread its own reply queue, shared by all instances of this
        /// class on that thread, so a reply must be sent on the thread that received the message.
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
        protected sealed override VALRELIOMessageQueue GetMessageQueue(LocalQueueKey key)
        {
            return MemoryMessageQueue.Open(key);
        }
    }
}
