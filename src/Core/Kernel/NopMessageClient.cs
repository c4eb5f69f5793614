/*
 * Implements the message client with methods that return at once: nothing is sent, broadcast or
 * queued, and no reply callback is ever called.
 */
namespace VALRELIO.Runtime.Messaging.Core.Kernel
{
    using System;

    internal class NopMessageClient : IMessageClient
    {
        public void Send(Message msg)
        {
        }

        public void Send(Message msg, String hostName)
        {
        }

        public void SendAsync(Message msg)
        {
        }

        public void SendAsync(Message msg, String hostName)
        {
        }

        /// <summary>
        /// The action is never invoked, so a caller waiting on a reply will not get one.
        /// </summary>
        public void SendAsync(Message msg, Action<ReplyMessage> action)
        {
        }

        public void SendAsync(Message msg, String hostName, Action<ReplyMessage> action)
        {
        }

        public void Broadcast(Message msg)
        {
        }

        public void Broadcast(Message msg, String[] hostNames)
        {
        }
    }
}
