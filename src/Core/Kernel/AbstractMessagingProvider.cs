/*
 * Provider contract: configured through LoadFromConfig by subclasses or code in this assembly,
 * after which it exposes its engine and creates messaging clients.
 */
using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Runtime.Messaging.Core.Instruments.InProc;

namespace VALRELIO.Runtime.Messaging.Core.Kernel
{
	public abstract class AbstractMessagingProvider : IMessagingProvider
	{
		public abstract string ProviderName
		{
			get; 
		}

		protected internal abstract IMessageEngine Engine
		{
			get;
		}
		
		protected internal abstract void LoadFromConfig(MessagingProviderConfig config);

		public abstract IMessageClient CreateClient();

	}
}
