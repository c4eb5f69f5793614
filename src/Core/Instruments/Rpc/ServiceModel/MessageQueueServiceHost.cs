using System;
using System.IO;
using System.ServiceModel;
using System.Transactions;

namespace VALRELIO.Runtime.Messaging.Core.Instruments.Rpc.ServiceModel
{
    /// <summary>
    /// 服务一个远程消息队列的WCF宿主，地址为 common/queues/{队列名}.wsx
    /// </summary>
    internal class MessageQueueServiceHost : ServiceHost
    {
        private readonly RemoteQueueKey2 _key;

        public MessageQueueServiceHost(Type serviceType, Uri queueAddress)
            : base(serviceType, queueAddress)
        {
            _key = new RemoteQueueKey2(queueAddress.Port, Path.GetFileNameWithoutExtension(queueAddress.AbsolutePath));
        }

        /// <summary>
        /// Mono's ServiceHost leaves an ambient transaction on the thread that opens it, which the
        /// SQLite queue connections opened later on that thread would enlist in: the caller's is restored.
        /// </summary>
        protected override void OnOpen(TimeSpan timeout)
        {
            Transaction ambient = Transaction.Current;
            base.OnOpen(timeout);
            Transaction.Current = ambient;
        }

        /// <summary>
        /// 本宿主所服务的队列
        /// </summary>
        public RemoteQueueKey2 Key
        {
            get { return _key; }
        }
    }
}
