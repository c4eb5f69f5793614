/*
 * Ties the messaging providers to the runtime lifecycle: on start they are loaded from the system
 * config and started, and on stop they are stopped.
 */
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.Messaging.Core.Kernel;


namespace VALRELIO.Runtime.Messaging
{
    class MessagingStartupListener:AbstractRuntimeListener
    {
        public override void OnStart(RuntimeEventArgs e)
        {
            MessagingProviderManager.LoadFromConfig(e.SysConfig);
            MessagingProviderManager.Start();
        }

        public override void OnRefresh(RuntimeEventArgs e)
        {
            // Stop comes first, so the running providers are shut down before the config is loaded
            // again and the providers restarted.
            MessagingProviderManager.Stop();
            MessagingProviderManager.LoadFromConfig(e.SysConfig);
            MessagingProviderManager.Start();
        }

        public override void OnStop(RuntimeEventArgs e)
        {
            MessagingProviderManager.Stop();
        }
    }
}
