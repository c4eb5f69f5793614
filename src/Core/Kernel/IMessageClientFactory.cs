/*
 * Creates IMessageClient instances, accepts MessageChannel registrations, and loads its settings
 * from client and queue configuration.
 */
using VALRELIO.Runtime.Messaging.Core.Kernel.Channels;
using VALRELIO.Runtime.Config.Runtime;

namespace VALRELIO.Runtime.Messaging.Core.Kernel
{
    public interface IMessageClientFactory
    {
        IMessageClient CreateClient();
        void RegisterChannel(MessageChannel channel);
        void LoadFromConfig(MessageClientConfig senderConfig, MessageQueueConfig queueConfig);
    }

}
