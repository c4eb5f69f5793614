/*
 * Exposes an IMessageSender through client and factory types. The factory's SetProvider looks up a
 * center address for the provider name; LoadFromConfig creates the sender for the configured queue
 * type, hands it the provider and center, then loads it. CreateClient wraps that one sender, so
 * every client from a factory shares it, and the client's send methods forward to it unchanged.
 */
using System;
using System.Linq;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Runtime.Messaging.Core.Kernel;
using VALRELIO.Runtime.Messaging.Core.Kernel.Channels;
using VALRELIO.Services.AccessGate.Api;

namespace VALRELIO.Runtime.Messaging.Core.Client
{
    /// <summary>
    /// 默认消息客户端类
    /// </summary>
    class DefaultMessageClient : IMessageClient2
    {
        private IMessageSender _sender;

        internal DefaultMessageClient(IMessageSender sender)
        {
            _sender = sender;
        }

        #region IMessageClient 成员
        public void Send(Message msg)
        {
            _sender.SendMessage(msg);
        }

        public void Send(Message msg, string hostName)
        {
            _sender.SendMessage(msg, hostName);
        }

        public void SendAsync(Message msg)
        {
            _sender.SendMessageAsync(msg);
        }
        
        public void SendAsync(Message msg, string hostName)
        {
            _sender.SendMessageAsync(msg, hostName);
        }
        /// <summary>
        /// 异步发送消息
        /// </summary>
        /// <param name="msg">消息体</param>
        /// <param name="action">回调函数</param>
        public void SendAsync(Message msg, Action<ReplyMessage> action)
        {
            _sender.SendMessageAsync(msg,action);
        }

        public void SendAsync(Message msg, string hostName, Action<ReplyMessage> action)
        {
            _sender.SendMessageAsync(msg, hostName, action);
        }

        public void Broadcast(Message msg)
        {
            // Without host names the broadcast goes only to the "." host, as a fire-and-forget
            // send.
            string[] hostNames = new string[] { "." };
            for (int i = 0; i < hostNames.Length; i++)
            {
                _sender.SendMessageAsync(msg, hostNames[i]);
            }
        }
        public void Broadcast(Message msg, string[] hostNames)
        {
            // Each host gets a separate fire-and-forget send; an empty array sends nothing, and a
            // send that throws stops the hosts after it.
            for (int i = 0; i < hostNames.Length; i++)
            {
                _sender.SendMessageAsync(msg, hostNames[i]);
            }
        }
        #endregion

        #region IMessageClient2 成员

        public void Send(Message msg, string hostName, int port)
        {
            _sender.SendMessage(msg, hostName, port);
        }

        public void SendAsync(Message msg, string hostName, int port)
        {
            _sender.SendMessageAsync(msg, hostName, port);
        }

        public void SendAsync(Message msg, string hostName, int port, Action<ReplyMessage> action)
        {
            _sender.SendMessageAsync(msg, hostName, port, action);
        }
        #endregion
    }

    /// <summary>
    /// 默认消息客户端工厂类
    /// </summary>
    public class DefaultMessageClientFactory : IMessageClientFactory, IProviderAware
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<DefaultMessageClientFactory>();
        /// <summary>
        /// Null until LoadFromConfig runs, so CreateClient must come after it.
        /// </summary>
        private IMessageSender _sender;
        private AbstractMessagingProvider _provider;
        /// <summary>
        /// Center address found in SetProvider; stays null when none was found, leaving the sender
        /// on its default host.
        /// </summary>
        private string _center;

        internal IMessageSender Sender
        {
            get { return _sender; }
        }

        public IMessageClient CreateClient()
        {
            return new DefaultMessageClient(_sender);
        }

        #region IProviderGetter 成员


        public void SetProvider(AbstractMessagingProvider provider)
        {
            _provider = provider;
            /*
             * 如果给出了消息中心，以消息中心为准
             * 否则为本地站点服务
             */
            IpPort ip = null;
            // Any lookup error is swallowed and handled like an empty result.
            try
            {
                //根据名字取服务
                var list = AccessGateServiceProvider.Instance.GetServiceAddrByServiceCode(provider.ProviderName);  //列表中出来的可能是多个地址

                //从列表里取出第一个地址
                ip = list.FirstOrDefault();
            }
            catch (Exception)
            {
            }
            if ((ip == null))
            {
                logger.WriteTraceLog(LogLevel.Info, "使用本应用作为消息中心服务器");
            }
            else
            {
                //记下消息中心地址，发送者打开队列之前设置到发送者
                _center = ip.IpAddress;
            }
        }

        #endregion

        #region IMessageClientFactory 成员
        /// <summary>
        /// Does nothing; channels passed here are ignored.
        /// </summary>
        public void RegisterChannel(MessageChannel channel)
        {

        }

        #endregion

        #region IMessageClientFactory 成员

        public void LoadFromConfig(MessageClientConfig senderConfig, MessageQueueConfig queueConfig)
        {
            //创建一个消息发送者对象
            _sender = AbstractMessageSender.GetSender(queueConfig.QueueType);
            ((IProviderAware)_sender).SetProvider(_provider);
            // SetProvider and SetCenter go before the sender's LoadFromConfig because that call
            // opens the default queue on the center host; this factory's SetProvider must likewise
            // precede this method for _center to be known.
            if (_center != null)
            {
                _sender.SetCenter(_center);
            }
            _sender.LoadFromConfig(senderConfig, queueConfig);
        }

        #endregion
    }
}
