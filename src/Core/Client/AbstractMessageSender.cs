/*
 * Sends Message objects over a pluggable transport and matches replies back to the requests that
 * caused them. LoadFromConfig opens a send queue and a local reply queue, then starts a receive
 * loop that re-arms itself after each receive. A send that expects an answer registers a
 * MessageProcessAsyncResult in AsyncResultContext under the message's UniqueId before the data
 * goes out; the loop removes it by ReplyedMessageId, stores the reply and signals it. Synchronous
 * sends block on that signal up to the timeout, subclasses supply keys, transport queues and wire
 * wrappers, and a static table picks the subclass per queue type.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Runtime.Messaging.Core.Instruments;
using VALRELIO.Runtime.Messaging.Core.Kernel;
using System.Threading;

namespace VALRELIO.Runtime.Messaging.Core.Client
{
    /// <summary>
    /// 通讯组件的消息发送抽象基类
    /// </summary>
    public abstract class AbstractMessageSender : IMessageSender, IProviderAware
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<AbstractMessageSender>();
        /// <summary>
        /// Cache of transport queues by QueueKey for sends addressed to a specific host; filled
        /// lazily by GetMessageQueueFromCache and shared by all threads using this sender.
        /// </summary>
        private WeakReferenceDictionary _weakReferenceHashtable;
        /// <summary>
        /// Queue on the default host, opened once in LoadFromConfig; the overloads without a host
        /// name send straight to it rather than through the cache.
        /// </summary>
        private ITransportQueue _messageQueue;
        /// <summary>
        /// Queue that receives replies; its wrapper is put into each outgoing transport data so the
        /// receiver knows where to answer, and only the receive loop reads from it.
        /// </summary>
        private ITransportQueue _replyQueue;
        private AbstractMessagingProvider _provider;

        protected ITransportQueue MessageQueue
        {
            get { return _messageQueue; }
        }

        protected ITransportQueue ReplyQueue
        {
            get { return _replyQueue; }
        }

        public AbstractMessageSender()
        {
            _weakReferenceHashtable = new WeakReferenceDictionary();
            // Default host until SetCenter replaces it.
            _defaultHostNameOrAddress = ".";
        }

        #region IMessageSender成员

        /// <summary>
        /// Blocks until the reply for msg arrives or Timeout elapses; a fault reply is rethrown
        /// here as its Error.
        /// </summary>
        void IMessageSender.SendMessage(Message msg)
        {
            MessageProcessAsyncResult resultCallback
                = SendMessageWithCallBack(msg, null, _messageQueue);
            WaitForCallingCompleted(resultCallback);
        }

        void IMessageSender.SendMessage(Message msg, string hostName)
        {
            // Pairs the caller's host with the queue name stored by LoadFromConfig; how the host
            // is used depends on the subclass's CreateQueueKey.
            var queueKey = CreateQueueKey(hostName, _relativePath);
            InnerSendMessage(msg, queueKey);
        }

        /// <summary>
        /// Shared by the host-name overload and by subclasses that build their own keys: the queue
        /// comes from the cache, then the call waits as the default-queue overload does.
        /// </summary>
        protected void InnerSendMessage(Message msg, QueueKey key)
        {
            ITransportQueue messageQueue = GetMessageQueueFromCache(key);
            MessageProcessAsyncResult resultCallback = SendMessageWithCallBack(msg, null, messageQueue);
            WaitForCallingCompleted(resultCallback);
        }

        void IMessageSender.SendMessage(Message msg, string hostName, int port)
        {
            InnerSendMessage(msg, hostName, port);
        }

        /// <summary>
        /// Fire-and-forget: nothing is registered for a reply, so any answer that arrives for this
        /// message finds no entry in the receive loop and is dropped.
        /// </summary>
        void IMessageSender.SendMessageAsync(Message msg)
        {
            InternalSendMessageAsync(_messageQueue, msg);
        }

        void IMessageSender.SendMessageAsync(Message msg, string hostName)
        {
            var queueKey = CreateQueueKey(hostName, _relativePath);
            InnerSendMessageAsync(msg, queueKey);
        }

        protected void InnerSendMessageAsync(Message msg, QueueKey key)
        {
            var messageQueue = GetMessageQueueFromCache(key);
            InternalSendMessageAsync(messageQueue, msg);
        }

        void IMessageSender.SendMessageAsync(Message msg, string hostName, int port)
        {
           InnerSendMessageAsync(msg, hostName, port);
        }

        /// <summary>
        /// Registers the callback and returns without waiting; action later runs on the
        /// reply-receive thread when the matching reply arrives, and does not run if no reply
        /// comes.
        /// </summary>
        void IMessageSender.SendMessageAsync(Message msg, Action<ReplyMessage> action)
        {
            SendMessageWithCallBack(msg, action, _messageQueue);
        }

        void IMessageSender.SendMessageAsync(Message msg, string hostName, Action<ReplyMessage> action)
        {
            var queueKey = CreateQueueKey(hostName, _relativePath);
            InnerSendMessageAsync(msg, queueKey, action);
        }

        protected void InnerSendMessageAsync(Message msg, QueueKey key, Action<ReplyMessage> action)
        {
            var messageQueue = GetMessageQueueFromCache(key);
            SendMessageWithCallBack(msg, action, messageQueue);
         }

        void IMessageSender.SendMessageAsync(Message msg, string hostName, int port, Action<ReplyMessage> action)
        {
            InnerSendMessageAsync(msg, hostName, port, action);
        }

     

        /// <summary>
        /// Port overloads are left to subclasses, and each decides how host and port become a
        /// queue.
        /// </summary>
        protected abstract void InnerSendMessage(Message msg, string hostName, int port);

        protected abstract void InnerSendMessageAsync(Message msg, string hostName, int port);

        protected abstract void InnerSendMessageAsync(Message msg, string hostName, int port, Action<ReplyMessage> action);

        private void InternalSendMessageAsync(ITransportQueue queue, Message msg)
        {
            // The reply queue is attached even though no reply is awaited, as the other send paths
            // do.
            ITransportData transportData = CreateTransportData(msg, _replyQueue);
            queue.Send(transportData);
        }

        void IMessageSender.SetCenter(string hostNameOrAddress)
        {
            // Only affects queues opened afterwards: LoadFromConfig opens the default message
            // queue on this host, so SetCenter must come before it to take effect there.
            _defaultHostNameOrAddress = hostNameOrAddress;
        }
        #endregion

        #region IProviderAware 成员
        void IProviderAware.SetProvider(AbstractMessagingProvider provider)
        {
            _provider = provider;
        }
        #endregion

        /// <summary>
        /// Subclass contract: turn a host and queue name into a key, open a transport queue for a
        /// key, wrap a message with the reply queue for sending, and unwrap received transport data
        /// into a reply.
        /// </summary>
        protected abstract QueueKey CreateQueueKey(string hostName, string queueName);

        protected abstract ITransportQueue CreateTransportQueue(QueueKey key);

        protected abstract ITransportData CreateTransportData(Message msg, ITransportQueue responseQueue); 

        protected abstract ReplyMessage GetReplyMessage(ITransportData msg); 

        /// <summary>
        /// Double-checked lookup: the first read is unlocked, and only on null is the read repeated
        /// under the dictionary's SyncObject, so two threads racing on a new key create one queue
        /// and both get it.
        /// </summary>
        private ITransportQueue GetMessageQueueFromCache(QueueKey key)
        {
            ITransportQueue queue = (ITransportQueue)_weakReferenceHashtable[key];
            if (queue == null)
            {
                lock (_weakReferenceHashtable.SyncObject)
                {
                    queue = (ITransportQueue)_weakReferenceHashtable[key];
                    if (queue == null)
                    {
                        queue = CreateTransportQueue(key);
                        _weakReferenceHashtable.Add(key, queue);
                    }
                }
            }
            return queue;
        }


        private string _defaultHostNameOrAddress;

        private int _timeout;

        private string _relativePath;

        private TimeSpan _timeToReachQueue;

        #region virtual contract
        public virtual void LoadFromConfig(MessageClientConfig senderConfig, MessageQueueConfig queueConfig)
        {
            // Config Timeout is multiplied by 1000 because WaitOne takes milliseconds; e.g. 30
            // gives 30000 ms. A value of 0 makes synchronous sends fail unless the reply has
            // already arrived.
            _timeout = senderConfig.Timeout * 1000;
            _timeToReachQueue = senderConfig.TimeToReachQueue;
            //取得发送消息队列名,发送消息队列名=队列路径+_
            var queueName = GetRealQueueName(queueConfig.QueueName);
            // The transformed name is kept so host-specific sends and the reply queue name reuse
            // it; for MSMQ, "orders" is stored as Private$\orders.
            _relativePath = queueName;
            var messageSenderKey = CreateQueueKey(DefaultHostNameOrAddress, queueName);
            _messageQueue = CreateTransportQueue(messageSenderKey);

            //取得发送应答消息队列名,发送消息队列名=<队列路径>_reply；应答队列总在本机，消息中心只接收发送
            var replyQueueKey = CreateQueueKey(RemoteQueueKey.LocalHostName, queueName + "_reply");
            // Whatever the center host is, replies come back to orders_reply when the send queue
            // is orders.
            _replyQueue = CreateTransportQueue(replyQueueKey);
            // The receive loop must start only after _replyQueue is assigned, since both it and
            // its callback read that field.
            ProcessReplyMessageAsync();
        }

        /// <summary>
        /// Hook for subclasses that need a transport-specific queue name; the result is used for
        /// the send queue and, with "_reply" appended, for the reply queue.
        /// </summary>
        protected virtual string GetRealQueueName(string queueName)
        {
            return queueName;
        }

        protected string DefaultHostNameOrAddress
        {
            get { return _defaultHostNameOrAddress; }
        }

        protected int Timeout
        {
            get { return _timeout; }
        }

        protected string Path
        {
            get { return _relativePath; }
        }

        protected TimeSpan TimeToReachQueue
        {
            get { return _timeToReachQueue; }
        }
        #endregion

        #region 异步回调

        /// <summary>
        /// 增加消息回复登记表
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="result"></param>
        protected void AddToWaitingForReplyTable(Message msg, MessageProcessAsyncResult result)
        {
            // Keyed by UniqueId because replies carry it back as ReplyedMessageId, which is what
            // the receive loop removes by.
            var key = msg.UniqueId;
            AsyncResultContext.TryAdd(key, result);
        }
        /// <summary>
        /// 等待请求完成，超时拋异常
        /// </summary>
        /// <param name="resultCallback">消息请求对象</param>
        private void WaitForCallingCompleted(MessageProcessAsyncResult resultCallback)
        {
            // Checking IsCompleted first avoids creating the wait handle when the reply is already
            // in; otherwise WaitOne returns false after Timeout milliseconds.
            bool isCompleted = resultCallback.IsCompleted;
            if (!resultCallback.IsCompleted)
            {
                isCompleted = resultCallback.AsyncWaitHandle.WaitOne(_timeout);
            }
            if (isCompleted)
            {
                ReplyMessage replyMsg = null;
                Message rawMessage = resultCallback.RawMessage;
                string key = rawMessage.UniqueId;
                //IsCompleted属性技术上似乎没有意义，甚终有可能死锁
                //应答由接收循环从登记表中取出，设置在ReturnMessage上
                if (resultCallback.IsCompleted)
                {
                    replyMsg = resultCallback.ReturnMessage;

                    // A fault reply is rethrown on the caller's thread, so a remote failure
                    // surfaces as the exception from SendMessage.
                    if (replyMsg.IsFault)
                    {
                        throw replyMsg.Error;
                    }
                }

            }
            else
            {
                //超时的请求从登记表中移除
                object value;
                // Removing the entry before throwing means a late reply finds nothing in the
                // receive loop and is dropped instead of completing an abandoned request.
                AsyncResultContext.TryRemove(resultCallback.RawMessage.UniqueId, out value);
                throw new VALRELIOMessagingException("000006$SENDER_SYNC_MESSAGE_TIMEOUT");
            }
        }

        /// <summary>
        /// 异步发送消息
        /// </summary>
        /// <param name="msg">消息体</param>
        /// <param name="action">回调函数</param>
        private MessageProcessAsyncResult SendMessageWithCallBack(Message msg, Action<ReplyMessage> action, ITransportQueue queue)
        {
            var callbackObj = new MessageProcessAsyncResult(msg, action);
           
            ITransportData transportData 
                = CreateTransportData(msg, _replyQueue);
            // Registration comes before Send so a reply that arrives at once already finds its
            // entry; reversing these would let a fast reply be dropped and the caller time out.
            AddToWaitingForReplyTable(msg, callbackObj);
            queue.Send(transportData);
            return callbackObj;
        }

        /// <summary>
        /// 异步接收消息，并做异步回调
        /// </summary>
        private void ProcessReplyMessageAsync()
        {
             // replyQueue设定为同步，BeginReceive是异步，所以此处队列状态一定为IsAsync = true;
            _replyQueue.BeginReceive(InfiniteTimeout, 
                new AsyncCallback(AsyncReceiveReplyCallback));
        }

        private void AsyncReceiveReplyCallback(IAsyncResult ar)
        {
            //一条应答处理失败只记录下来，接收循环继续
            try
            {
                if (ar.IsCompleted)
                {
                    // EndReceive finishes the receive started by ProcessReplyMessageAsync; the
                    // reply is then matched to its request through ReplyedMessageId.
                    ITransportData transportData = _replyQueue.EndReceive(ar);
                    ReplyMessage replyMsg = GetReplyMessage(transportData);
                    string key = replyMsg.ReplyedMessageId;
                    object value;
                    // TryRemove lets each request complete at most once; a reply whose id is
                    // unknown, already taken or timed out is ignored.
                    if(AsyncResultContext.TryRemove(key, out value)
                        && value is MessageProcessAsyncResult
                        )
                    {
                        //将接收到的回应消息设置到发送消息后生成的等待回应的异步回调对象的返回集属性中（即完成回调的异步接口实现）
                    
                        MessageProcessAsyncResult result = value as MessageProcessAsyncResult;
                        result.ReturnMessage = replyMsg;
                        // SetCompleted wakes a synchronous waiter and then runs the caller's
                        // callback on this thread before the loop re-arms, so a slow callback
                        // delays the next reply and its exceptions land in the catch below.
                        result.SetCompleted();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.WriteExceptionLog(ex);
            }
            //添加异步，每次异步接收循环直到所有异步接口处理完毕
            ProcessReplyMessageAsync();
        }

        #endregion

        /// <summary>
        /// TimeSpan.MaxValue marks an unbounded wait; VALRELIOTransportQueue.BeginReceive swaps it
        /// for its inner queue's own infinite value.
        /// </summary>
        public static readonly TimeSpan InfiniteTimeout = TimeSpan.MaxValue;


        #region 消息队列发送工厂

        // <Queue address type, IMessageQueue Type>
        static Dictionary<MessageQueueType, Type> _sendTypeCache = new Dictionary<MessageQueueType, Type>();

        /// <summary>
        /// Maps each supported MessageQueueType to its concrete sender; GetSender throws
        /// KeyNotFoundException for a type not listed here.
        /// </summary>
        static AbstractMessageSender()
        {
            _sendTypeCache.Add(MessageQueueType.RpcSQL, typeof(Core.Client.Rpc.RpcSQLMessageSender));
            _sendTypeCache.Add(MessageQueueType.RpcMemory, typeof(Core.Client.Rpc.RpcMemoryMessageSender));
            _sendTypeCache.Add(MessageQueueType.InProcSQL, typeof(Core.Client.InProc.InProcSQLMessageSender));
            _sendTypeCache.Add(MessageQueueType.InProcMemory, typeof(Core.Client.InProc.InProcMemoryMessageSender));
            _sendTypeCache.Add(MessageQueueType.MSMQ, typeof(Core.Client.MSMQ.MSMQMessageSender));
        }

        internal static IMessageSender GetSender(MessageQueueType queueType)
        {
            Type type = _sendTypeCache[queueType];
            // A new sender is created per call, so each caller gets its own queues, cache and
            // reply loop once it is loaded.
            return (IMessageSender)Activator.CreateInstance(type);
        }
        #endregion
    }

    /// <summary>
    /// Carries a message to VALRELIOTransportQueue.Send together with the queue a reply should go
    /// to; the single-argument constructor is used for received data, where ResponseQueue stays
    /// null.
    /// </summary>
    class TransportData : ITransportData
    {
        private Message _message;
        private VALRELIOMessageQueue _responseQueue;

        Message ITransportData.Message
        {
            get { return _message; }
        }

        public VALRELIOMessageQueue ResponseQueue
        {
            get { return _responseQueue; }
            set { _responseQueue = value; }
        }

        public TransportData(Message msg)
        {
            _message = msg;
        }

        public TransportData(Message msg, VALRELIOMessageQueue responseQueue)
        {
            _message = msg;
            _responseQueue = responseQueue;
        }
    }

    /// <summary>
    /// Adapts a VALRELIOMessageQueue to ITransportQueue for the in-process and RPC senders.
    /// </summary>
    class VALRELIOTransportQueue : ITransportQueue
    {
        private VALRELIOMessageQueue _innerQueue;
        private TimeSpan _timeToReachQueue;
        private TimeSpan _timeToBeReceived;

        public QueueKey Key
        {
            get { return _innerQueue.Key; }
        }

        

        internal VALRELIOMessageQueue InnerQueue
        {
            get { return _innerQueue; }
        }

        public VALRELIOTransportQueue(VALRELIOMessageQueue msgQueue, TimeSpan timeToReachQueue)
        {
            _innerQueue = msgQueue;
            _timeToReachQueue = timeToReachQueue;
            // Both message lifetimes come from the same TimeToReachQueue setting.
            _timeToBeReceived = timeToReachQueue;
        }

        public void Send(ITransportData transportData)
        {
            // Only TransportData is accepted; any other ITransportData throws InvalidCastException
            // at this cast.
            TransportData transportDataObj = (TransportData)transportData;

            var valrelioMessage = CreateVALRELIOMessage(transportData.Message);
            valrelioMessage.SetResponseQueue(transportDataObj.ResponseQueue);
            _innerQueue.Send(valrelioMessage);
        }

        public ITransportData EndReceive(IAsyncResult ar)
        {
            VALRELIOMessage result = _innerQueue.EndReceive(ar);
            // The body is cast with as, so a body that is not a Message yields transport data with
            // a null message.
            Message msg = result.Body as Message;
            return new TransportData(msg);
        }

        public IAsyncResult BeginReceive(TimeSpan timeout, AsyncCallback callback)
        {
            //消息队列用Infiniate同步,RPC有特殊含义.
            if (timeout == AbstractMessageSender.InfiniteTimeout)
            {
                timeout = VALRELIOMessageQueue.InfiniteTimeout;
            }
            return _innerQueue.BeginReceive(timeout, null,callback);
        }

        private VALRELIOMessage CreateVALRELIOMessage(Message msg)
        {
            return new VALRELIOMessage(msg)
            {
                TimeToReachQueue = _timeToReachQueue,
                TimeToBeReceived = _timeToBeReceived
            };
        }
    }

    /// <summary>
    /// IAsyncResult for one request: the receive loop stores the reply and calls SetCompleted, and
    /// a synchronous sender waits on AsyncWaitHandle.
    /// </summary>
    public class MessageProcessAsyncResult : IAsyncResult
    {
        private Message _rawMessage;

        private Action<ReplyMessage> _action;
        private ReplyMessage _returnMessage;

        private ManualResetEvent _asyncHandle;

        internal Message RawMessage
        {
            get { return _rawMessage; }
        }

        public MessageProcessAsyncResult(Message msg, Action<ReplyMessage> action)
        {
            _rawMessage = msg;
            _action = action;
        }

        internal ReplyMessage ReturnMessage
        {
            get { return _returnMessage; }
            set { _returnMessage = value; }
        }


        #region IAsyncResult 成员

        public object AsyncState
        {
            // Exposes the reply, which is null until completion.
            get { return _returnMessage; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                // The handle is created on first use by whichever of this getter or SetCompleted
                // runs first; as a manual-reset event it stays signalled, so a wait that starts
                // after completion returns at once.
                InitWaitHandle();
                return _asyncHandle;
            }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }

        private bool _isCompleted;
        public bool IsCompleted
        {
            get { return _isCompleted; }
        }

        public  void SetCompleted()
        {

            // The flag is set and the event signalled before the callback runs, so a synchronous
            // waiter is released even if the callback throws.
            _isCompleted = true;
            InitWaitHandle();
            _asyncHandle.Set();
            if (_action != null)
            {
                _action(_returnMessage);
            }
        }

        private void InitWaitHandle()
        {
            // Locking on this instance keeps two threads from creating two events, which would
            // leave one of them never signalled.
            lock (this)
            {
                if (_asyncHandle == null)
                {
                    _asyncHandle = new ManualResetEvent(false);
                }
            }
        }

        #endregion
    }
}
