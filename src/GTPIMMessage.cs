/*
 * Defines the serializable IM message body and its count-change variant. Callers fill the
 * properties or use a CreateIMMessage factory. The custom ISerializable pair writes and reads
 * every field under a named string key, and the derived count-change message reuses the base pair
 * and adds its Title. The two key sets must stay identical, because the reading constructor asks
 * for each key and a missing one makes deserialization fail.
 */
using System;
using System.Collections.Generic;
using System.Text;
using VALRELIO.IM.Message;
using System.Runtime.Serialization;
using VALRELIO.Services.AccessGate.Api;
using VALRELIO.Runtime.Messaging.Core.Kernel.Channels;
using VALRELIO.Runtime.Messaging.Core;

namespace VALRELIO.Runtime.Messaging
{
    [Serializable]
    public class GTPIMMessage : ISerializable
    {
        private long _sender;
        private string _fromUserName;
        /// <summary>
        /// A HashSet, so adding the same receiver id twice keeps one entry; To exposes it as
        /// ICollection&lt;long&gt; with no setter, so callers add ids to this existing set.
        /// </summary>
        private HashSet<long> _to;
        private string _content;
        private string _fromApp;
        private int _reserveDays;
        private bool _onlyToOnline;
        private bool _openAsURL;
        private string _catalog;
        private string _templateName;
        private string _customInfo;
        /// <summary>
        /// Arguments has no setter; callers and the template factory fill this same dictionary.
        /// </summary>
        private IDictionary<string,object> _arguments;
        private bool _partialMatch;

        public GTPIMMessage()
        {
            _to = new HashSet<long>();
            _arguments = new Dictionary<string, object>();
        }

        public long Sender
        {
            get { return _sender; }
            set { _sender = value; }
        }

        public string FromUserName
        {
            get { return _fromUserName; }
            set { _fromUserName = value; }
        }

        public ICollection<long> To
        {
            get { return _to; }
        }

        public string Content
        {
            get { return _content; }
            set { _content = value; }
        }

        public string FromApp
        {
            get { return _fromApp; }
            set { _fromApp = value; }
        }
        public int ReserveDays
        {
            get { return _reserveDays; }
            set { _reserveDays = value; }
        }
        public bool OnlyToOnline
        {
            get { return _onlyToOnline; }
            set { _onlyToOnline = value; }
        }
        public bool OpenAsURL
        {
            get { return _openAsURL; }
            set { _openAsURL = value; }
        }
        public string Catalog
        {
            get { return _catalog; }
            set { _catalog = value; }
        }
        public string TemplateName
        {
            get { return _templateName; }
            set { _templateName = value; }
        }
        public string CustomInfo
        {
            get { return _customInfo; }
            set { _customInfo = value; }
        }
        public IDictionary<string, object> Arguments
        {
            get { return _arguments; }
        }
        public bool PartialMatch
        {
            get { return _partialMatch; }
            set { _partialMatch = value; }
        }
        public static GTPIMMessage CreateIMMessage(long[] to, string content)
        {
            GTPIMMessage result = new GTPIMMessage();
            // A null to array throws here, and duplicate ids collapse into one receiver: for to =
            // {5, 7, 5} the To set ends up holding 5 and 7.
            foreach (long t in to)
            {
                result.To.Add(t);
            }
            result.Content = content;
            return result;
        }
        /// <summary>
        /// Template variant: Content stays null, and each argument pair is copied into the
        /// message's own dictionary, so later adding or removing entries in the caller's dictionary
        /// does not change the message.
        /// </summary>
        public static GTPIMMessage CreateIMMessage(long[] to, string templateName, IDictionary<string, object> arguments)
        {
            GTPIMMessage result = new GTPIMMessage();
            foreach(long t in to)
            {
                result.To.Add(t);
            }
            result.TemplateName = templateName;
            foreach (var item in arguments)
            {
                result.Arguments.Add(item.Key, item.Value);
            }
            return result;
        }
        /// <summary>
        /// Reading side of the custom serialization. Every key written by GetObjectData must be
        /// present, since GetValue and the typed getters throw a SerializationException for a
        /// missing name. The open-as-URL flag is keyed OpenAsUrl on both sides, unlike the property
        /// name.
        /// </summary>
        protected GTPIMMessage(SerializationInfo info, StreamingContext context)
        {
            this._arguments = (IDictionary<string, object>)info.GetValue("Arguments", typeof(IDictionary<string, object>));
            this._content = info.GetString("Content");
            this._fromApp = info.GetString("FromApp");
            this._onlyToOnline = info.GetBoolean("OnlyToOnline");
            this._openAsURL = info.GetBoolean("OpenAsUrl");
            this._catalog = info.GetString("Catalog");
            this._fromUserName = info.GetString("FromUserName");
            this._reserveDays = info.GetInt32("ReserveDays");
            this._sender = info.GetInt64("Sender");
            this._templateName = info.GetString("TemplateName");
            this._customInfo = info.GetString("CustomInfo");
            this._to = (HashSet<long>)info.GetValue("To", typeof(HashSet<long>));
            this._partialMatch = (bool)info.GetValue("PartialMatch", typeof(bool));
        }
        /// <summary>
        /// The explicit interface member only forwards to the protected GetObjectData, so a derived
        /// class can call the base writer and then add its own entries.
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            GetObjectData(info, context);
        }
        protected void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Arguments", _arguments);
            info.AddValue("Content", _content);
            info.AddValue("FromApp", _fromApp);
            info.AddValue("OnlyToOnline", _onlyToOnline);
            info.AddValue("OpenAsUrl", _openAsURL);
            info.AddValue("Catalog", _catalog);
            info.AddValue("FromUserName", _fromUserName);
            info.AddValue("ReserveDays", _reserveDays);
            info.AddValue("Sender", _sender);
            info.AddValue("TemplateName", _templateName);
            info.AddValue("CustomInfo", _customInfo);
            info.AddValue("To", _to);
            info.AddValue("PartialMatch", _partialMatch);
        }
    }

    /// <summary>
    /// Adds a Title to the IM body. It re-declares ISerializable, so the formatter calls its own
    /// explicit GetObjectData instead of the base one.
    /// </summary>
    [Serializable]
    public class GTPIMCountChangeMessage : GTPIMMessage, ISerializable
    {
        private string _title;
        public GTPIMCountChangeMessage()
        {
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        /// <summary>
        /// Private deserialization constructor; the base constructor reads all shared keys first,
        /// then Title is read.
        /// </summary>
        private GTPIMCountChangeMessage(SerializationInfo info, StreamingContext context):base(info, context)
        {
            this._title = info.GetString("Title");
        }
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Writes every base key through the protected GetObjectData and then Title, so the
            // base constructor finds all the keys it needs.
            GetObjectData(info, context);
            info.AddValue("Title", _title);
        }
    }
}
