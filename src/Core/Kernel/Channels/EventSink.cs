/*
 * Handles event messages by taking the EventMessage out of the message body and raising it by
 * module name, event name and arguments through BroadcastingEventManager; it reads no
 * configuration.
 */
using System.Dynamic;

using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Runtime.Messaging.Core.Notify;

namespace VALRELIO.Runtime.Messaging.Core.Kernel.Channels
{
    /// <summary>
    /// 事件消息的处理接口
    /// </summary>
    internal class EventSink : IMessageSink
    {
        #region IMessageSink 成员

        public void Process(Message msg)
        {
            EventMessage evntMsg = msg.Body as EventMessage;
            BroadcastingEventManager.DoEvent(evntMsg.ModuleName, evntMsg.EventName, evntMsg.Arguments);
        }

        public void LoadFromConfig(SinkConfig sinkCfg)
        {
        }
        #endregion
    }
}
