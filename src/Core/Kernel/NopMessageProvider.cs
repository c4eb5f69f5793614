/*
 * Supplies a shared provider instance whose clients discard every message; each CreateClient call
 * returns a new do-nothing client.
 */
namespace VALRELIO.Runtime.Messaging.Core.Kernel
{
    using System;
    using VALRELIO.Runtime.Messaging.Core.Instruments.Rpc;

    internal class NopMessageProvider : IMessagingProvider
    {
        public static readonly NopMessageProvider Instance = new NopMessageProvider();
  
        public IMessageClient CreateClient()
        {
            return new NopMessageClient();
        }

        /// <summary>
        /// 消息提供者的名字
        /// </summary>
        public String ProviderName
        {
            get
            {
                // This fixed name is the key RegisterProvider would store the provider under.
                return "VALRELIO_NopMessagingProvider";
            }
        }
    }
}
