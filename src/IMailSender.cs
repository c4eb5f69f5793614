namespace VALRELIO.Runtime.Messaging
{
    /// <summary>
    /// 邮件消息发送器
    /// </summary>
    public interface IMailSender
    {
        /// <summary>
        /// 异步发送邮件
        /// </summary>
        void SendMailAsync(VALRELIOMailMessage mail);
    }
}
