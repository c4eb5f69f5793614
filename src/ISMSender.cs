namespace VALRELIO.Runtime.Messaging
{
    /// <summary>
    /// 短消息发送器
    /// </summary>
    public interface ISMSender
    {
        /// <summary>
        /// 异步发送短消息
        /// </summary>
        void SendSMMessageAsync(GTPSMMessage sms);
    }
}
