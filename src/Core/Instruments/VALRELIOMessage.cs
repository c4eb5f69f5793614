/*
 * Message envelope carrying a body, a send time, expiry spans and an optional response queue. The
 * response queue is held both as a live object and as its key plus persistence mode. Only the key
 * and mode are serialized, so after deserialization GetResponseQueue reopens the queue from them
 * on first use.
 */
using System;
using System.Runtime.Serialization;
using VALRELIO.Runtime.Messaging.Core.Instruments.InProc;

namespace VALRELIO.Runtime.Messaging.Core.Instruments
{
	[Serializable]
	public class VALRELIOMessage : ISerializable
	{
		private object _body;

		private DateTime _sendTime;

		/// <summary>
		/// Not serialized; InitResponseQueue rebuilds it when it is needed.
		/// </summary>
		private VALRELIOMessageQueue _responseQueue;

		private QueueKey _responseQueueKey;

		private PersistentMode _persistentMode;

		private TimeSpan _timeToReachQueue;

		private TimeSpan _timeToBeReceived;

		public object Body
		{
			get { return _body; }
			set{ _body = value; }
		}

		public DateTime SendTime
		{
			get { return _sendTime; }
			internal set { _sendTime = value; }
		}

		public VALRELIOMessage(object body)
		{
			_body = body;
			// Local time, not UTC.
			_sendTime = DateTime.Now;
		}

		public VALRELIOMessageQueue GetResponseQueue()
		{
			// A cached queue takes precedence, so changing ResponseQueueKey afterwards does not
			// change what is returned.
			if (_responseQueue != null)
			{
				return _responseQueue;
			}
			InitResponseQueue();
			return _responseQueue;
		}

		public void SetResponseQueue(VALRELIOMessageQueue queue)
		{
			_responseQueue = queue;
			if (queue != null)
			{
				_responseQueueKey = queue.Key;
				_persistentMode = queue.PersistentMode;
			}
			else
			{
				// Clearing resets the mode to Memory and drops the key, so a later
				// InitResponseQueue has nothing to open.
				_persistentMode = PersistentMode.Memory;
				_responseQueueKey = null;
			}
		}

		private void InitResponseQueue()
		{
			if (_responseQueueKey == null)
			{
				// With no key, the response queue stays null.
				return;
			}
			// A RemoteQueueKey2 opens an RPC queue with the stored mode. Any other key must be a
			// LocalQueueKey or the cast throws, and it opens a SQL or memory queue according to
			// the mode.
			if (_responseQueueKey is RemoteQueueKey2)
			{
				_responseQueue = Rpc.RpcMessageQueue.Open((RemoteQueueKey2) _responseQueueKey, _persistentMode);
			}
			else
			{
				if (_persistentMode == PersistentMode.SQL)
				{
					_responseQueue = SQLMessageQueue.Open((LocalQueueKey) _responseQueueKey);
				}
				else
				{
					_responseQueue = MemoryMessageQueue.Open((LocalQueueKey) _responseQueueKey);
				}
			}
		}

		internal QueueKey ResponseQueueKey
		{
			get { return _responseQueueKey; }
			set { _responseQueueKey = value; }
		}

		internal PersistentMode PersistentMode
		{
			get { return _persistentMode; }
			set { _persistentMode = value; }
		}

		public TimeSpan TimeToReachQueue
		{
			get { return _timeToReachQueue; }
			set { _timeToReachQueue = value; }
		}

		public TimeSpan TimeToBeReceived
		{
			get { return _timeToBeReceived; }
			set { _timeToBeReceived = value; }
		}

		#region ISerializable实现

		protected VALRELIOMessage(SerializationInfo info, StreamingContext context)
		{
			// The names read here must match those written by GetObjectData.
			_body = info.GetValue("Body", typeof (object));
			_persistentMode = (PersistentMode) info.GetValue("PersistentMode", typeof (PersistentMode));
			_responseQueueKey = (QueueKey) info.GetValue("ResponseQueueKey", typeof (QueueKey));
			_sendTime = info.GetDateTime("SendTime");
			_timeToBeReceived = (TimeSpan) info.GetValue("TimeToBeReceived", typeof (TimeSpan));
			_timeToReachQueue = (TimeSpan) info.GetValue("TimeToReachQueue", typeof (TimeSpan));
		}

		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Body", _body);
			info.AddValue("PersistentMode", _persistentMode);
			info.AddValue("ResponseQueueKey", _responseQueueKey);
			info.AddValue("SendTime", _sendTime);
			info.AddValue("TimeToBeReceived", _timeToBeReceived);
			info.AddValue("TimeToReachQueue", _timeToReachQueue);
		}

		#endregion
	}
}
