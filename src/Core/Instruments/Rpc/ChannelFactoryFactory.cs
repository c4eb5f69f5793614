/*
 * Keeps one opened WCF ChannelFactory per binding and address. A cached factory that is no longer
 * Opened is discarded, and a replacement is created under a double-checked lock.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace VALRELIO.Runtime.Messaging.Core.Instruments.Rpc
{
	internal class ChannelFactoryFactory<T>
	{
		private Binding _binding;

		private string _queueServiceUrl;

		private ChannelFactory<T> _channelFactory;

		public ChannelFactoryFactory(Binding binding, string queueServiceUrl)
		{
			_binding = binding;
			_queueServiceUrl = queueServiceUrl;
		}

		public ChannelFactory<T> GetChannelFactory()
		{
			var channelFactory = _channelFactory;
			// Any state other than Opened, such as Faulted or Closed, causes the factory to be
			// aborted and replaced.
			if (channelFactory != null && channelFactory.State != CommunicationState.Opened)
			{
				channelFactory.Abort();
				lock (this)
				{
					// 其他线程可能已换上新开的工厂，只清除自己读到的那个
					if (_channelFactory == channelFactory)
					{
						_channelFactory = null;
					}
				}
			}

			if (_channelFactory == null)
			{
				lock (this)
				{
					if (_channelFactory == null)
					{
						EnsureChannelFactoryOpen();
					}
				}
			}
			return _channelFactory;
		}

		private void EnsureChannelFactoryOpen()
		{
			var channelFactory = new ChannelFactory<T>(_binding, _queueServiceUrl);
			channelFactory.Open();
			// The field is assigned only after Open succeeds, so a failed Open leaves it null and
			// the next call tries again.
			_channelFactory = channelFactory;
		}
	}
}
