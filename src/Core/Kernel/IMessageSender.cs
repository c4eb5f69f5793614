/*
 * Sender contract offering synchronous and asynchronous sends that take the message alone, a host
 * name, or a host name and port. Some async forms also take a reply callback. Configuration
 * loading and SetCenter complete it.
 */
using System;

using VALRELIO.Runtime.Messaging.Core.Kernel.Channels;
using VALRELIO.Runtime.Config.Runtime;

namespace VALRELIO.Runtime.Messaging.Core.Kernel
{
    /// <summary>
    /// 消息发送器，在消息提供者（provider）中使用。此类消息发送器的主要功能是将
    /// 发送方法的调用转换成消息（message）并传至消息队列（MQ）
    /// </summary>
    internal interface IMessageSender
    {       
        void SendMessage(Message msg);
        void SendMessage(Message msg, string hostName);
        void SendMessage(Message msg, string hostName, int port);
        void SendMessageAsync(Message msg);
        void SendMessageAsync(Message msg, Action<ReplyMessage> action);
        void SendMessageAsync(Message msg, string hostName);
        void SendMessageAsync(Message msg, string hostName, int port);
        void SendMessageAsync(Message msg, string hostName, Action<ReplyMessage> action);
        void SendMessageAsync(Message msg, string hostName, int port, Action<ReplyMessage> action);
        /// <summary>
        /// Takes the same pair of configuration objects as IMessageClientFactory.LoadFromConfig.
        /// </summary>
        void LoadFromConfig(MessageClientConfig senderConfig, MessageQueueConfig queueConfig);
        void SetCenter(string ipAddress);
    }
}
