/*
 * Wraps another message for the RPC path, together with the queue it is sent on, an optional
 * response queue and timing values. Serialization writes only each queue's key and persistent
 * mode. The deserialization constructor reopens the queues through RpcMessageQueue.Open, so the
 * queues themselves never travel in the stream. The send queue must be set before serializing; the
 * response queue may be null.
 */
namespace VALRELIO.Runtime.Messaging.Core.Kernel
{
    using Instruments;
    using Instruments.Rpc;
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class RpcProxyMessage : Message
    {
        public override String MessageType
        {
            get
            {
                return "valrelio_proxy";
            }
            set
            {
                // The type string is fixed; assigning it always throws NotSupportedException.
                throw new NotSupportedException("不支持设置RpcProxyMessage消息的类型");
            }
        }

        /// <summary>
        /// Hides Message.Body with a typed view over the same storage; if a non-Message object was
        /// stored through the base property, this getter throws InvalidCastException.
        /// </summary>
        public new Message Body
        {
            get
            {
                return (Message)base.Body;
            }
            set
            {
                base.Body = value;
            }
        }

        /// <summary>
        /// 发送队列
        /// </summary>
        internal RpcMessageQueue SendQueue
        {
            get
            {
                return this._sendQueue;
            }
            set
            {
                this._sendQueue = value; 
            }
        }

        /// <summary>
        /// 响应队列
        /// </summary>
        internal RpcMessageQueue ResponseQueue
        {
            get
            {
                return this._responseQueue;
            }
            set
            {
                this._responseQueue = value;
            }
        }

        /// <summary>
        /// 消息的发送时间
        /// </summary>
        public DateTime SendTime
        {
            get
            {
                return this._sendTime;
            }
            set
            {
                this._sendTime = value;
            }
        }

        /// <summary>
        /// 消息的到达服务端队列时间
        /// </summary>
        public TimeSpan TimeToReachQueue
        {
            get
            {
                return this._timeToReachQueue;
            }
            set
            {
                this._timeToReachQueue = value;
            }
        }

        /// <summary>
        /// 接收消息的花费时间
        /// </summary>
        public TimeSpan TimeToBeReceived
        {
            get
            {
                return this._timeToBeReceived;
            }
            set
            {
                this._timeToBeReceived = value;
            }
        }

        private RpcMessageQueue _sendQueue;

        private RpcMessageQueue _responseQueue;

        /// <summary>
        /// The three timing fields are not written by GetObjectData, so a deserialized copy holds
        /// DateTime.MinValue and TimeSpan.Zero.
        /// </summary>
        private DateTime _sendTime;

        private TimeSpan _timeToReachQueue;

        private TimeSpan _timeToBeReceived;

        /// <summary>
        /// The base constructor still runs, so a new proxy message gets its own From and UniqueId
        /// headers.
        /// </summary>
        public RpcProxyMessage()
        {
        }

        protected RpcProxyMessage(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Field names here must match those written by GetObjectData; the send queue key and
            // mode are always present.
            var sendQueueKey = (RemoteQueueKey2)info.GetValue("SendQueueKey", typeof(RemoteQueueKey2));
            var sendPersistentMode = (PersistentMode)info.GetValue("SendQueuePersistentMode", typeof(PersistentMode));

            _sendQueue = RpcMessageQueue.Open(sendQueueKey,sendPersistentMode);

            var responseQueueKey = (RemoteQueueKey2)info.GetValue("ResponseQueueKey", typeof(RemoteQueueKey2));
            // GetObjectData writes a null key, and no mode, when there is no response queue. The key
            // is read before the mode so that the mode is never requested when it was not written.
            if (responseQueueKey == null)
            {
                _responseQueue = null;
            }
            else
            {
                var responsePersistentMode = (PersistentMode)info.GetValue("ResponseQueuePersistentMode", typeof(PersistentMode));

                _responseQueue = RpcMessageQueue.Open(responseQueueKey, responsePersistentMode);
            }
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // A null send queue makes this line throw NullReferenceException, so SendQueue must be
            // assigned before the message is serialized.
            info.AddValue("SendQueueKey", this._sendQueue.Key);
            info.AddValue("SendQueuePersistentMode", this._sendQueue.PersistentMode);
            // Writing null here, rather than leaving the entry out, lets the reader always request
            // the key and decide from it whether a mode follows.
            info.AddValue("ResponseQueueKey", this._responseQueue != null ? this._responseQueue.Key : null);
            if (this._responseQueue != null)
            {
                info.AddValue("ResponseQueuePersistentMode", this._responseQueue.PersistentMode);
            }
        }
    }
}
