/*
 * Opens the RPC receive queue for a listener. It chooses a port, builds a remote queue key from
 * that port and the configured queue name, opens the queue through the subclass hook and installs
 * it. It then lets the subclass set up its RPC service.
 */
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Runtime.Messaging.Core.Instruments;
using VALRELIO.Runtime.Messaging.Core.Instruments.Rpc;
using System;

namespace VALRELIO.Runtime.Messaging.Core.Server.Rpc
{
    internal abstract class RpcMessageListener : VALRELIOMessageListener
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<RpcMessageListener>();

        private int _port;
        
        private Boolean _useAlonePort;

        protected abstract RpcMessageQueue GetMessageQueue(RemoteQueueKey2 key);

        protected abstract void InitRpcService();

        public override void LoadFromConfig(MessageListenerConfig listenerConfig, MessageQueueConfig queueConfig)
        {
            // _port is assigned, and read, only when the queue uses its own port.
            _useAlonePort = queueConfig.UseAlonePort;
            if (_useAlonePort)
            {
                _port = queueConfig.AlonePort;
            }

            var properties = listenerConfig.Properties;
            var queueName = queueConfig.QueueName;
            var port = GetMessageQueuePort();
            var queueKey = new RemoteQueueKey2(port,queueName);
            var queue = GetMessageQueue(queueKey);
            this.SetMessageQueue(queue);
            this.InitRpcService();

            logger.WriteTraceLog(LogLevel.Info, m => m("成功打开接收消息队列【{0}】", queueKey.QueueName));
        }

        private int GetMessageQueuePort()
        {
            // Example: UseAlonePort with AlonePort 8080 gives 8080; otherwise a web host uses
            // ServerPort and any other host uses the fixed 9527.
            var port = _useAlonePort ? _port : (VALRELIOApplicationManager.IsWebHost ? VALRELIOApplicationManager.ServerPort : 9527);
            return port;
        }

        /// <summary>
        /// Shared helper that subclasses call with their chosen persistent mode.
        /// </summary>
        protected RpcMessageQueue GetMessageQueue(RemoteQueueKey2 key, PersistentMode mode)
        {
            return RpcMessageQueue.Open(key, mode);
        }
    }
}
