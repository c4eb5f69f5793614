/*
 * Holds one short message to send: its recipients, either plain content or a template name with
 * arguments, a sender, extra business data and an optional reply timeout. Each CreateSMMessage
 * helper fills one of the two forms. The class serializes itself by hand, writing each field under
 * a fixed key and storing the nullable timeout as text that is parsed back on read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace VALRELIO.Runtime.Messaging {
    [Serializable]
    public class GTPSMMessage : ISerializable {
        /// <summary>
        /// Recipients are kept in a set, so adding the same one twice keeps a single entry.
        /// </summary>
        private HashSet<string> _to;
        private string _bizData;
        private TimeSpan? _replyExpiredTime;
        private string _from;
        private string _content;
        private string _templateName;
        private IDictionary<string, object> _arguments;

        public GTPSMMessage() {
            _to = new HashSet<string>();
            _arguments = new Dictionary<string, object>();
        }
        /// <summary>
        /// 接收人IM账户。
        /// </summary>
        public ICollection<string> To {
            get {
                return _to;
            }
        }
        /// <summary>
        /// 消息附加数据。
        /// </summary>
        public string BizData {
            get {
                return _bizData;
            }
            set {
                _bizData = value;
            }
        }
        /// <summary>
        /// 回复超时时间。
        /// </summary>
        public TimeSpan? ReplyExpiredTime {
            get {
                return _replyExpiredTime;
            }
            set {
                _replyExpiredTime = value;
            }
        }
        /// <summary>
        /// 发送人IM账户。
        /// </summary>
        public string From {
            get {
                return _from;
            }
            set {
                _from = value;
            }
        }
        /// <summary>
        /// 短信内容。
        /// </summary>
        public string Content {
            get {
                return _content;
            }
            set {
                _content = value;
            }
        }
        /// <summary>
        /// 短信模板名。
        /// </summary>
        public string TemplateName {
            get {
                return _templateName;
            }
            set {
                _templateName = value;
            }
        }
        /// <summary>
        /// 短信的模板中所使用的参数。
        /// </summary>
        public IDictionary<string, object> Arguments {
            get {
                return _arguments;
            }
        }
        public static GTPSMMessage CreateSMMessage(string[] to, string content) {
            var sm = new GTPSMMessage();
            // Duplicate entries in to collapse into one, and a null array throws before any field
            // is set.
            foreach (var item in to) {
                sm.To.Add(item);
            }
            sm.Content = content;

            return sm;
        }
        public static GTPSMMessage CreateSMMessage(string[] to, string templateName, IDictionary<string,object> arguments) {
            var sm = new GTPSMMessage();
            foreach (var item in to) {
                sm.To.Add(item);
            }
            sm.TemplateName = templateName;
            // Arguments are copied entry by entry, so later changes to the caller's dictionary do
            // not reach the message. Content stays null in this template form.
            foreach (KeyValuePair<string, object> item in arguments) {
                sm.Arguments.Add(item.Key, item.Value);
            }

            return sm;
        }

        private GTPSMMessage(SerializationInfo info, StreamingContext context) {
            // The keys must match those in GetObjectData. To and Arguments come back as the
            // objects that were written, so the HashSet cast holds for data produced by this
            // class.
            _arguments = (IDictionary<string, object>)info.GetValue("Arguments", typeof(IDictionary<string, object>));
            _bizData = info.GetString("BizData");
            _content = info.GetString("Content");
            _from = info.GetString("From");
            var replyExpiredTime = info.GetString("ReplyExpiredTime");
            // A null string means no timeout. Otherwise TimeSpan.Parse reads back the ToString
            // text, so 00:30:00 becomes thirty minutes.
            _replyExpiredTime = replyExpiredTime == null ? (TimeSpan?)null : TimeSpan.Parse(replyExpiredTime);
            _templateName = info.GetString("TemplateName");
            _to = (HashSet<string>)info.GetValue("To", typeof(HashSet<string>));
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("Arguments", _arguments);
            info.AddValue("BizData", _bizData);
            info.AddValue("Content", _content);
            info.AddValue("From", _from);
            // TimeSpan.ToString gives the constant format, such as 1.02:00:00 for one day and two
            // hours, which TimeSpan.Parse accepts on the read side.
            var replyExpiredTime = _replyExpiredTime.HasValue ? _replyExpiredTime.ToString() : null;
            info.AddValue("ReplyExpiredTime", replyExpiredTime);
            info.AddValue("TemplateName", _templateName);
            info.AddValue("To", _to);
        }
    }
}
