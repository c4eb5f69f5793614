/*
 * Returns a new ServiceModelRpcMessageQueueProvider for the key on every call; no instance is
 * cached.
 */
using System.Collections.Concurrent;
using VALRELIO.Runtime.Messaging.Core.Instruments.Rpc.ServiceModel;

namespace VALRELIO.Runtime.Messaging.Core.Instruments.Rpc
{
	internal static class RpcMessageQueueProviderFactory
	{
		public static IRpcMessageQueueProvider CreateProvider(RemoteQueueKey2 key)
		{
			return new ServiceModelRpcMessageQueueProvider(key);
		}
	}
}
