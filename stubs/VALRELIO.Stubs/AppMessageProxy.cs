// Stand-in for the IM server's client library, which can't be had here. Each call is delivered,
// with every field, as one line to the outbox file that the host's "IM.Outbox" app setting names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VALRELIO.IM.Message
{
    public class IM_UserUUID
    {
        public long nPlatID;
        public long nUserID;
        public string strUserName;
    }

    public class IM_AppInfo
    {
        public string strFromApp;
        public string strAppCode;
        public string strAppTitle;
    }

    public class IM_MsgSetInfo
    {
        public int nReserveDays;
        public bool bOnlyToOnline;
        public bool bOpenAsURL;
        public bool bReadReply;
    }

    public class IM_MsgRecerverList
    {
        internal readonly List<IM_UserUUID> Receivers = new List<IM_UserUUID>();

        public void AddReceiver(long platId, long userId)
        {
            Receivers.Add(new IM_UserUUID { nPlatID = platId, nUserID = userId });
        }
    }

    public class AppMessageProxy
    {
        private static readonly object _outboxLock = new object();

        public void SendCommonMessage(IM_UserUUID sender, IM_MsgRecerverList receivers, IM_AppInfo app, IM_MsgSetInfo msgSet, string customInfo, string content)
        {
            Deliver("SendCommonMessage", Fields(sender, receivers, app, msgSet, customInfo, content));
        }

        public void SendPopupMessage(IM_UserUUID sender, IM_MsgRecerverList receivers, IM_AppInfo app, IM_MsgSetInfo msgSet, string customInfo, string content)
        {
            Deliver("SendPopupMessage", Fields(sender, receivers, app, msgSet, customInfo, content));
        }

        public void SendCountChangeMessage(IM_UserUUID sender, IM_MsgRecerverList receivers, IM_AppInfo app, string customInfo)
        {
            Deliver("SendCountChangeMessage", Fields(sender, receivers, app, null, customInfo, null));
        }

        public void DBMsgCancel(string customInfo, string catalog, bool partialMatch)
        {
            Deliver("DBMsgCancel", "customInfo=" + customInfo, "catalog=" + catalog, "partialMatch=" + partialMatch);
        }

        private static string[] Fields(IM_UserUUID sender, IM_MsgRecerverList receivers, IM_AppInfo app, IM_MsgSetInfo msgSet, string customInfo, string content)
        {
            var fields = new List<string>
            {
                "sender=" + sender.nPlatID + ":" + sender.nUserID + ":" + sender.strUserName,
                "receivers=" + string.Join(",", receivers.Receivers.Select(r => r.nPlatID + ":" + r.nUserID)),
                "fromApp=" + app.strFromApp,
                "appCode=" + app.strAppCode,
                "appTitle=" + app.strAppTitle
            };
            if (msgSet != null)
            {
                fields.Add("reserveDays=" + msgSet.nReserveDays);
                fields.Add("onlyToOnline=" + msgSet.bOnlyToOnline);
                fields.Add("openAsURL=" + msgSet.bOpenAsURL);
                fields.Add("readReply=" + msgSet.bReadReply);
            }
            fields.Add("customInfo=" + customInfo);
            if (content != null)
            {
                fields.Add("content=" + content);
            }
            return fields.ToArray();
        }

        private static void Deliver(string call, params string[] fields)
        {
            string outbox = VALRELIO.Stubs.HostSettings.Get("IM.Outbox");
            if (string.IsNullOrEmpty(outbox))
            {
                throw new InvalidOperationException("The IM stand-in has no outbox: set the IM.Outbox app setting.");
            }
            string record = call + "\t" + string.Join("\t", fields.Select(f => f.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n")));
            lock (_outboxLock)
            {
                File.AppendAllText(outbox, record + Environment.NewLine);
            }
        }
    }
}
