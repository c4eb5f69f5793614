/*
 * Lets an object receive its AbstractMessagingProvider through SetProvider.
 */
namespace VALRELIO.Runtime.Messaging.Core.Kernel
{
    internal interface IProviderAware
    {
        void SetProvider(AbstractMessagingProvider provider);
    }
}
