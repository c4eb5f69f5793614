/*
 * Carries the outcome of processing another message: the id of the message being answered, a fault
 * flag and an optional exception, on top of the base Message fields. It serializes by writing
 * these three values under fixed keys after the base data, and the protected constructor reads the
 * same keys back.
 */
using System;
using System.Runtime.Serialization;

namespace VALRELIO.Runtime.Messaging.Core {
    [Serializable]
    public class ReplyMessage : Message {
        private string _replyedMessageId;
        private bool _isFault;
        private Exception _error;

        /// <summary>
        /// The constructor is internal, and it stores isFault and exception as given without
        /// checking that they agree.
        /// </summary>
        internal ReplyMessage(string replyedMessageId, bool isFault, Exception exception) {
            _replyedMessageId = replyedMessageId;
            _isFault = isFault;
            _error = exception;
        }

        public string ReplyedMessageId {
            get {
                return _replyedMessageId;
            }
        }
        public bool IsFault {
            get {
                return _isFault;
            }
        }
        public Exception Error {
            get {
                return _error;
            }
        }

        protected ReplyMessage(SerializationInfo info, StreamingContext context)
            : base(info, context) {
            // The keys must match those written in GetObjectData, because a missing key makes the
            // SerializationInfo getters throw.
            _isFault = info.GetBoolean("IsFault");
            _replyedMessageId = info.GetString("ReplyedMessageId");
            _error = (Exception)info.GetValue("Error", typeof(Exception));
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
            info.AddValue("IsFault", _isFault);
            info.AddValue("ReplyedMessageId", _replyedMessageId);
            info.AddValue("Error", _error);
        }
    }
}
