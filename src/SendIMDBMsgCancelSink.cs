/*
 * Sink that passes a cancel message's custom info, catalog and partial-match flag to
 * AppMessageProxy.DBMsgCancel; it reads no configuration.
 */
using VALRELIO.IM.Message;
using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Runtime.Messaging.Core.Kernel.Channels;
using VALRELIO.Runtime.Messaging.Core.Kernel;
using VALRELIO.Runtime.Core;
using VALRELIO.Services.AccessGate.Api;
using VALRELIO.Runtime.Messaging.Core;

namespace VALRELIO.Runtime.Messaging
{
    class SendIMDBMsgCancelSink : IMessageSink
    {
        public SendIMDBMsgCancelSink()
        {

        }

        public void Process(Message msg)
        {
            AppMessageProxy messageProxy = new AppMessageProxy();
            // Body must be a GTPIMCancelMessage; any other body makes the as-cast null, and the
            // next line throws.
            GTPIMCancelMessage bodyMessage = msg.Body as GTPIMCancelMessage;
            messageProxy.DBMsgCancel(bodyMessage.CustomInfo, bodyMessage.Catalog, bodyMessage.PartialMatch);
        }

        public void LoadFromConfig(SinkConfig sinkCfg)
        {

        }
    }
}
