namespace VALRELIO.Runtime.Messaging.Core.Kernel
{
    /// <summary>
    /// 消息提供者 
    /// </summary>
    public interface IMessagingProvider
    {
        /// <summary>
        /// 消息提供者名称
        /// </summary>
        string ProviderName { get; }

        /// <summary>
        /// 创建消息客户端
        /// </summary>
        IMessageClient CreateClient();
    }
}
