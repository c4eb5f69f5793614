/*
 * Turns queued messages into channel processing on the server. An engine owns a dispatcher and a
 * listener. Its LoadFromConfig builds one channel per configured message type, picks a listener by
 * queue type and sizes an optional semaphore, and all of this must happen before Start. Start
 * begins receives on the listener, and each completion callback dispatches the message by its
 * MessageType to the matching channel, then begins the next receive while the engine is started.
 * When the semaphore exists, it caps how many messages are in flight at once.
 */
using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Runtime.Messaging.Core;
using VALRELIO.Runtime.Messaging.Core.Kernel;
using VALRELIO.Runtime.Messaging.Core.Kernel.Channels;
using VALRELIO.Runtime.Messaging.Core.Server.MSMQ;
using System;
using System.Diagnostics;
using System.Messaging;
using System.Security.Permissions;
using System.Threading;
using VALRELIO.Runtime.Common.Logging;

namespace VALRELIO.Runtime.Messaging.Core.Server {
    /// <summary>
    /// This dispatcher base owns the channel table and fills it from configuration, while each
    /// subclass decides in Dispatch how a message reaches a channel.
    /// </summary>
    public abstract class AbstractMessageDispatcher
        : IMessageDispatcher, IProviderAware {
        private AbstractMessagingProvider _provider;
        /// <summary>
        /// The table is keyed by ChannelName, and Dispatch looks up a message's MessageType here,
        /// so a message reaches a channel only when the two strings agree.
        /// </summary>
        private System.Collections.Hashtable _channels;

        public abstract void Dispatch(Message msg);
        /// <summary>
        /// 消息通道列表，key为通道名称，value为通道。
        /// </summary>
        public System.Collections.Hashtable Channels {
            get {
                return _channels;
            }
        }

        public AbstractMessageDispatcher() {
            _channels = new System.Collections.Hashtable();
        }
        public void SetProvider(AbstractMessagingProvider provider) {
            this._provider = provider;
        }
        public void LoadFromConfig(MessageDispatcherConfig config) {
            // Clearing first lets a reload start fresh. The internal channels are registered
            // before the configured ones, so a configured channel that reuses one of their names
            // hits the duplicate check and throws.
            Channels.Clear();
            RegisterInnternalChannel();
            
            foreach(var item in config.Channels) {
                var sinks = new System.Collections.Generic.List<IMessageSink>();
                foreach(var sinkCfg in item.Sinks) {
                    var sinkType = VALRELIO.Runtime.Common.RuntimeResolver.ResolveRuntimeType(sinkCfg.SinkType, true);
                    // Activator needs a parameterless constructor, and the cast throws
                    // InvalidCastException when the type does not implement IMessageSink.
                    var sink = (IMessageSink)Activator.CreateInstance(sinkType);
                    sink.LoadFromConfig(sinkCfg);
                    sinks.Add(sink);
                }
                //加入可能的回复sink.
                sinks.Add(new ReplySink(_provider));
                // Each configured channel gets its configured sinks in order, with the ReplySink
                // as the last array element.
                var ch = new MessageChannel(item.MessageType, sinks.ToArray());
                RegisterChannel(ch);
            }
        }
        /// <summary>
        /// 注册gtp内部的消息通道。这些通道不采用配置的方式，而是采用一种约定的方式，在
        /// 初始化的时候自动注册。
        /// </summary>
        /// <remarks>
        /// 以[valrelio_]开头命名的消息类型属于GTP的内部管理、服务消息，开发人员的自定义消息不要占用
        /// 这种命名约定。
        /// </remarks>
        protected virtual void RegisterInnternalChannel() {
            //注册内部服务Event类型的消息通道。
            var channel = new MessageChannel("valrelio_event", new EventSink());
            RegisterChannel(channel);
            //注册内部服务Proxy类型的消息通道。
            channel = new MessageChannel("valrelio_proxy", new Core.Instruments.Rpc.ProxySink());
            RegisterChannel(channel);
        }

        public void RegisterChannel(MessageChannel channel) {
            if (channel == null) {
                throw new VALRELIOMessagingException("000002$CHANNEL_IS_NULL");
            }
            // A duplicate name throws instead of replacing, so configuration cannot override an
            // already registered channel such as valrelio_event.
            if (_channels.ContainsKey(channel.ChannelName)) {
                throw new VALRELIOMessagingException("000007$IS_SYSTEM_CHANNNEL_NAME", channel.ChannelName);
            }
            _channels.Add(channel.ChannelName, channel);
        }
    }
    public abstract class AbstractMessageEngine : IMessageEngine, IProviderAware {

        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<AbstractMessageEngine>();

        private IMessageDispatcher _dispatcher;
        private IMessageListener _listener;
        private AbstractMessagingProvider _provider;

        public abstract void Start();
        public abstract void Stop();

        /// <summary>
        /// 获取消息引擎中的消息消息调度器。
        /// </summary>
        public IMessageDispatcher Dispatcher {
            get {
                return _dispatcher;
            }
        }

        /// <summary>
        /// 获取消息引擎中的消息消息监听器。
        /// </summary>
        public IMessageListener Listener {
            get {
                return _listener;
            }
        }

        protected AbstractMessageEngine() {
             // Every engine starts with the default dispatcher, but the listener is only created
             // in LoadFromConfig, so Listener is null until then.
             _dispatcher = new DefaultMessageDispatcher();
        }

        public void SetProvider(AbstractMessagingProvider provider) {
            // The provider is passed on to the dispatcher so that channels built later can hand it
            // to their reply sinks.
            this._provider = provider;
            (_dispatcher as IProviderAware).SetProvider(_provider);
        }
        public virtual void LoadFromConfig(MessageEngineConfig engineConfig, MessageQueueConfig queueConfig){
            _dispatcher.LoadFromConfig(engineConfig.Dispatcher);
            // The listener implementation is chosen by the queue's type, then configured with both
            // the listener and queue settings.
            _listener = AbstractMessageListener.GetListener(queueConfig.QueueType);
            _listener.LoadFromConfig(engineConfig.Listener, queueConfig);
        }
    }

    class DefaultMessageDispatcher : AbstractMessageDispatcher {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<DefaultMessageDispatcher>();

        public DefaultMessageDispatcher() : base() { }

        public override void Dispatch(Message msg) {
            if (msg == null) {
                throw new VALRELIOMessagingException("000001$MESSAGE_IS_NULL");
            }
            // A null MessageType is looked up as the empty string, since Hashtable rejects null
            // keys. An unmatched type is logged as a warning and dropped without an exception.
            var messageType = msg.MessageType ?? string.Empty;
            var channel = (MessageChannel)this.Channels[messageType];
            if (channel == null) {
                logger.WriteTraceLog(LogLevel.Warn, m => m("未找到类型为【{0}】的消息处理通道", msg.MessageType));
                return;
            }
            var ctx = new Kernel.Channels.MessageContext();
            // A fresh context is made current for each message, so the sinks share state for this
            // message only, and the debug line reads its Error before it is cleared.
            MessageContext.Current = ctx;
            channel.Process(msg);
            logger.WriteTraceLog(LogLevel.Debug, m => m("消息处理结果：{0}, 原消息 id: {1}", (MessageContext.Current.Error != null), msg.UniqueId));
            MessageContext.Current = null;

        }
    }
    /// <summary>
    /// Adds the receive loop and the optional concurrency limit to the base engine.
    /// </summary>
    public class DefaultMessageEngine : AbstractMessageEngine {

        private System.Threading.SemaphoreSlim _workingThreadCountSemaphore;
        private bool _isStarted;
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<DefaultMessageEngine>();

        public DefaultMessageEngine() : base() {
            _isStarted = false;
        }
        /// <summary>
        /// 消息处理工作方法。
        /// </summary>
        /// <param name="msg"></param>
        private void DoWork(Message msg) {
            try {
                Dispatcher.Dispatch(msg);
            } catch (Exception ex) {
                //处理失败的消息只记录下来，接收循环继续
                logger.WriteExceptionLog(ex);
            } finally {
                // Releasing in finally means a message whose dispatch throws still frees its slot
                // for the next receive.
                if (_workingThreadCountSemaphore != null) {
                    _workingThreadCountSemaphore.Release();
                }
            }
        }

        public  override void Start() {
            lock (this) {
                if (!_isStarted) {
                    //先置为已启动，启动期间完成的消息释放的工作线程会重新接收
                    _isStarted = true;
                    //不限工作线程数时只有一个接收循环
                    if (_workingThreadCountSemaphore == null) {
                        // Each callback begins the next receive only after DoWork returns, so this
                        // one chain handles messages strictly one after another.
                        Listener.BeginReceiveMessage(AsyncReceiveMessageCallback);
                    }
                    // With a limit of 4, Wait(500) succeeds four times at once, and each success
                    // starts one pending receive. The fifth call returns false after 500 ms if no
                    // slot frees up, which ends the loop, so Start blocks at least half a second
                    // while holding the lock.
                    while (_workingThreadCountSemaphore != null && _workingThreadCountSemaphore.Wait(500)) {
                        Listener.BeginReceiveMessage(AsyncReceiveMessageCallback);
                    }
                    logger.WriteTraceLog(LogLevel.Info, "消息引擎调度线程启动完成");
                }
            }
        }
        public  override void Stop() {
            lock (this) {
                // Only the flag is cleared. Pending receives still complete, and each of their
                // callbacks handles its message but starts no further receive.
                _isStarted = false;
            }
        }

        private void AsyncReceiveMessageCallback(IAsyncResult ar) {
            if (!ar.IsCompleted) {
                ar.AsyncWaitHandle.WaitOne();
            }
            var msg = Listener.EndReceiveMessage(ar);
            DoWork(msg);

            if (_isStarted) {
                if (_workingThreadCountSemaphore != null) {
                    // The next receive starts only after this thread takes a slot, and it waits
                    // without a timeout. The slot just released in DoWork usually lets this wait
                    // succeed at once.
                    _workingThreadCountSemaphore.Wait();
                }
                Listener.BeginReceiveMessage(AsyncReceiveMessageCallback);
            }
      }
        public override void LoadFromConfig(MessageEngineConfig engineConfig, MessageQueueConfig queueConfig) {
            logger.WriteTraceLog(LogLevel.Info, "开始初始化消息引擎");
            base.LoadFromConfig(engineConfig, queueConfig);
            var maxWorkingThread = engineConfig.MaxWorkThreadCount;
            //初始化工作线程池。
            if (maxWorkingThread > 0) {
                // The initial and maximum counts are both the limit, so all slots start free; for
                // example, MaxWorkThreadCount 4 gives four slots. Zero or negative leaves no
                // semaphore and therefore no limit.
                _workingThreadCountSemaphore = new System.Threading.SemaphoreSlim(maxWorkingThread, maxWorkingThread);
            } else {
                _workingThreadCountSemaphore = null;
            }
            logger.WriteTraceLog(LogLevel.Info, "消息引擎初始化完成");
        }
    }
}
