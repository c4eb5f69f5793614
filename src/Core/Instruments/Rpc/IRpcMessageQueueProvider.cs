/*
 * Opens remote queues for listening or for sending, hands out the in-process queue that serves as
 * a local send queue, and sends proxy messages either synchronously or asynchronously with a
 * callback for exceptions.
 */
using System;

using VALRELIO.Runtime.Messaging.Core.Instruments.InProc;
using VALRELIO.Runtime.Messaging.Core.Kernel;

namespace VALRELIO.Runtime.Messaging.Core.Instruments.Rpc
{
    internal interface IRpcMessageQueueProvider
    {
        void OpenForListen(RemoteQueueKey2 key);
        void OpenForSend(RemoteQueueKey2 key);
        /// <summary>
        /// 获取本地发送队列
        /// </summary>
        InProcMessageQueue GetLocalSendQueue(LocalQueueKey key);

        void Send(RpcProxyMessage proxyMessage);
        void SendAsync(RpcProxyMessage proxyMessage, Action<Exception> exceptionCallback);
    }
}
