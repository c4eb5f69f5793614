/*
 * Http or Https; values start at 1, so default(ServiceMode) matches neither.
 */
namespace VALRELIO.Runtime.Messaging.Core.Instruments.Rpc.ServiceModel
{
    public enum ServiceMode
    {
        Http = 1,

        Https = 2
    }
}
