/*
 * Base for RPC senders: keys pair a host, a port and the queue name, and each key opens an
 * RpcMessageQueue wrapped in VALRELIOTransportQueue. LoadFromConfig records the port settings
 * before the base class builds its keys, and the host-and-port overloads build keys from the
 * caller's values directly, bypassing port selection and loopback folding.
 */
using System;
using VALRELIO.Runtime.Messaging.Core.Instruments;
using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Runtime.Messaging.Core.Instruments.Rpc;
using System.Net;
using VALRELIO.Runtime.Messaging.Core.Kernel;
using VALRELIO.Runtime.Common;

namespace VALRELIO.Runtime.Messaging.Core.Client.Rpc
{
    /// <summary>
    /// RPC基础的消息发送基类
    /// </summary>
    internal abstract class RpcMessageSender : AbstractMessageSender
    {
        private int _port;
        private bool _useAlonePort;
        private string _localHostName;

        protected abstract RpcMessageQueue GetMessageQueue(RemoteQueueKey2 key);

        protected RpcMessageSender()
        {
            //获得本机名称
            IPHostEntry localHost = Dns.GetHostEntry(IPAddress.Loopback);
            _localHostName = localHost.HostName;
        }

        public override void LoadFromConfig(MessageClientConfig clientConfig, MessageQueueConfig queueConfig)
        {
            _useAlonePort = queueConfig.UseAlonePort;
            if (_useAlonePort)
            {
                _port = queueConfig.AlonePort;
            }

            // Port settings must be stored before this call, because it creates both queue keys
            // through CreateQueueKey, which reads them.
            base.LoadFromConfig(clientConfig, queueConfig);
        }

        /// <summary>
        /// Port choice: the configured alone port when UseAlonePort is set; otherwise ServerPort
        /// under a web host, else 9527. E.g. UseAlonePort false outside a web host gives 9527.
        /// </summary>
        private int GetMessageQueuePort()
        {
            //如果使用独立端口，使用分配的端口；
            //否则根据IIS环境的配置，使用主机端口（IIS环境）或者指定默认端口(非IIS环境）
            var port = _useAlonePort ? _port : (VALRELIOApplicationManager.IsWebHost ? VALRELIOApplicationManager.ServerPort:9527);
            return port;
        }

        protected sealed override ITransportQueue CreateTransportQueue(QueueKey key)
        {
            // Unlike the in-process check, this uses is, so subclasses of RemoteQueueKey2 are
            // accepted.
            if (key is RemoteQueueKey2 == false)
            {
                throw new NotSupportedException("远程消息队列不支持的队列标识类型: " + key.GetType());
            }

            RpcMessageQueue msgQueue = GetMessageQueue((RemoteQueueKey2)key);
            return new VALRELIOTransportQueue(msgQueue, TimeToReachQueue);
        }

        protected override QueueKey CreateQueueKey(string hostName, string queueName)
        {
            int port = GetMessageQueuePort();

            //服务端代码会解析出192.168.x.x这样的接收地址，不会有127.0.0.1这种回路地址，
            //但在服务端代码启动线程中初始化客户端访问时，hostname会是127.0.0.1等回路地址。
            //所以这是一段防御性代码。
            //非接收消息队列消息时，hostname等于机器名，为了连接的统一将其设置为本机回路地址。
            if (hostName != ".")
            {
                // Loopback names and this machine's name are folded to "." so local targets share
                // one key form; e.g. "localhost" becomes ".". Comparisons are exact and
                // case-sensitive, so "LOCALHOST" is kept as given.
                if (hostName == "127.0.0.1" || hostName == "localhost" || hostName == Dns.GetHostName())
                {
                    hostName = ".";
                }
            }

            return new RemoteQueueKey2(hostName, port, queueName);
        }

        protected RpcMessageQueue GetMessageQueue(RemoteQueueKey2 key, PersistentMode mode)
        {
            return RpcMessageQueue.Open(key, mode);
        }

        protected sealed override ITransportData CreateTransportData(Message msg, ITransportQueue responseQueue)
        {
            VALRELIOTransportQueue valrelioQueue = (VALRELIOTransportQueue)responseQueue;
            return new TransportData(msg, valrelioQueue.InnerQueue);
        }

        protected sealed override ReplyMessage GetReplyMessage(ITransportData transportData)
        {
            return (ReplyMessage)transportData.Message;
        }

        protected override void InnerSendMessage(Message msg, string hostName, int port)
        {
            // The caller's host and port are used as given, with the configured queue name, and
            // the call goes through the base cache and wait.
            RemoteQueueKey2 key = new RemoteQueueKey2(hostName, port, this.Path);
            base.InnerSendMessage(msg, key);
        }

        protected override void InnerSendMessageAsync(Message msg, string hostName, int port)
        {
            var key = new RemoteQueueKey2(hostName, port, this.Path);
            base.InnerSendMessageAsync(msg, key);
        }

        protected override void InnerSendMessageAsync(Message msg, string hostName, int port, Action<ReplyMessage> action)
        {
            var key = new RemoteQueueKey2(hostName, port, base.Path);
            base.InnerSendMessageAsync(msg, key,action);
        }
    }
}
