using System;
using System.ServiceModel;

using VALRELIO.Runtime.Messaging.Core;

namespace VALRELIO.Runtime.Messaging.Core.Kernel
{
    /// <summary>
    /// 用于传输消息至MQ的消息客户端
    /// </summary>
    public interface IMessageClient
    {
        /// <summary>
        /// 发送消息,支持RPC调用
        /// </summary>
        void Send(Message msg);

        /// <summary>
        /// 将消息发送至指定主机上
        /// </summary>
        void Send(Message msg, string hostName);

        /// <summary>
        /// 异步发送消息
        /// </summary>
        void SendAsync(Message msg);

        /// <summary>
        /// 将消息发送至指定主机上
        /// </summary>
        void SendAsync(Message msg, string hostName);

        /// <summary>
        /// 异步发送消息，并在收到回复时设置回调的操作
        /// </summary>
        void SendAsync(Message msg, Action<ReplyMessage> action);

        /// <summary>
        /// 发送消息到指定的主机，并在收到回复时设置回调的操作
        /// </summary>
        void SendAsync(Message msg, string hostName, Action<ReplyMessage> action);

        /// <summary>
        /// 广播消息
        /// </summary>
        [Obsolete("功能未完成，不建议使用")]
        void Broadcast(Message msg);

        /// <summary>
        /// 广播消息至指定的主机
        /// </summary>
        [Obsolete("功能未完成，不建议使用")]
        void Broadcast(Message msg, string[] hostNames);
    }
}
