/*
 * RPC sender whose queues are opened with PersistentMode.Memory; everything else comes from
 * RpcMessageSender.
 */
using System;
using VALRELIO.Runtime.Messaging.Core.Instruments.Rpc;
using VALRELIO.Runtime.Messaging.Core.Instruments;

namespace VALRELIO.Runtime.Messaging.Core.Client.Rpc
{
    /// <summary>
    /// RPC基础的内存消息队列类
    /// </summary>
   internal class RpcMemoryMessageSender : RpcMessageSender
    {
        protected sealed override RpcMessageQueue GetMessageQueue(RemoteQueueKey2 key)
        {
            return GetMessageQueue(key, PersistentMode.Memory);
        }
    }
}
