/*
 * Defines a serializable mail message body holding recipients, sender, subject, body or template
 * with arguments, and optional credentials. Callers fill it directly or through the
 * CreateMailMessage factories. The custom ISerializable pair writes each field under a string key
 * and rebuilds it. Credentials are stored as separate strings only when present, so a message
 * without them round-trips with none.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Runtime.Serialization;

namespace VALRELIO.Runtime.Messaging
{
    [Serializable]
    public class VALRELIOMailMessage : ISerializable
    {
        /// <summary>
        /// Null unless set; when null, no credential entries are written during serialization.
        /// </summary>
        private NetworkCredential _credentials;
        //收件人
        private MailAddressCollection _to;
        private MailAddressCollection _cc;
        private MailAddressCollection _bcc;
        private MailAddressCollection _replyTo;
        //发件人
        private MailAddress _sender;
        /// <summary>
        /// Has no setter; it is filled only by deserialization, and From falls back to Sender while
        /// it is null.
        /// </summary>
        private MailAddress _from;

        private MailPriority _priority;
        private string _subject;
        private string _body;
        private bool _isBodyHtml;
        private string _templateName;
        private IDictionary<string, object> _arguments;

        /// <summary>
        /// Starts with empty recipient collections, Normal priority, a plain-text body and an empty
        /// argument dictionary, so the collection getters never return null on a new instance.
        /// </summary>
        public VALRELIOMailMessage()
        {
            _to = new MailAddressCollection();
            _cc = new MailAddressCollection();
            _bcc = new MailAddressCollection();
            _replyTo = new MailAddressCollection();

            _priority = MailPriority.Normal;
            _isBodyHtml = false;
            _arguments = new Dictionary<string, object>();
        }

        public NetworkCredential Credentials
        {
            get { return _credentials; }
            set { _credentials = value; }
        }

        /// <summary>
        /// No setter; recipients are added to this collection, and both CreateMailMessage factories
        /// add their to array with AddRange.
        /// </summary>
        public MailAddressCollection To
        {
            get { return _to; }
        }

        public MailAddressCollection CC
        {
            get { return _cc; }
        }

        public MailAddressCollection Bcc
        {
            get { return _bcc; }
        }

        internal MailAddressCollection ReplyTo
        {
            get { return _replyTo; }
        }

        public MailAddress Sender
        {
            get { return _sender; }
            set { _sender = value; }
        }

        internal MailAddress From
        {
            // Returns _from when set, otherwise Sender, so a message built by callers reports its
            // Sender as From.
            get { return _from??Sender; }
        }

        internal Encoding Encoding
        {
            // Always UTF-8; there is no way to choose another encoding.
            get { return Encoding.UTF8; }
        }

        internal MailPriority Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }

        public string Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }

        public string Body
        {
            get { return _body; }
            set { _body = value; }
        }

        public bool IsBodyHtml
        {
            get { return _isBodyHtml; }
            set { _isBodyHtml = value; }
        }

        public string TemplateName
        {
            get { return _templateName; }
            set { _templateName = value; }
        }

        public IDictionary<string, object> Arguments
        {
            get { return _arguments; }
        }
        /// <summary>
        /// Plain-body variant: TemplateName stays null and Arguments stays empty.
        /// </summary>
        public static VALRELIOMailMessage CreateMailMessage(MailAddress[] to, string subject, string body, bool isBodyHtml = false)
        {
            VALRELIOMailMessage result = new VALRELIOMailMessage();
            result.To.AddRange(to);
            result.Subject = subject;
            result.Body = body;
            result.IsBodyHtml = isBodyHtml;
            return result;
        }
        /// <summary>
        /// Template variant: Body stays null, and each argument pair is copied into the message's
        /// own dictionary; a null arguments throws in the loop.
        /// </summary>
        public static VALRELIOMailMessage CreateMailMessage(MailAddress[] to, string subject, string templateName, IDictionary<string, object> arguments, bool isBodyHtml)
        { 
            VALRELIOMailMessage result = new VALRELIOMailMessage();
            result.To.AddRange(to);
            result.Subject = subject;
            result.TemplateName = templateName;
            result.IsBodyHtml = isBodyHtml;
            foreach (var item in arguments)
            {
                result.Arguments.Add(item.Key, item.Value);
            }
            return result;
        }
        /// <summary>
        /// Every key except the credential ones must be present, because GetValue and GetString
        /// throw a SerializationException for a missing name.
        /// </summary>
        private VALRELIOMailMessage(SerializationInfo info, StreamingContext context)
        {
            this._arguments = (IDictionary<string, object>)info.GetValue("Arguments", typeof(IDictionary<string, object>));
            this._bcc = (MailAddressCollection)info.GetValue("Bcc", typeof(MailAddressCollection));
            this._body = info.GetString("Body");
            this._cc = (MailAddressCollection)info.GetValue("CC", typeof(MailAddressCollection));
            this._from = (MailAddress)info.GetValue("From", typeof(MailAddress));
            this._isBodyHtml = info.GetBoolean("IsBodyHtml");
            this._priority = (MailPriority)info.GetValue("Priority", typeof(MailPriority));
            this._replyTo = (MailAddressCollection)info.GetValue("ReplyTo", typeof(MailAddressCollection));
            this._sender = (MailAddress)info.GetValue("Sender", typeof(MailAddress));
            this._subject = info.GetString("Subject");
            this._templateName = info.GetString("TemplateName");
            this._to = (MailAddressCollection)info.GetValue("To", typeof(MailAddressCollection));
            bool hasCredentials = false;
            // SerializationInfo offers no contains check, so the entries are scanned for the
            // user-name key to learn whether credentials were written. The password and domain
            // keys are then read, since the writer always adds all three together.
            foreach (SerializationEntry entry in info)
            {
                if (entry.Name == "Credentials_UserName")
                {
                    hasCredentials = true;
                    break;
                }
            }
            if (hasCredentials)
            {
                string username = info.GetString("Credentials_UserName");
                string password = info.GetString("Credentials_Password");
                string domain = info.GetString("Credentials_Domain");
                _credentials = new NetworkCredential(username, password, domain);
            }
        }
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Arguments", _arguments);            
            info.AddValue("Bcc", _bcc);
            info.AddValue("Body", _body);
            info.AddValue("CC", _cc);
            info.AddValue("From", _from);
            info.AddValue("IsBodyHtml", _isBodyHtml);
            info.AddValue("Priority", _priority);
            info.AddValue("ReplyTo", _replyTo);
            info.AddValue("Sender", _sender);
            info.AddValue("Subject", _subject);
            info.AddValue("TemplateName", _templateName);
            info.AddValue("To", _to);
            // The credential is written as three strings, user name, password and domain, and the
            // reading constructor builds a new NetworkCredential from them.
            if (_credentials != null)
            {
                info.AddValue("Credentials_UserName", _credentials.UserName);
                info.AddValue("Credentials_Password", _credentials.Password);
                info.AddValue("Credentials_Domain", _credentials.Domain);
            }
        }
    }

}
