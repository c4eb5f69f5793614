/*
 * A queue, identified by Key, that sends transport data and receives it asynchronously:
 * BeginReceive starts a receive with a timeout and a callback, and EndReceive takes the returned
 * IAsyncResult and yields the data.
 */
using System;

using VALRELIO.Runtime.Messaging.Core.Instruments;

namespace VALRELIO.Runtime.Messaging.Core.Client
{
    public interface ITransportQueue
    {
        QueueKey Key { get; }

        /// <summary>
        /// 发送
        /// </summary>
        void Send(ITransportData tMessage);

        /// <summary>
        /// 开始接收
        /// </summary>
        IAsyncResult BeginReceive(TimeSpan timeout, AsyncCallback callback);

        /// <summary>
        /// 结束接收
        /// </summary>
        ITransportData EndReceive(IAsyncResult ar);        
    }
}
