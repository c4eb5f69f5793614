namespace VALRELIO.Runtime.Messaging.Core.Kernel
{
    using Instruments;
    using System;

    /// <summary>
    /// 自定义广播事件消息
    /// </summary>
    internal class BroadCastMessage : Message
    {
        public override String MessageType
        {
            get
            {
                return "valrelio_event";
            }
            set
            {
                throw new NotSupportedException("不支持设置EventMessage消息的类型");
            }
        }
    }
}
