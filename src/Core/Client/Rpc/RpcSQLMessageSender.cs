/*
 * RPC sender whose queues are opened with PersistentMode.SQL; everything else comes from
 * RpcMessageSender.
 */
using VALRELIO.Runtime.Messaging.Core.Instruments.Rpc;
using VALRELIO.Runtime.Messaging.Core.Instruments;
using VALRELIO.Runtime.Common;

namespace VALRELIO.Runtime.Messaging.Core.Client.Rpc
{
    /// <summary>
    /// RPC基础的SQL消息队列发送者类
    /// </summary>
    internal class RpcSQLMessageSender : RpcMessageSender
    {
        protected sealed override RpcMessageQueue GetMessageQueue(RemoteQueueKey2 key)
        {
            return GetMessageQueue(key, PersistentMode.SQL);
        }
    }
}
