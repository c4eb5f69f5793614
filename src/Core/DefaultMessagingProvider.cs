/*
 * Builds a provider from configuration. It creates a DefaultMessageEngine and a
 * DefaultMessageClientFactory, gives each a reference back to this provider, and then has each
 * load its own section plus the shared MessageQueue section. Clients are then produced by the
 * factory.
 */
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Runtime.Messaging.Core.Client;
using VALRELIO.Runtime.Messaging.Core.Instruments.InProc;
using VALRELIO.Runtime.Messaging.Core.Kernel;
using VALRELIO.Runtime.Messaging.Core.Server;

namespace VALRELIO.Runtime.Messaging.Core
{
	public class DefaultMessagingProvider : AbstractMessagingProvider
	{
		private static readonly IGTPLog logger =  VALRELIOLogManager.GetLogger<DefaultMessagingProvider>();

		private string _providerName;

		private IMessageEngine _engine;
		
		private IMessageClientFactory _factory;

		public override string ProviderName
		{
			get { return _providerName; }
		}

		protected internal override IMessageEngine Engine
		{
			get { return _engine; }
		}

		internal IMessageClientFactory Factory
		{
			get{ return _factory; }
		}

		/// <summary>
		/// Must run before CreateClient or Engine is used, because both fields stay null until this
		/// method sets them.
		/// </summary>
		protected internal override void LoadFromConfig(MessagingProviderConfig providerConfig)
		{
			logger.WriteTraceLog(LogLevel.Basic,m=>{ m("开始初始化消息引擎提供程序：{0}",providerConfig.ProviderName); });

			_providerName = providerConfig.ProviderName;

			

			_engine = new DefaultMessageEngine();
			(_engine as IProviderAware).SetProvider(this);
			_engine.LoadFromConfig(providerConfig.Engine,providerConfig.MessageQueue);

			
			_factory = new DefaultMessageClientFactory();
			(_factory as IProviderAware).SetProvider(this);
			_factory.LoadFromConfig(providerConfig.Client,providerConfig.MessageQueue);
		}

		public override IMessageClient CreateClient()
		{
			return _factory.CreateClient();
		}
	}
}
