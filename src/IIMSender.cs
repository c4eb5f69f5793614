namespace VALRELIO.Runtime.Messaging
{
    /// <summary>
    /// IM消息发送器
    /// </summary>
    public interface IIMSender
    {
        /// <summary>
        /// 异步发送IIM消息
        /// </summary>
        void SendIMMessageAsync(GTPIMMessage im);

        /// <summary>
        /// 异步发送IIM 弹出消息
        /// </summary>
        void SendIMPopupMessageAsync(GTPIMPopupMessage im);
        /// <summary>
        /// 异步发送IIM 会话消息数变更 消息
        /// </summary>
        void SendIMCountChangeMessageAsync(GTPIMCountChangeMessage im);
        /// <summary>
        /// 异步发送IIM 取消未读消息 消息
        /// </summary>
        void SendIMCancelMsgAsync(GTPIMCancelMessage im);
    }
}
