using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Runtime.Messaging.Core.Notify;

namespace VALRELIO.Runtime.Messaging.Core.Kernel.Channels
{
    /// <summary>
    /// 消息处理槽
    /// </summary>
    public abstract class MessageSink : IMessageSink
    {
        #region IMessageSink 成员
        /// <summary>
        /// 处理消息
        /// </summary>
        public abstract void Process(Message msg);

        /// <summary>
        /// 通过配置来初始化
        /// </summary>
        public virtual void LoadFromConfig(SinkConfig sinkCfg)
        { }

        #endregion
    }
}
