/*
 * Hosts and calls RPC message queues through WCF over HTTP. For listening, OpenForListen registers
 * a web route or opens its own ServiceHost; hosts go into a static collection keyed by queue name,
 * trimmed on Closed and closed on domain unload. For sending, OpenForSend builds the channel
 * factory and opens a first channel, so it must run before Send or SendAsync; each send rewrites
 * the response key to point back at this host and goes through SafeInvokeWcfService, which
 * recreates a dead channel and tries at most twice. The cached host name and host collection are
 * static; the channel is per instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.ServiceModel;
using System.ServiceModel.Activation;
using Binding = System.ServiceModel.Channels.Binding;

using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Common.ServiceModel;
using VALRELIO.Runtime.Config;
using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Runtime.Messaging.Core.Instruments.InProc;
using VALRELIO.Runtime.Messaging.Core.Kernel;

namespace VALRELIO.Runtime.Messaging.Core.Instruments.Rpc.ServiceModel
{
    /// <summary>
    /// 通过WCF实现的远程消息队列提供程序
    /// </summary>
    internal class ServiceModelRpcMessageQueueProvider : IRpcMessageQueueProvider
    {
        private static readonly IGTPLog logger;
        static ServiceModelRpcMessageQueueProvider()
        {
            logger = VALRELIOLogManager.GetLogger<ServiceModelRpcMessageQueueProvider>();
            // The unload handler is hooked before _hosts is assigned, which is why
            // CurrentDomain_DomainUnload checks it for null.
            AppDomain.CurrentDomain.DomainUnload += new EventHandler(CurrentDomain_DomainUnload);
            _hosts = new MessageQueueServiceHostCollection();
        }

        private static readonly Type _messageQueueWCFServiceType = typeof(RpcMessageQueueService);
        private static readonly Type _messageQueueWCFInterfaceType = typeof(IRpcMessageQueueService);

        /// <summary>
        /// Every host opened in this process, keyed by queue name; each access locks on the
        /// collection itself, and adding a second host for the same queue name makes Add throw.
        /// </summary>
        private static MessageQueueServiceHostCollection _hosts;
        private static object lockObj = new object();
        /// <summary>
        /// Host name or address written into response queue keys; resolved once and then reused for
        /// the whole process.
        /// </summary>
        private static string _hostNameOrAddress;

        /// <summary>
        /// Current client channel; EnsureServiceActive replaces it when it is no longer Opened.
        /// </summary>
        private IRpcMessageQueueService _innerService;

        private ChannelFactoryFactory<IRpcMessageQueueService> _channelFactoryFactory;

        private RemoteQueueKey2 _rpcQueueKey;

        private static string GetHostNameOrAddress()
        {
            // Double-checked so the configuration is read only once even when several threads ask
            // at the same time.
            if (_hostNameOrAddress == null)
            {
                lock (lockObj)
                {
                    if (_hostNameOrAddress == null)
                    {
                        SystemConfigSection section = VALRELIOConfigurationManager.GetSection<SystemConfigSection>();
                        string hostNameOrAddr = section.AppSettings.GetValue("App_Domain");
                        // The "App_Domain" app setting wins; without it the machine name is used.
                        if (hostNameOrAddr != null)
                        {
                            _hostNameOrAddress = hostNameOrAddr;
                        }
                        else
                        {
                            _hostNameOrAddress = Environment.MachineName;
                        }
                    }
                }
            }
            return _hostNameOrAddress;
        }

        public ServiceModelRpcMessageQueueProvider(RemoteQueueKey2 rpcQueueKey)
        {
            _rpcQueueKey = rpcQueueKey;
        }

        #region IRpcMessageQueueProvider 成员

        public void OpenForListen(RemoteQueueKey2 key)
        {
            Uri queueServiceUri;
            MessageQueueServiceHost svcHost;
            //如果当前是在IIS里面寄宿
            if (VALRELIOApplicationManager.IsWebHost)
            {
                // Under a web host no ServiceHost is opened here: the route's factory creates it
                // later and InitServiceHost records it, so the method returns before the Open
                // below.
                ServiceHostFactory serviceHostFactory = new MessageQueueServiceHostFactory(InitServiceHost);
                string relativeAddress = GetQueueServiceUrl(key, false);
                VALRELIOWebServiceRouteTable.RegisterRoute(relativeAddress, serviceHostFactory, _messageQueueWCFServiceType);
                logger.WriteTraceLog(LogLevel.Normal, m => m("成功注册消息队列{0}到当前的web服务中，队列接收消息的地址是：{1}", key, relativeAddress));
                return;
            }
            else
            {
                //直接采用HTTP绑定，这样可以导致比较小的调用开销
                string queueServiceUrl = GetQueueServiceUrl(key, true);
                // The URL is absolute here because the self-hosted listener binds to its own
                // address rather than to a web route.
                queueServiceUri = new Uri(queueServiceUrl);
                logger.WriteTraceLog(LogLevel.Normal, m => m("准备开启消息队列{0}，队列接收消息的地址是：{1}", key, queueServiceUri.AbsoluteUri));
                Binding binding = ServiceConfigHelper.GetCustomBinding(ServiceMode.Http);
                //开启一个相应的ServiceHost监听：addr的地址
                svcHost = new MessageQueueServiceHost(_messageQueueWCFServiceType, queueServiceUri);
                // The endpoint uses an empty relative address, so it listens exactly at the queue
                // URL.
                svcHost.AddServiceEndpoint(_messageQueueWCFInterfaceType, binding, "");
            }
            //注册Closed 事件
            svcHost.Closed += new EventHandler(OnServiceClosed);
            // A faulted host is aborted by OnComunicationObjectFaulted rather than left in the
            // Faulted state.
            svcHost.Faulted += new EventHandler(OnComunicationObjectFaulted);
            // An open failure is logged and rethrown, and the failed host is not added to the list.
            try
            {
                svcHost.Open();
                logger.WriteTraceLog(LogLevel.Normal, m => m("开启消息队列[{0}]成功", key));
            }
            catch (Exception ex)
            {
                logger.WriteExceptionLog(ex, m => m("开启消息队列[{0}]失败，错误是:{1}", key, ex.Message));
                throw;
            }
            AddToHostList(svcHost);
        }

        public void OpenForSend(RemoteQueueKey2 key)
        {
            // The client uses the same absolute URL and HTTP binding as a self-hosted listener for
            // the same key, so the two sides meet at one address.
            string queueServiceUrl = GetQueueServiceUrl(key, true);
            Binding queueBinding = ServiceConfigHelper.GetCustomBinding(ServiceMode.Http);

            //产生创建该集群消息队列客户端的FACTORY
            _channelFactoryFactory = 
                new ChannelFactoryFactory<IRpcMessageQueueService>(queueBinding, queueServiceUrl);
            var cf = _channelFactoryFactory.GetChannelFactory();
            cf.Faulted += new EventHandler(OnComunicationObjectFaulted);
            logger.WriteTraceLog(LogLevel.Normal, m => m("准备开启远端消息队列{0}，队列地址是：{1}", key, queueServiceUrl));
            try
            {
                // Opening a channel now makes an unreachable queue fail here instead of on the
                // first send.
                EnsureServiceActive();
                logger.WriteTraceLog(LogLevel.Normal, m => m("开启远端消息队列[{0}]成功", key)); 
            }
            catch (Exception ex)
            {
                logger.WriteExceptionLog(ex, m => m("开启远端消息队列[{0}]失败，错误是:{1}", key, ex.Message));
                throw;
            }
        }

        public InProcMessageQueue GetLocalSendQueue(LocalQueueKey key)
        {
            // Looked up through the service type's static accessor, so it needs no open channel or
            // prior OpenForSend.
            return RpcMessageQueueService._getLocalSendQueueInstance(key);
        }

        public void Send(RpcProxyMessage proxyMessage)
        {
            VALRELIOMessage valrelioMessage = CreateMessageForSend(proxyMessage);
            //此处发送消息
            logger.WriteTraceLog(LogLevel.Normal,m=>m("即将开始向消息队列[{0}]发送消息",_rpcQueueKey));

            try
            {
                // The lambda reads _innerService only when it runs, after EnsureServiceActive
                // inside SafeInvokeWcfService has put a live channel there.
                SafeInvokeWcfService(() => this._innerService.Send(valrelioMessage));
                logger.WriteTraceLog(LogLevel.Normal, m => m("向消息队列[{0}]发送消息完成", _rpcQueueKey));
            }
            catch (Exception ex)
            {
                logger.WriteExceptionLog(ex, m => m("向队列[{0}]发送消息失败。失败原因是：{1}", _rpcQueueKey, ex.Message));
                // Rethrown after logging, so the caller decides what to do with a send that failed
                // both attempts.
                throw;
            }
        }

        public void SendAsync(RpcProxyMessage proxyMessage,Action<Exception> exceptionCallback) 
        {
            VALRELIOMessage valrelioMessage = CreateMessageForSend(proxyMessage);
            //此处发送消息
            logger.WriteTraceLog(LogLevel.Normal, m => m("即将开始向消息队列[{0}]发送异步消息", _rpcQueueKey));
            // 结束调用的是开始调用的那个通道：共享的_innerService可能已被其他发送替换
            SafeInvokeWcfService(() => this._innerService.BeginSend(valrelioMessage, ar => 
            {
                // Runs on completion, outside SafeInvokeWcfService, so a failure here is not
                // retried; it is logged and handed to exceptionCallback when one was given.
                try
                {
                    ((IRpcMessageQueueService)ar.AsyncState).EndSend(ar);
                    logger.WriteTraceLog(LogLevel.Normal, m => m("向消息队列[{0}]发送异步消息完成", _rpcQueueKey));
                }
                catch (Exception ex2)
                {
                    logger.WriteExceptionLog(ex2, m => m("向队列[{0}]发送消息失败。失败原因是：{1}", _rpcQueueKey, ex2.Message));
                    if (exceptionCallback != null)
                    {
                        exceptionCallback(ex2);
                    }
                }
            }, this._innerService)
            );
        }

        #endregion

        /// <summary>
        /// 确保 服务 处于激活状态。
        /// </summary>
        private void EnsureServiceActive()
        {
            IRpcMessageQueueService ret = null;
            //如果WCF对象不为空
            if (_innerService != null)
            {
                //先强制取出该wcf对象，以防止资源关闭
                ret = _innerService;
            }
            //如果获取到了
            if (ret != null)
            {
                ICommunicationObject innerCommObj = ret as ICommunicationObject;
                // Any state other than Opened (Created, Opening, Closing, Closed, Faulted) counts
                // as dead and the channel is replaced.
                CommunicationState state = innerCommObj.State;
                //如果服务处于关闭状态
                if (state != CommunicationState.Opened)
                {
                    try
                    {
                        //强制取消服务
                        innerCommObj.Abort();
                        ret = null;
                    }
                    catch { }
                    logger.WriteTraceLog(LogLevel.Normal, "当前WCF客户端已失效，需要重新创建WCF客户端");
                }
            }
            // Reached with no channel yet or after a dead one was dropped; the new channel is
            // opened at once, and an Open failure propagates to the caller.
            if (ret == null)
            {
                //重新创建WCF客户端对象
                ChannelFactory<IRpcMessageQueueService> factory =
                    _channelFactoryFactory.GetChannelFactory();
                ret = factory.CreateChannel();
                //打开会话
                ICommunicationObject commObj = ret as ICommunicationObject;
                commObj.Faulted += new EventHandler(OnComunicationObjectFaulted);
                commObj.Open();
            }
            // Stored only after a successful Open, so a failed reopen leaves the previous value in
            // place.
            _innerService = ret;
        }

        private static void InitServiceHost(ServiceHost svcHost)
        {
            // Callback handed to MessageQueueServiceHostFactory in OpenForListen; it hooks only
            // Closed, not Faulted, and records the host in the shared list.
            MessageQueueServiceHost sender = (MessageQueueServiceHost)svcHost;
            //注册Closed 事件
            sender.Closed += new EventHandler(OnServiceClosed);
            AddToHostList(sender);
        }

        /// <summary>
        /// Shared by hosts, channel factories and channels: any faulted communication object is
        /// aborted so it can be replaced.
        /// </summary>
        private static void OnComunicationObjectFaulted(object sender, EventArgs e)
        {
            (sender as ICommunicationObject).Abort();
        }
        /// <summary>
        /// WCF服务关闭时调用
        /// </summary>
        private static void OnServiceClosed(object sender, EventArgs e)
        {
            lock (_hosts)
            {
                MessageQueueServiceHost svcHost = (MessageQueueServiceHost)sender;
                //此处要确保从系统中的host集合里将该host清除掉
                //此代码可以在IISHost默认激活处理。
                //但在每次除了该类外，其他类在收到该方法的通知调用后，仍然需要从列表中删除该host
                _hosts.Remove(svcHost);
            }
        }
        private static void AddToHostList(MessageQueueServiceHost serviceHost)
        {
            lock (_hosts)
            {
                _hosts.Add(serviceHost);
            }
        }
        /// <summary>
        /// 应用域结束时调用
        /// </summary>
        private static void CurrentDomain_DomainUnload(object sender, EventArgs e)
        {
            if (_hosts==null)
            {
                return;
            }
            lock (_hosts)
            {
                // 关闭的host会从集合中移除，所以遍历集合的副本
                foreach (MessageQueueServiceHost svcHost in new List<MessageQueueServiceHost>(_hosts))
                {
                    try
                    {
                        // Errors from one host are swallowed so the remaining hosts still get
                        // closed during unload.
                        svcHost.Close();
                    }
                    catch 
                    { 
                    }
                }
            }
        }

        private static string GetQueueServiceUrl(
            RemoteQueueKey2 key
            , bool useAbsoluteUri)
        {
            string host = null;
            string queueName = key.QueueName;
            string virtualPath = string.Format("common/queues/{0}.wsx", queueName);
            int port = key.Port;            
            
            if (useAbsoluteUri)
            {
                // "." is replaced by this machine's DNS host name; any other value is used as
                // given.
                if (key.HostName == ".")
                {
                    host = System.Net.Dns.GetHostName();
                }
                else
                {
                    host = key.HostName;
                }                
                UriBuilder uriBuilder = new UriBuilder();
                uriBuilder.Host = host;
                uriBuilder.Scheme = Uri.UriSchemeHttp;
                uriBuilder.Port = port;
                uriBuilder.Path = virtualPath;
                return uriBuilder.ToString();
            }
            return virtualPath;
        }

        /// <summary>
        /// 内部调用时要加锁
        /// </summary>
        private class MessageQueueServiceHostCollection : KeyedCollection<string, MessageQueueServiceHost>
        {
            #region KeyedCollection<string,MessageQueueServiceHost> 成员

            protected override string GetKeyForItem(MessageQueueServiceHost item)
            {
                return item.Key.QueueName;
            }
            #endregion
        }

        private VALRELIOMessage CreateMessageForSend(RpcProxyMessage proxyMessage)
        {

            RpcMessageQueue responseQueue = proxyMessage.ResponseQueue;
            // Stays null when the proxy message has no response queue.
            RemoteQueueKey2 responseQueueKey = null;            
             //如果要求
            if (responseQueue != null)
            {
                responseQueueKey = responseQueue.Key;
                string hostNameOrAddress = GetHostNameOrAddress();
                // The response key keeps the response queue's name but takes this process's host
                // name and the target queue's port; e.g. response queue "replies", target port
                // 8080 and App_Domain "node1" give node1, 8080, "replies".
                int originalPort = _rpcQueueKey.Port;
                string originalQueueName = responseQueueKey.QueueName;
                responseQueueKey = new RemoteQueueKey2(hostNameOrAddress, originalPort, originalQueueName);
            }

            Message body = proxyMessage.Body;
            VALRELIOMessage valrelioMessage = new VALRELIOMessage(body)
            {
                ResponseQueueKey = responseQueueKey,
                SendTime = proxyMessage.SendTime,
                TimeToBeReceived = proxyMessage.TimeToBeReceived,
                TimeToReachQueue = proxyMessage.TimeToReachQueue,
			};            
            return valrelioMessage;
        }

        /// <summary>
        /// At most two attempts: the first failure aborts the channel and its factory and loops
        /// once, and a second failure is rethrown; e.g. a dropped connection on the first call
        /// leads to a fresh channel from EnsureServiceActive on the second pass.
        /// </summary>
        private void SafeInvokeWcfService(Action action)
        {
            bool shouldRetry = false;
            do
            {
                try
                {
                    EnsureServiceActive();
                    action();
                    return;
                }
                catch (Exception ex)
                {
                    logger.WriteExceptionLog(ex);
                    (_innerService as ICommunicationObject).Abort();
                    // Mono disposes the factory's transport along with an aborted channel: the factory is made anew
                    _channelFactoryFactory.GetChannelFactory().Abort();
                    if (shouldRetry)
                    {
                        //如果重试一次后失败，则抛出异常
                        throw;
                    }
                    shouldRetry = true;
                }
            }
            while (shouldRetry);
        }
    }
}
