/*
 * Binds the RPC message listener to SQL-persisted queues. Each thread keeps its own reply queue,
 * and queue lookups always use SQL persistence mode. InitRpcService replaces the static factories
 * on RpcMessageQueueService so that response queues and local send queues are both opened
 * SQL-backed.
 */
using System;
using VALRELIO.Runtime.Messaging.Core.Instruments;
using VALRELIO.Runtime.Messaging.Core.Instruments.Rpc;
using VALRELIO.Runtime.Messaging.Core.Instruments.Rpc.ServiceModel;
using VALRELIO.Runtime.Messaging.Core.Instruments.InProc;
using VALRELIO.Runtime.Core;

namespace VALRELIO.Runtime.Messaging.Core.Server.Rpc
{
    internal class RpcSQLMessageListener : RpcMessageListener
    {
        /// <summary>
        /// ThreadStatic gives every thread its own copy, starting as null on each thread, so a
        /// reply queue set on one thread is never seen by another.
        /// </summary>
        [ThreadStatic]
        private static VALRELIOMessageQueue _replyMessageQueue;
        protected override VALRELIOMessageQueue ResponseQueue
        {
            get { return RpcSQLMessageListener._replyMessageQueue; }
            set { RpcSQLMessageListener._replyMessageQueue = value; }
        }

        protected sealed override RpcMessageQueue GetMessageQueue(RemoteQueueKey2 key)
        {
            RpcMessageQueue result = GetMessageQueue(key, PersistentMode.SQL);
            return result;
        }

        protected override void InitRpcService()
        {
            RpcMessageQueueService._getRpcResponseQueueInstance =
                remoteQueueKey => RpcMessageQueue.Open(remoteQueueKey, PersistentMode.SQL);
            RpcMessageQueueService._getLocalSendQueueInstance =
                localQueueKey => SQLMessageQueue.Open(localQueueKey);
        }
    }
}
