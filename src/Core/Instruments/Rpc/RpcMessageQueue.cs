/*
 * Routes a named queue between hosts. Open keeps one instance per key in a process-wide dictionary
 * and opens its provider only once. It opens the provider for listening when the key names this
 * host, and for sending otherwise. On a local queue, Send puts the message into an in-process
 * queue named with the "$Private@" prefix, and every queue's receive calls read that same
 * in-process queue. On a remote queue, Send wraps the message as an RpcProxyMessage and puts it on
 * the engine queue; SendRpcMessage hands such a wrapper to the provider.
 */
using System;
using System.Collections.Concurrent;

using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Messaging.Core.Instruments.InProc;
using VALRELIO.Runtime.Messaging.Core.Kernel;

namespace VALRELIO.Runtime.Messaging.Core.Instruments.Rpc
{
    /// <summary>
    /// 远程消息队列。本机（"."）的队列由WCF服务接收其他主机发来的消息，消息保存在本地队列
    /// "$Private@队列名"中；其他主机的队列通过引擎自己的队列和代理通道（ProxySink）转发。
    /// </summary>
    internal class RpcMessageQueue : VALRELIOMessageQueue
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<RpcMessageQueue>();

        private const string LocalQueuePrefix = "$Private@";

        private const string ReplyQueueSuffix = "_reply";

        /// <summary>
        /// Keyed by queue key. Only Open fills it, under a lock on the dictionary itself, and
        /// nothing here removes entries.
        /// </summary>
        private static readonly ConcurrentDictionary<RemoteQueueKey2, RpcMessageQueue> _queueCache =
            new ConcurrentDictionary<RemoteQueueKey2, RpcMessageQueue>();

        private readonly PersistentMode _persistentMode;

        private readonly IRpcMessageQueueProvider _provider;

        /// <summary>
        /// Private, so instances come only from Open. The provider is created for the key here but
        /// not opened.
        /// </summary>
        private RpcMessageQueue(RemoteQueueKey2 key, PersistentMode mode) : base(key)
        {
            _persistentMode = mode;
            _provider = RpcMessageQueueProviderFactory.CreateProvider(key);
        }

        public new RemoteQueueKey2 Key
        {
            get { return (RemoteQueueKey2)base.Key; }
        }

        public string QueueName
        {
            get { return Key.QueueName; }
        }

        internal bool IsLocal
        {
            get { return Key.HostName == RemoteQueueKey.LocalHostName; }
        }

        internal override PersistentMode PersistentMode
        {
            get { return _persistentMode; }
        }

        /// <summary>
        /// 每个进程中一个键只对应一个队列：本机队列开启WCF服务，远程队列准备好发送通道。
        /// </summary>
        internal static RpcMessageQueue Open(RemoteQueueKey2 key, PersistentMode mode)
        {
            RpcMessageQueue queue;
            // Fast path without the lock. A queue reaches the cache only after its provider has
            // opened.
            if (_queueCache.TryGetValue(key, out queue))
            {
                return queue;
            }
            lock (_queueCache)
            {
                // Checked again under the lock so that two callers racing on a new key do not both
                // open a provider. The mode passed by the first successful call stays; later calls
                // with another mode get that same queue.
                if (!_queueCache.TryGetValue(key, out queue))
                {
                    queue = new RpcMessageQueue(key, mode);
                    if (queue.IsLocal)
                    {
                        queue._provider.OpenForListen(key);
                    }
                    else
                    {
                        queue._provider.OpenForSend(key);
                    }
                    // Cached only after opening, so if OpenForListen or OpenForSend throws,
                    // nothing is cached and the next Open tries again.
                    _queueCache[key] = queue;
                    logger.WriteTraceLog(LogLevel.Detail, m => m("成功打开队列[{0}]", key));
                }
            }
            return queue;
        }

        /// <summary>
        /// 保存本队列消息的本地队列
        /// </summary>
        internal InProcMessageQueue GetLocalQueue()
        {
            return GetLocalQueue(QueueName);
        }

        /// <summary>
        /// 引擎自己的队列：应答队列"名称_reply"属于发送者，其引擎的队列是"名称"。
        /// </summary>
        private InProcMessageQueue GetEngineQueue()
        {
            // Example: "orders_reply" and "orders" both give the local queue "$Private@orders", so
            // replies travel through the sender's own engine queue.
            return GetLocalQueue(QueueName.EndsWith(ReplyQueueSuffix)
                ? QueueName.Substring(0, QueueName.Length - ReplyQueueSuffix.Length)
                : QueueName);
        }

        private InProcMessageQueue GetLocalQueue(string queueName)
        {
            // The name must match the one RpcMessageQueueService builds for incoming messages, so
            // that messages the WCF service enqueues for this queue are the ones Receive reads.
            return _provider.GetLocalSendQueue(new LocalQueueKey(LocalQueuePrefix + queueName));
        }

        public override void Send(VALRELIOMessage valrelioMessage)
        {
            // A queue on this host needs no transport: the message goes straight into its local
            // queue.
            if (IsLocal)
            {
                GetLocalQueue().Send(valrelioMessage);
                return;
            }
            // ResponseQueue is null when the message's response queue is not an RpcMessageQueue,
            // since as yields null.
            var proxyMessage = new RpcProxyMessage
            {
                Body = (Message)valrelioMessage.Body,
                SendQueue = this,
                ResponseQueue = valrelioMessage.GetResponseQueue() as RpcMessageQueue,
                SendTime = valrelioMessage.SendTime,
                TimeToReachQueue = valrelioMessage.TimeToReachQueue,
                TimeToBeReceived = valrelioMessage.TimeToBeReceived
            };
            // The wrapper also gets the original time limits, so it expires from the engine queue
            // on the same terms as the message it carries.
            GetEngineQueue().Send(new VALRELIOMessage(proxyMessage)
            {
                TimeToReachQueue = valrelioMessage.TimeToReachQueue,
                TimeToBeReceived = valrelioMessage.TimeToBeReceived
            });
        }

        /// <summary>
        /// 通过WCF把代理消息送到远程队列
        /// </summary>
        internal void SendRpcMessage(RpcProxyMessage proxyMessage)
        {
            _provider.Send(proxyMessage);
        }

        /// <summary>
        /// Receiving always reads the local queue, whether the key is local or remote.
        /// </summary>
        public override VALRELIOMessage Receive()
        {
            return GetLocalQueue().Receive();
        }

        public override IAsyncResult BeginReceive(TimeSpan timeout, object asyncState, AsyncCallback callback)
        {
            return GetLocalQueue().BeginReceive(timeout, asyncState, callback);
        }

        public override VALRELIOMessage EndReceive(IAsyncResult ar)
        {
            return GetLocalQueue().EndReceive(ar);
        }
    }
}
