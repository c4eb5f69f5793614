/*
 * Delivers an RPC proxy message to its configured target queue and, when the transport raises a
 * CommunicationException, puts it back on that queue for another attempt until the retry limit is
 * reached. The retry counter lives on the wrapped body message, so it keeps growing across resends
 * of the same body. Once the limit is passed, a failed ReplyMessage carrying the exception goes to
 * the local side of the response queue, if there is one. The limit comes from the sink's
 * "retryCount" setting and otherwise stays at three.
 */
using System;

using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Runtime.Messaging.Core.Kernel;
using VALRELIO.Runtime.Messaging.Core.Kernel.Channels;

namespace VALRELIO.Runtime.Messaging.Core.Instruments.Rpc
{
    /// <summary>
    /// 消息代理的处理通道
    /// </summary>
    internal class ProxySink : MessageSink
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<ProxySink>(); 

        #region IMessageSink 成员

        /// <summary>
        /// Retry limit, set by LoadFromConfig; the body's count is compared with &lt;=, so a limit
        /// of 3 allows three resends and the fourth failure gives up.
        /// </summary>
        private int MaxRetryCount = 3;

        public override void Process(Message msg)
        {
            RpcProxyMessage proxyMessage = (RpcProxyMessage)msg;
            //发送端队列即为配置的目标队列
            RpcMessageQueue sendQueue = proxyMessage.SendQueue;
            try
            {
                // Only CommunicationException is handled here; any other exception leaves Process
                // and is left to the caller.
                sendQueue.SendRpcMessage(proxyMessage);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                this.ResendMessage(ex, proxyMessage);
            }
        }

        #endregion

        private void ResendMessage(Exception ex, RpcProxyMessage proxyMessage)
        {
            //发送端队列即为配置的目标队列
            RpcMessageQueue sendQueue = proxyMessage.SendQueue;
            //响应端队列可空
            RpcMessageQueue responseQueue = proxyMessage.ResponseQueue;
            //从proxyMessage中抽取有用的消息属性，再发生到队列 由于原始的消息单位是GTPMessage， 
            //所以需要将messageType，sender等属性从Message中转到GTPMessage中去。
            Message targetMessage = proxyMessage.Body;
            //为了放重复的消息处理，
            //给消息添加一个重发计数器
            targetMessage.IncrementRetryCount();
            // The count was just incremented, so with the default of 3, failures one to three are
            // resent and failure four is dropped.
            if (targetMessage.RetryCount <= MaxRetryCount)
            {
                logger.WriteExceptionLog(ex, m => m("编号为:[{0}]的消息在传递时发生错误，重新放回队列中等待下一次发送", targetMessage.UniqueId));
                VALRELIOMessage valrelioMessage = new VALRELIOMessage(targetMessage)
                {
                    SendTime = proxyMessage.SendTime,
                    //因为gtpMessage是经过序列化却传输，所以sendQueue将丢失
                    Body = targetMessage,
                    TimeToBeReceived = proxyMessage.TimeToBeReceived,
                    TimeToReachQueue = proxyMessage.TimeToReachQueue
                };
                //由于该gtpMessage是重新在此发起的
                //必须重新设置gtpMessage里的响应队列，不然将导致死循环错误
                valrelioMessage.SetResponseQueue(responseQueue);

                // Resending through Send puts the rebuilt message back on the queue instead of
                // calling SendRpcMessage again directly.
                sendQueue.Send(valrelioMessage);
            }
            else
            {
                logger.WriteExceptionLog(ex, m => m("编号为:[{0}]的消息重试{1}次达到最重试次数仍然未能发送成功，放弃该消息", targetMessage.UniqueId, MaxRetryCount));
                if (responseQueue != null)
                {
                    //将结果送至响应队列
                    //结果发送到响应队列时，根据响应队列对象，选择线路，添加第一个点的映射，将结果放进去
                    var localQueue = responseQueue.GetLocalQueue();
                    // The reply carries the body's id, the error flag and the exception, so the
                    // waiting side gets a failed result instead of nothing.
                    ReplyMessage reply = new ReplyMessage(targetMessage.UniqueId, true, ex);
                    VALRELIOMessage valrelioMessage = new VALRELIOMessage(reply);
                    localQueue.Send(valrelioMessage);
                }
            }
        }

        public override void LoadFromConfig(SinkConfig sinkCfg)
        {
            base.LoadFromConfig(sinkCfg);
            string maxRetryCountStr = sinkCfg.Properties.GetValue("retryCount");
            // TryParse writes 0 into MaxRetryCount when the value is missing or not a number, so
            // the default has to be restored.
            if (!int.TryParse(maxRetryCountStr, out MaxRetryCount))
            {
                MaxRetryCount = 3;
            }
        }
    }
}
