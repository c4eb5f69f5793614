/*
 * Named pipeline that passes one message through an ordered list of sinks. A sink's exception does
 * not stop the pipeline: it is stored in the thread's MessageContext and the next sink runs, so
 * later sinks such as a reply sink can see what failed. The start and end of each message are
 * traced.
 */
using System;
using System.Linq;

using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Logging;

namespace VALRELIO.Runtime.Messaging.Core.Kernel.Channels
{
    /// <summary>
    /// 消息通道
    /// </summary>
    public class MessageChannel
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<MessageChannel>();

        public const string BroadCastChannelName = "valrelio_event";
        public const string RemoteMessageProxyChannelName = "valrelio_proxy";
        public const string ReplyChannelName = "valrelio_reply";

        private string _channelName;
        private IMessageSink[] _sinks;


        internal MessageChannel(string channelName, params IMessageSink[] sinks)
        {
            if (channelName == null)
            {
                throw new VALRELIOMessagingException("000004$CHANNNEL_NAME_IS_NULL");
            }
            this._channelName = channelName;
            // Copies the params array, so later changes to the caller's array do not alter the
            // pipeline; a null sinks array throws here.
            this._sinks = sinks.ToArray();
        }

        public void Process(Message msg)
        {
            long startTicket = logger.BeginWriteTraceLog(LogLevel.Normal, m => m("开始处理消息，消息id: {0}", msg.UniqueId));
            try
            {
                foreach (IMessageSink sink in this._sinks)
                {
                    try
                    {
                        // When a sink throws, the error goes to MessageContext.Current, which is
                        // thread-static, so the calling thread must have a context set or
                        // recording the error fails.
                        sink.Process(msg);
                    }
                    catch (Exception err)
                    {
                        //记录下来，后面的消息处理器可以知道前面的处理器的错误信息。
                        MessageContext.Current.AddError(err);
                    }
                }
            }
            finally
            {
                logger.EndWriteTraceLog(startTicket, LogLevel.Normal, m => m("结束处理消息，消息id: {0}", msg.UniqueId));
            }
        }

        #region 属性
        public string ChannelName
        {
            get { return _channelName; }
        }

        public IMessageSink[] Sinks
        {
            get { return _sinks; }
        }

        #endregion
    }
}
