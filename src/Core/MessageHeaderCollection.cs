/*
 * Stores message headers as string name/value pairs in a Hashtable and serializes that table as a
 * single entry. Names starting with $ are used for internal headers such as $From.
 */
namespace VALRELIO.Runtime.Messaging.Core
{
    using System;
    using System.Collections;
    using System.Runtime.Serialization;

    /// <summary>
    /// 消息头的集合
    /// </summary>
    [Serializable]
    public class MessageHeaderCollection : ISerializable
    {
        private Hashtable _headers;

        public MessageHeaderCollection()
        {
            this._headers = new Hashtable();
        }

        /// <summary>
        /// 增加一个消息头
        /// </summary>
        /// <param name="header">消息头（名称必须不能以$开始）</param>
        /// <param name="value">消息头的值</param>
        public void Add(String header, String value)
        {
            // Hashtable.Add throws ArgumentException when the name is already present and
            // ArgumentNullException for a null name; use the indexer to overwrite.
            this._headers.Add(header, value);
        }

        /// <summary>
        /// 删除一个消息头
        /// </summary>
        /// <param name="header">消息头名</param>
        public void Remove(String header)
        {
            // Removing a header that is not present does nothing.
            this._headers.Remove(header);
        }

        /// <summary>
        /// 检查消息头集合中是否包含指定的消息头
        /// </summary>
        /// <param name="header">消息头</param>
        /// <returns>布尔值</returns>
        public Boolean Contains(String header)
        {
            return this._headers.Contains(header);
        }

        /// <summary>
        /// The getter returns null for a missing header, and the setter adds or overwrites, unlike
        /// Add.
        /// </summary>
        public String this[String key]
        {
            get 
            {
                return (String)this._headers[key];
            }
            set 
            {
                this._headers[key] = value;
            }
        }

        /// <summary>
        /// 获取消息头的值
        /// </summary>
        /// <param name="header">消息头</param>
        /// <returns>消息头的值</returns>
        public String Get(String header)
        {
            // Same lookup as the indexer getter: null when the header is absent.
            return (String)this._headers[header];
        }

        protected MessageHeaderCollection(SerializationInfo info, StreamingContext context)
        {
            // The table comes back as it was serialized, so headers keep the values the sender
            // set.
            this._headers = (Hashtable)info.GetValue("Headers", typeof(Hashtable));
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Headers", this._headers);
        }
    }
}
