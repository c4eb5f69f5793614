/*
 * Receives messages over WCF and hands each one to the in-process queue of the queue its host
 * serves. The host's key comes from the current operation context. A remote response queue key is
 * replaced by an opened RPC queue. The message then goes to the "$Private@" local queue through
 * the two delegates, which must be set before any call arrives.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;

using VALRELIO.Runtime.Messaging.Core.Instruments.InProc;

namespace VALRELIO.Runtime.Messaging.Core.Instruments.Rpc.ServiceModel
{
    /// <summary>
    /// 远程消息队列的WCF服务：把收到的消息放进本机所服务队列的本地队列。
    /// </summary>
    public class RpcMessageQueueService : IRpcMessageQueueService
    {
        /// <summary>
        /// 按键打开应答队列，由RPC监听者设置
        /// </summary>
        internal static Func<RemoteQueueKey2, RpcMessageQueue> _getRpcResponseQueueInstance;

        /// <summary>
        /// 按键打开本地队列，由RPC监听者设置
        /// </summary>
        internal static Func<LocalQueueKey, InProcMessageQueue> _getLocalSendQueueInstance;

        public void Send(VALRELIOMessage valrelioMessage)
        {
            Enqueue(valrelioMessage, ServedQueueKey());
        }

        public IAsyncResult BeginSend(VALRELIOMessage valrelioMessage, AsyncCallback callback, object asyncState)
        {
            // Read here, on the calling thread, because OperationContext.Current is tied to the
            // thread running the operation and the task may run elsewhere.
            QueueKey servedKey = ServedQueueKey();
            Task task = Task.Factory.StartNew(state => Enqueue(valrelioMessage, servedKey), asyncState);
            if (callback != null)
            {
                // The callback receives the task itself as the IAsyncResult, and the task carries
                // asyncState.
                task.ContinueWith(t => callback(t));
            }
            return task;
        }

        /// <summary>
        /// GetResult rethrows a failure from Enqueue as the original exception, not wrapped in an
        /// AggregateException.
        /// </summary>
        public void EndSend(IAsyncResult result)
        {
            ((Task)result).GetAwaiter().GetResult();
        }

        private static QueueKey ServedQueueKey()
        {
            return ((MessageQueueServiceHost)OperationContext.Current.Host).Key;
        }

        private static void Enqueue(VALRELIOMessage valrelioMessage, QueueKey servedKey)
        {
            var responseQueueKey = valrelioMessage.ResponseQueueKey as RemoteQueueKey2;
            if (responseQueueKey != null)
            {
                // Replaces the key with an opened RpcMessageQueue, so a reply sent to it goes back
                // through the RPC path.
                valrelioMessage.SetResponseQueue(_getRpcResponseQueueInstance(responseQueueKey));
            }
            _getLocalSendQueueInstance(new LocalQueueKey("$Private@" + servedKey.QueueName)).Send(valrelioMessage);
        }
    }
}
