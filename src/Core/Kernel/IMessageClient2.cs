using System;

namespace VALRELIO.Runtime.Messaging.Core.Kernel
{
    /// <summary>
    /// 用于传输消息至MQ的消息客户端
    /// </summary>
    public interface IMessageClient2:IMessageClient
    {
        /// <summary>
        /// 发送消息,支持RPC调用 ,指定http端口
        /// </summary>
        /// <param name="hostName">消息目的地 ，主机名</param>
        /// <param name="port">消息目的地，Http端口</param>
        void Send(Message msg, string hostName, int port);

        /// <summary>
        /// 异步发送消息，指定http端口
        /// </summary>
        void SendAsync(Message msg, string hostName, int port);

        /// <summary>
        /// 异步发送消息,设定回调对象，指定http端口
        /// </summary>
        void SendAsync(Message msg, string hostName, int port, Action<ReplyMessage> action);
    }
}
