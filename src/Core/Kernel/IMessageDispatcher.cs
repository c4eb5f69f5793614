/*
 * Accepts messages through Dispatch, takes MessageChannel registrations, and loads its settings
 * from a MessageDispatcherConfig.
 */
using VALRELIO.Runtime.Messaging.Core.Kernel.Channels;
using VALRELIO.Runtime.Config.Runtime;

namespace VALRELIO.Runtime.Messaging.Core.Kernel
{
    public interface IMessageDispatcher
    {
        void Dispatch(Message msg);
        void LoadFromConfig(MessageDispatcherConfig config);
        void RegisterChannel(MessageChannel channel);
    }    
}
