/*
 * Creates senders for short messages, instant messages and mail, each wrapping a client obtained
 * from the provider registered under the name messaging.
 */
using VALRELIO.Runtime.Messaging.Core.Kernel;

namespace VALRELIO.Runtime.Messaging {
    public class MessageSenderFactory {
        internal const string MessagingProviderName = "messaging";

        /// <summary>
        /// 创建一个SMSender. 
        /// </summary>
        public static ISMSender CreateSMSender() {
            var client = CreateMessageClient();
            return new DefaultSMSender(client);
        }

        /// <summary>
        /// 创建一个IMSender. 
        /// </summary>
        public static IIMSender CreateIMSender() {
            var client = CreateMessageClient();
            return new DefaultIMSender(client);
        }

        /// <summary>
        /// 创建一个Mail Sender
        /// </summary>
        public static IMailSender CreateMailSender() {
            var client = CreateMessageClient();
            return new DefaultMailSender(client);
        }
        /// <summary>
        /// 创建消息客户端。
        /// </summary>
        public static IMessageClient CreateMessageClient() {
            var provider = MessagingProviderManager.GetProvider(MessagingProviderName);
            // When no provider is registered under that name, the client comes from
            // NopMessageProvider.Instance instead of the code dereferencing null.
            if(provider == null) {
                provider = NopMessageProvider.Instance;
            }
            var c = provider.CreateClient();

            return c;
        }
    }
    
}
