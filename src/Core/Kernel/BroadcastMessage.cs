/*
 * Marks a message as a broadcast event: its type string is fixed, and the serialization
 * constructor only hands the stream to Message, as there is no extra state.
 */
namespace VALRELIO.Runtime.Messaging.Core.Kernel
{
    using Instruments;
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// 自定义广播事件消息
    /// </summary>
    [Serializable]
    internal class BroadCastMessage : Message
    {
        public BroadCastMessage()
        {
        }

        protected BroadCastMessage(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override String MessageType
        {
            get
            {
                return "valrelio_event";
            }
            set
            {
                // Any assignment fails, so callers cannot retag a broadcast as another kind of
                // message.
                throw new NotSupportedException("不支持设置EventMessage消息的类型");
            }
        }
    }
}
