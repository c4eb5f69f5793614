/*
 * Sends a message's short-message text to each recipient through a SOAP client, using the endpoint
 * and account that LoadFromConfig reads. Process opens one client per call, makes one
 * SendSmsBySupersky call per entry in To, and then closes the client. Any failure aborts the
 * client and rethrows, so recipients after the failing one are not reached, while earlier ones
 * have already been sent.
 */
using System;
using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Runtime.Messaging.Core.Kernel.Channels;
using System.ServiceModel;
using System.ServiceModel.Channels;
using VALRELIO.Runtime.Messaging.SMMessageService;

namespace VALRELIO.Runtime.Messaging
{
    internal class SendSMSink : IMessageSink
    {                
        private string _addressURL;                
        private string _userName;
        private string _passWord;

        #region IMessageSink 成员

        public void Process(Core.Message msg)
        {
            GTPSMMessage valrelioSMMsg = msg.Body as GTPSMMessage;

            string content = GetSMContent(valrelioSMMsg);

            // https地址使用传输安全，用户名和密码不以明文传送
            BasicHttpSecurityMode securityMode = _addressURL.StartsWith(Uri.UriSchemeHttps + ":", StringComparison.OrdinalIgnoreCase)
                ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None;
            WebServiceSoapClient proxy = new WebServiceSoapClient(new BasicHttpBinding(securityMode), new EndpointAddress(_addressURL));
            try
            {
                foreach (var mobile in valrelioSMMsg.To)
                {
                    proxy.SendSmsBySupersky(mobile, content, _userName, _passWord);
                }
                proxy.Close();
            }
            catch
            {
                // Abort is used instead of Close because Close on a faulted channel can itself
                // throw.
                proxy.Abort();
                throw;
            }
        }

        private string GetSMContent(GTPSMMessage smInfo)
        {
            return smInfo.Content;
        }

        public void LoadFromConfig(Config.Runtime.SinkConfig sinkCfg)
        {            
            _addressURL = sinkCfg.Properties.GetValue("AddressURL");           
            _userName = sinkCfg.Properties.GetValue("UserName");
            // Username and password are passed as arguments on every send call.
            _passWord = sinkCfg.Properties.GetValue("PassWord");
        }

        #endregion
    }
}
