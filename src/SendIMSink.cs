/*
 * Turns a queued message whose body is an instant-message request into one call on
 * AppMessageProxy. LoadFromConfig supplies the sender id and reserve days, which Process uses when
 * the message leaves them zero or negative. Every sender and receiver is tagged with the platform
 * id that the constructor reads once.
 */
using VALRELIO.IM.Message;
using VALRELIO.Runtime.Messaging.Core;
using VALRELIO.Runtime.Messaging.Core.Kernel.Channels;
using VALRELIO.Services.AccessGate.Api;

namespace VALRELIO.Runtime.Messaging
{
    class SendIMSink : IMessageSink
    {
        private long _platID;
        private int _reserveDays;
        private long _senderId;

        public SendIMSink() {
            // Reading Value on a nullable means construction throws InvalidOperationException when
            // the platform id has no value.
            this._platID = VALRELIO.Services.AccessGate.Api.AccessGateServiceProvider.Instance.PlatId.Value;
        }
        public  void Process(VALRELIO.Runtime.Messaging.Core.Message msg) {
            AppMessageProxy proxy = new AppMessageProxy();
            GTPIMMessage info = msg.Body as GTPIMMessage;
            var imReceivers = new IM_MsgRecerverList();
            var sender = new IM_UserUUID();
            var app = new IM_AppInfo();
            var imMsg = new IM_MsgSetInfo();
            long uid = info.Sender;
            sender.nPlatID = this._platID;
            sender.nUserID = info.Sender;
            // A Sender of 0 or -1, for example, is replaced by the configured SenderId.
            if (uid <= 0L) {
                sender.nUserID = this._senderId;
            }
            foreach (long item in info.To) {
                imReceivers.AddReceiver(this._platID, item);
            }
            app.strFromApp = info.FromApp;
            app.strAppCode = info.Catalog;
            imMsg.nReserveDays = info.ReserveDays;
            if (imMsg.nReserveDays <= 0) {
                imMsg.nReserveDays = this._reserveDays;
            }
            imMsg.bOnlyToOnline = info.OnlyToOnline;
            imMsg.bOpenAsURL = info.OpenAsURL;
            imMsg.bReadReply = false;
            string imContent = this.GetIMContent(info);

            proxy.SendCommonMessage(sender, imReceivers, app, imMsg,info.CustomInfo, imContent);
        }
        private string GetIMContent(GTPIMMessage imInfo) {
            return imInfo.Content;
        }

        public  void LoadFromConfig(Runtime.Config.Runtime.SinkConfig sinkCfg)
        {
            // A missing or non-numeric ReserveDays falls back to 3 days. SenderId has no fallback,
            // so long.Parse throws when it is not a valid number.
            if (!int.TryParse(sinkCfg.Properties.GetValue("ReserveDays"), out this._reserveDays)) {
                this._reserveDays = 3;
            }
            this._senderId = long.Parse(sinkCfg.Properties.GetValue("SenderId"));
        }
    }
}
