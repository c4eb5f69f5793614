/*
 * Defines the base message, which carries string headers, a type string, an object body and a
 * retry count, and serializes them by name. A new message gets the local host name and a fresh
 * identifier in its headers. A deserialized one keeps the sender's headers, because the
 * serialization constructor does not run the default constructor. Subclasses extend serialization
 * by overriding the protected GetObjectData and chaining a serialization constructor.
 */
namespace VALRELIO.Runtime.Messaging.Core
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class Message : ISerializable
    {
        private int _retryCount;

        private MessageHeaderCollection _headers;
        /// <summary>
        /// 消息类型
        /// </summary>
        private String _messageType;

        private Object _body;

        public Message()
        {
            // The virtual factory lets subclasses supply their own header collection; it is called
            // from this constructor, before subclass constructor bodies run.
            this._headers = this.CreateMessageHeaderCollection();
            // HostName is null until MessagingProviderManager.LoadFromConfig has run; in that case
            // the From header holds null.
            _headers.Add(Const.From, Kernel.MessagingProviderManager.HostName);
            // Format "N" writes the Guid as 32 hexadecimal digits without hyphens.
            _headers.Add(Const.UniqueId, Guid.NewGuid().ToString("N"));

        }

        internal String From
        {
            get 
            {
                return this.Headers.Get(Const.From);
            }
        }

        internal String UniqueId
        {
            get 
            {
                return this.Headers.Get(Const.UniqueId);
            }
        }

        internal Int32 RetryCount
        {
            get
            {
                return this._retryCount;
            }
        }

        /// <summary>
        /// Not synchronized; the count is serialized, so it travels with the message.
        /// </summary>
        internal void IncrementRetryCount()
        {
            this._retryCount++;
        }

        internal class Const
        {
            public const String From = "$From";

            public const String IsSync = "$IsSync";

            public const String IsBroadcast = "$IsBroadcast";

            public const String UniqueId = "UniqueIdentitfier";
        }


        /// <summary>
        /// 创建一个消息
        /// </summary>
        /// <returns>消息实例</returns>
        public static Message CreateMessage()
        {
            return new Message();
        }

        protected virtual MessageHeaderCollection CreateMessageHeaderCollection()
        {
            return new MessageHeaderCollection();
        }

        /// <summary>
        /// 消息头集合
        /// </summary>
        public MessageHeaderCollection Headers
        {
            get
            {
                return this._headers;
            }
        }

        /// <summary>
        /// 消息的版本号
        /// </summary>
        public Int32 MessageVersion
        {
            // Fixed and not serialized, so each end reports whatever value its own code returns.
            get
            {
                return 6;
            }
        }

        /// <summary>
        /// 消息类型
        /// </summary>
        public virtual String MessageType
        {
            get
            {
                return this._messageType;
            }
            set
            {
                this._messageType = value;
            }
        }

        /// <summary>
        /// 消息体
        /// </summary>
        public Object Body
        {
            get
            {
                return this._body;
            }
            set
            {
                this._body = value;
            }
        }

        protected Message(SerializationInfo info, StreamingContext context)
        {
            // The names read here must match those written in GetObjectData below.
            this._headers = (MessageHeaderCollection)info.GetValue("Headers", typeof(MessageHeaderCollection));
            this._messageType = info.GetString("MessageType");
            this._body = info.GetValue("Body", typeof(Object));
            this._retryCount = info.GetInt32("RetryCount");
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Routes the interface call to the virtual method, so subclass overrides such as
            // RpcProxyMessage's are used.
            this.GetObjectData(info, context);
        }

        protected virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Headers", this._headers);
            info.AddValue("MessageType", this._messageType);
            info.AddValue("Body", this._body);
            info.AddValue("RetryCount", this._retryCount);
        }
        
    }
}
