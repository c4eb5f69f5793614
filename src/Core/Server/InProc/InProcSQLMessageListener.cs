/*
 * Listens on a local queue opened through SQLMessageQueue.Open and keeps the reply queue per
 * thread.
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
    internal class InProcSQLMessageListener : InProcMessageListener
    {
        /// <summary>
        /// Being ThreadStatic, this field is separate for each thread and separate from the memory
        /// listener's field, so replies go to the queue of the last message received on the same
        /// thread.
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
            return SQLMessageQueue.Open(key);
        }
    }
}
