/*
 * Sink that turns a count-change message into a call to AppMessageProxy.SendCountChangeMessage.
 * The constructor sets _platID and LoadFromConfig supplies the fallback sender id. Process then
 * maps the body's sender, receivers, catalog, title and source app onto the proxy's arguments.
 */
using VALRELIO.IM.Message;
using VALRELIO.Runtime.Messaging.Core;
using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Runtime.Messaging.Core.Kernel.Channels;
using VALRELIO.Runtime.Core;
using VALRELIO.Services.AccessGate.Api;

namespace VALRELIO.Runtime.Messaging
{
    //处发送小数字变化的汇集器
    class SendIMCountChangeSink : IMessageSink
    {
        private long _platID;
        private long _senderId;
        public SendIMCountChangeSink()
        {
            _platID = AccessGateServiceProvider.Instance.PlatId.Value;
        }
        /// <summary>
        /// Expects msg.Body to be a GTPIMCountChangeMessage; for any other body the as-cast yields
        /// null and the first member access throws.
        /// </summary>
        public void Process(Message msg)
        {
            AppMessageProxy messageProxy = new AppMessageProxy();
            GTPIMCountChangeMessage bodyMessage = msg.Body as GTPIMCountChangeMessage;

            IM_MsgRecerverList receverList = new IM_MsgRecerverList();
            IM_UserUUID sender = new IM_UserUUID();
            IM_AppInfo appInfo = new IM_AppInfo();
            sender.nPlatID  = _platID;
            sender.nUserID = bodyMessage.Sender;
            // A sender of 0 or below falls back to the configured SenderId, so Sender 0 with
            // SenderId 1000 sends as user 1000. The fallback is 0 if LoadFromConfig was never
            // called.
            if (bodyMessage.Sender <= 0)
            {
                sender.nUserID = _senderId;
            }
            sender.strUserName = bodyMessage.FromUserName;
            foreach (long removeId in bodyMessage.To)
            {
                receverList.AddReceiver(_platID, removeId);
            }
            appInfo.strAppCode = bodyMessage.Catalog;
            appInfo.strAppTitle = bodyMessage.Title;
            appInfo.strFromApp = bodyMessage.FromApp;
            messageProxy.SendCountChangeMessage(sender, receverList, appInfo, bodyMessage.CustomInfo);
        }

        public void LoadFromConfig(SinkConfig sinkCfg)
        {
            this._senderId = long.Parse(sinkCfg.Properties.GetValue("SenderId"));
        }
    }
}
