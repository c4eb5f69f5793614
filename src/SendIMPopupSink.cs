/*
 * Sink that sends an IM popup through AppMessageProxy.SendPopupMessage. LoadFromConfig must run
 * before Process, since it supplies the fallback sender id and reserve days. Process copies the
 * popup body into the proxy's sender, receiver list, app info and message settings, filling gaps
 * from those defaults.
 */
using VALRELIO.IM.Message;
using VALRELIO.Runtime.Messaging.Core;
using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Runtime.Messaging.Core.Kernel.Channels;
using VALRELIO.Runtime.Core;
using VALRELIO.Services.AccessGate.Api;

namespace VALRELIO.Runtime.Messaging
{
    class SendIMPopupSink : IMessageSink
    {
        private long _platID;
        private int _reserveDays;
        private long _senderId;
        public SendIMPopupSink()
        {
            _platID = AccessGateServiceProvider.Instance.PlatId.Value;
        }
        public void Process(Message msg)
        {
            AppMessageProxy messageProxy = new AppMessageProxy();
            GTPIMPopupMessage bodyMessage = msg.Body as GTPIMPopupMessage;

            IM_MsgRecerverList receverList = new IM_MsgRecerverList();
            IM_UserUUID sender = new IM_UserUUID();
            IM_AppInfo appInfo = new IM_AppInfo();
            IM_MsgSetInfo msgSetInfo = new IM_MsgSetInfo();
            sender.nPlatID  = _platID;
            sender.nUserID = bodyMessage.Sender;
            // A sender of 0 or below means none was given, and the configured SenderId is used
            // instead.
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
            msgSetInfo.nReserveDays = bodyMessage.ReserveDays;
            // Reserve days of 0 or less fall back to the configured value. A body with 0 and a
            // config of 7 sends nReserveDays 7; with no valid config the value is 3.
            if (msgSetInfo.nReserveDays <= 0)
            {
                msgSetInfo.nReserveDays = _reserveDays;
            }
            msgSetInfo.bOnlyToOnline = bodyMessage.OnlyToOnline;
            msgSetInfo.bOpenAsURL = bodyMessage.OpenAsURL;
            //新的IM弹窗消息，不需要回复；
            msgSetInfo.bReadReply = false;
            string content = GetIMPopupContent(bodyMessage);
            messageProxy.SendPopupMessage(sender, receverList, appInfo, msgSetInfo, bodyMessage.CustomInfo, content);
        }

        private string GetIMPopupContent(GTPIMPopupMessage imInfo)
        {
            string content;
            content = imInfo.Content;
            return content;
        }

        public void LoadFromConfig(SinkConfig sinkCfg)
        {
            // A missing or non-integer ReserveDays setting falls back to 3. SenderId has no
            // fallback, and long.Parse throws unless it holds a valid integer.
            if (!int.TryParse(sinkCfg.Properties.GetValue("ReserveDays"), out _reserveDays))
            {
                _reserveDays = 3;
            }
            this._senderId = long.Parse(sinkCfg.Properties.GetValue("SenderId"));
        }
    }
}
