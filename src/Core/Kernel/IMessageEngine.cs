/*
 * Exposes a dispatcher and a listener, takes engine and queue configuration, and runs between
 * Start and Stop.
 */
using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Runtime.Messaging.Core.Kernel.Channels;

namespace VALRELIO.Runtime.Messaging.Core.Kernel
{
    public interface IMessageEngine
    {       
        IMessageDispatcher Dispatcher { get; }

        IMessageListener Listener { get; }

        void LoadFromConfig(MessageEngineConfig engineConfig, MessageQueueConfig queueConfig);

        void Start();

        void Stop();
    }
}
