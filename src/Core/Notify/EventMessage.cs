/*
 * Carries a module name, an event name and an argument dictionary, and serializes the three fields
 * by name.
 */
namespace VALRELIO.Runtime.Messaging.Core.Notify
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// 广播事件消息
    /// </summary>
    [Serializable]
    internal class EventMessage : ISerializable
    {
        private String _moduleName;

        private String _eventName;

        private IDictionary<String, Object> _arguments;

        public EventMessage()
        {
            // Arguments has no setter; callers fill this dictionary in place, as FireEvent does.
            this._arguments = new Dictionary<String, Object>();
        }

        public String ModuleName
        {
            get
            {
                return this._moduleName;
            }
            set
            {
                this._moduleName = value;
            }
        }

        public String EventName
        {
            get
            {
                return this._eventName;
            }
            set
            {
                this._eventName = value;
            }
        }

        public IDictionary<String, Object> Arguments
        {
            get
            {
                return this._arguments;
            }
        }

        /// <summary>
        /// Private is enough, because the formatter finds the serialization constructor through
        /// reflection. The names read here must match those written in GetObjectData.
        /// </summary>
        private EventMessage(SerializationInfo info, StreamingContext context)
        {
            this._moduleName = info.GetString("ModuleName");
            this._eventName = info.GetString("EventName");
            this._arguments = (IDictionary<String, Object>)info.GetValue("Arguments", typeof(IDictionary<String, Object>));
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ModuleName", this._moduleName);
            info.AddValue("EventName", this._eventName);
            // The dictionary is serialized with its contents, so every argument value must itself
            // be serializable or serialization fails.
            info.AddValue("Arguments", this._arguments);
        }
    }
}
