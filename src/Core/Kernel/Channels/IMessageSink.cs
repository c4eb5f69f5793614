/*
 * SendMailSink and SendSMSink implement it: LoadFromConfig reads their settings, and Process
 * handles one message.
 */
using VALRELIO.Runtime.Config.Runtime;

namespace VALRELIO.Runtime.Messaging.Core.Kernel.Channels
{
    public interface IMessageSink
    {
        void Process(Message msg);

        /// <summary>
        /// 从配置文件中读取出相关属性，并设定其值
        /// </summary>        
        void LoadFromConfig(SinkConfig sinkCfg);
    }
}
