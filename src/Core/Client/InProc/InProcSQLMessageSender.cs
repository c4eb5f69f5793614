/*
 * In-process sender whose queues are SQLMessageQueue instances opened by LocalQueueKey; keys,
 * wrapping and reply handling come from InProcMessageSender.
 */
using VALRELIO.Runtime.Messaging.Core.Instruments;
using VALRELIO.Runtime.Messaging.Core.Instruments.InProc;

namespace VALRELIO.Runtime.Messaging.Core.Client.InProc
{
    class InProcSQLMessageSender : InProcMessageSender
    {
        /// <summary>
        /// 根据key取得队列
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        protected sealed override VALRELIOMessageQueue GetMessageQueue(LocalQueueKey key)
        {

            SQLMessageQueue messageQueue = SQLMessageQueue.Open(key);
            return messageQueue;
        }

    }
}
