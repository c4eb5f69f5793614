/*
 * In-process sender whose queues are MemoryMessageQueue instances opened by LocalQueueKey;
 * everything else comes from InProcMessageSender.
 */
using VALRELIO.Runtime.Messaging.Core.Instruments;
using VALRELIO.Runtime.Messaging.Core.Instruments.InProc;

namespace VALRELIO.Runtime.Messaging.Core.Client.InProc
{
    class InProcMemoryMessageSender : InProcMessageSender
    {
        protected sealed override VALRELIOMessageQueue GetMessageQueue(LocalQueueKey key)
        {
            
            MemoryMessageQueue messageQueue = MemoryMessageQueue.Open(key);
            return messageQueue;
        }

    }
}
