/*
 * Delivers the mail carried in a message body over SMTP, using settings that LoadFromConfig must
 * fill before Process runs. When RcptServer is configured, every attempt goes to that server, with
 * credentials if RcptServerNeedAuthentication is true. Otherwise, server addresses come from
 * DnsAPI.ResolveMxAddress for the domain of the configured from address. Both paths build a
 * System.Net.Mail message in CreateMailMessage, try up to RetryCount + 1 times, and return the
 * last exception instead of throwing it; Process then records that exception in
 * MessageContext.Current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Mail;

using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Runtime.Messaging.Core.Kernel.Channels;
using VALRELIO.Runtime.Messaging.Core;
using System.Security;

namespace VALRELIO.Runtime.Messaging
{
    internal class SendMailSink : IMessageSink
    {
        /// <summary>
        /// When non-empty, Process sends through this server instead of through the looked-up
        /// servers.
        /// </summary>
        private string _rcptServer;        
        /// <summary>
        /// Default sender used when the mail has no From; its domain also drives the server lookup
        /// in SendMailByHost.
        /// </summary>
        private string _fromAddress;
        private string _fromDisplayName;
        private string _rcptUser;
        /// <summary>
        /// Filled character by character from RcptPassword, and only when authentication is on.
        /// </summary>
        private SecureString _rcptPwd;
        private bool _rcptServerNeedAuthentication;
        /// <summary>
        /// Extra attempts after the first; 3 when the setting doesn't parse, giving 4 attempts in
        /// all.
        /// </summary>
        private int _retryCount;

        #region IMessageSink 成员

        public void Process(Core.Message msg)
        {
            VALRELIOMailMessage valrelioMailMsg = msg.Body as VALRELIOMailMessage;
            Exception lastError = null;

            // A null or empty RcptServer falls back to the server lookup path.
            if (!string.IsNullOrEmpty(_rcptServer))
            {
                lastError = SendMailByRcpt(valrelioMailMsg);
            }
            else
            {
                lastError = SendMailByHost(valrelioMailMsg);
            }

            // Failures are recorded rather than thrown, so the caller of Process sees no exception
            // from a failed send.
            if (lastError != null)
            {
                MessageContext.Current.AddError(lastError);
            }
        }

        /// <summary>
        /// Returns null on success, otherwise the lookup exception or the exception from the last
        /// send attempt.
        /// </summary>
        private Exception SendMailByHost(VALRELIOMailMessage mailInfo)
        {
            System.Net.Mail.MailAddress fromAddr = new System.Net.Mail.MailAddress(_fromAddress, _fromDisplayName);

            int retryIndex = _retryCount;

            Exception result = null;

            bool success = false;

            // The lookup uses the host part of the configured from address; the ref argument is
            // not read again afterwards.
            string rcptHost = fromAddr.Host;

            string[] rcptAddress = null;

            try
            {
                rcptAddress = DnsAPI.ResolveMxAddress(ref rcptHost);
                success = true;
            }
            catch (Exception ex)
            {
                success = false;
                result = ex;
            }

            if (success)
            {
                success = false;

                // One MailMessage is built once and reused for every attempt.
                MailMessage mailMsg = CreateMailMessage(mailInfo);

                int index = 0;

                // Runs at most RetryCount + 1 times; index walks the server list once and then
                // stays on the last entry, so with 2 servers and RetryCount 3 the attempts go to
                // servers 0, 1, 1, 1.
                while (!success && retryIndex >= 0)
                {
                    string currentServer = rcptAddress[index];

                    if (index < rcptAddress.Length - 1)
                    {
                        index++;
                    }

                    try
                    {
                        // A new SmtpClient for each attempt targets the server chosen for that
                        // attempt and is disposed by using.
                        using (SmtpClient smtp = new SmtpClient(currentServer))
                        {
                            smtp.Send(mailMsg);
                        }

                        success = true;
                        // Clearing result makes a success that follows failed attempts return
                        // null.
                        result = null;
                    }
                    catch (Exception exSend)
                    {
                        success = false;
                        result = exSend;
                    }
                    finally
                    {
                        // Decrementing in finally counts every attempt, successful or not.
                        retryIndex--;
                    }
                }
                mailMsg.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Same retry count as SendMailByHost, but every attempt reuses one SmtpClient aimed at
        /// RcptServer.
        /// </summary>
        private Exception SendMailByRcpt(VALRELIOMailMessage mailInfo)
        {            
        
            SmtpClient smtp = new SmtpClient(_rcptServer);           

            MailMessage mailMsg = CreateMailMessage(mailInfo);

            if (_rcptServerNeedAuthentication)
            {
                // When the mail names a Sender, the mail's own Credentials are used; otherwise the
                // configured RcptUser and password are used.
                if (mailInfo.Sender != null)
                {
                    smtp.Credentials = (ICredentialsByHost)mailInfo.Credentials;
                }
                else
                {
                    smtp.Credentials = (ICredentialsByHost)new NetworkCredential(_rcptUser, _rcptPwd);
                }
            }

            int retryIndex = _retryCount;
            Exception result = null;
            bool success = false;

            while (!success && retryIndex >= 0)
            {
                try
                {
                    smtp.Send(mailMsg);
                    success = true;
                    result = null;
                }
                catch (Exception exSend)
                {
                    success = false;
                    result = exSend;
                }
                finally
                {
                    retryIndex--;
                }
            }
            smtp.Dispose();
            mailMsg.Dispose();
           
            return result;
        }

        /// <summary>
        /// Copies the mail fields into a new System.Net.Mail.MailMessage, which the caller must
        /// dispose.
        /// </summary>
        private MailMessage CreateMailMessage(VALRELIOMailMessage mailInfo)
        {
            MailMessage msg = new MailMessage();

            // The mail's own From takes precedence; the configured address and display name are
            // the fallback.
            if (mailInfo.From != null)
            {
                var from=mailInfo.From;
                msg.From = new System.Net.Mail.MailAddress(from.Address, from.DisplayName);
            }
            else
            {
                msg.From = new System.Net.Mail.MailAddress(_fromAddress, _fromDisplayName);
            }

            if (mailInfo.Sender != null)
            {
                var sender = mailInfo.Sender;
                if (sender != null)
                {
                    msg.Sender = new System.Net.Mail.MailAddress(sender.Address, sender.DisplayName);
                }
            }

            // MailAddressCollectionExtensions.AddRange rebuilds each address from its Address and
            // DisplayName.
            msg.To.AddRange(mailInfo.To);
            msg.CC.AddRange(mailInfo.CC);
            msg.Bcc.AddRange(mailInfo.Bcc);

            // Priority is mapped by name, not by number: Enum.Parse throws ArgumentException for
            // any name System.Net.Mail.MailPriority lacks; Normal, Low and High all exist there.
            msg.Priority = (System.Net.Mail.MailPriority)Enum.Parse(typeof(System.Net.Mail.MailPriority),mailInfo.Priority.ToString());

            msg.Body = GetMailBody(mailInfo);

            msg.IsBodyHtml = mailInfo.IsBodyHtml;
            msg.Subject = mailInfo.Subject;

            // One encoding serves both the subject and the body.
            msg.BodyEncoding = mailInfo.Encoding;
            msg.SubjectEncoding = mailInfo.Encoding;

            return msg;
        }

        private string GetMailBody(VALRELIOMailMessage mailInfo)
        {
            return mailInfo.Body;
        }

        public void LoadFromConfig(Config.Runtime.SinkConfig sinkCfg)
        {
            _rcptServer = sinkCfg.Properties.GetValue("RcptServer");            
            _fromAddress = sinkCfg.Properties.GetValue("FromAddress");
            _fromDisplayName = sinkCfg.Properties.GetValue("FromDisplayName");           
            // Any value bool.TryParse rejects, null included, leaves authentication off.
            if (!bool.TryParse(sinkCfg.Properties.GetValue("RcptServerNeedAuthentication"), out _rcptServerNeedAuthentication))
            {
                _rcptServerNeedAuthentication = false;
            }
            
            // User and password are read only when authentication is on; otherwise _rcptUser and
            // _rcptPwd stay unset.
            if (_rcptServerNeedAuthentication)
            {
                _rcptUser = sinkCfg.Properties.GetValue("RcptUser");
                _rcptPwd = new SecureString();
                string pwd = sinkCfg.Properties.GetValue("RcptPassword");

                // A null or empty password leaves an empty SecureString.
                if (!string.IsNullOrEmpty(pwd))
                {
                    foreach (var ch in pwd)
                    {
                        _rcptPwd.AppendChar(ch);
                    }
                }

            }

            // A value int.TryParse rejects, null included, gives 3 retries, that is, 4 attempts.
            if (!int.TryParse(sinkCfg.Properties.GetValue("RetryCount"), out _retryCount))
            {
                _retryCount = 3;//默认重试次数
            }
        }

        #endregion
    }

    /// <summary>
    /// Used by CreateMailMessage to copy addresses into a System.Net.Mail collection, building a
    /// new address object for each item instead of adding the source objects.
    /// </summary>
    internal static class MailAddressCollectionExtensions
    {
        public static void AddRange(this System.Net.Mail.MailAddressCollection coll, MailAddressCollection collection)
        {
            foreach (MailAddress item in collection)
            {
                coll.Add(new System.Net.Mail.MailAddress(item.Address, item.DisplayName));
            }
        }
    }
}
