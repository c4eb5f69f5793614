/*
 * Opens a local queue, named by the queue config, through the subclass's GetMessageQueue hook and
 * installs it as the queue this listener receives from.
 */
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Runtime.Messaging.Core.Instruments;
namespace VALRELIO.Runtime.Messaging.Core.Server.InProc
{
    internal abstract class InProcMessageListener : VALRELIOMessageListener
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<InProcMessageListener>();

        protected abstract VALRELIOMessageQueue GetMessageQueue(LocalQueueKey key);

        public override void LoadFromConfig(MessageListenerConfig listenerConfig, MessageQueueConfig queueConfig)
        {
            var queueName = queueConfig.QueueName;

            var queueKey = new LocalQueueKey(queueName);
            var queue = GetMessageQueue(queueKey);
            // SetMessageQueue must run before any receive call, or the receive methods find no
            // queue.
            this.SetMessageQueue(queue);

            logger.WriteTraceLog(LogLevel.Info, m => m("成功打开接收消息队列【{0}】", queueName));
        }
    }
}
