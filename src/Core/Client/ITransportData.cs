/*
 * Carries one Message, exposed read-only through the Message property.
 */
namespace VALRELIO.Runtime.Messaging.Core.Client
{
    public interface ITransportData
    {
        Message Message { get; }
    }
}
