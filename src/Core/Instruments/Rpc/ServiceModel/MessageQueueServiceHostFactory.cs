/*
 * Builds a MessageQueueServiceHost for each host the web hosting layer requests. It runs the
 * callback given at construction on that host before returning it to the caller.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;

namespace VALRELIO.Runtime.Messaging.Core.Instruments.Rpc.ServiceModel
{
    /// <summary>
    /// Web宿主中创建队列的WCF宿主，并把每个宿主交给初始化方法。
    /// </summary>
    internal class MessageQueueServiceHostFactory : ServiceHostFactory
    {
        private readonly Action<ServiceHost> _initServiceHost;

        public MessageQueueServiceHostFactory(Action<ServiceHost> initServiceHost)
        {
            _initServiceHost = initServiceHost;
        }

        protected override ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            // Only the first base address is used; the host derives its queue key from that
            // address.
            var serviceHost = new MessageQueueServiceHost(serviceType, baseAddresses[0]);
            _initServiceHost(serviceHost);
            return serviceHost;
        }
    }
}
