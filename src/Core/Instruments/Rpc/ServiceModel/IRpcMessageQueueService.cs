/*
 * WCF service contract for sending a message remotely, either through the synchronous Send or
 * through the BeginSend/EndSend asynchronous pair. The synchronous Send requests no message
 * protection and uses NetDataContract serialization.
 */
using System;

using System.ServiceModel;

namespace VALRELIO.Runtime.Messaging.Core.Instruments.Rpc.ServiceModel
{
    [ServiceContract(Namespace = "http://www.braletor.com/rpc/queue/public/")]
    public interface IRpcMessageQueueService
    {
        [OperationContract(ProtectionLevel = System.Net.Security.ProtectionLevel.None)]
        [NetDataContractFormat()]
        void Send(VALRELIOMessage valrelioMessage);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginSend(VALRELIOMessage valrelioMessage, AsyncCallback callback, Object asyncState);

        void EndSend(IAsyncResult result);
    }
}
