/*
 * Base contract for every queue kind: a key, a persistence mode, synchronous send and receive, and
 * an asynchronous receive pair. It also holds one BinaryFormatter shared by all subclasses.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace VALRELIO.Runtime.Messaging.Core.Instruments
{
	public abstract class VALRELIOMessageQueue
	{
		private QueueKey _key;

		private static IFormatter _formatter;

		/// <summary>
		/// Sentinel that subclasses compare against to mean waiting without a deadline.
		/// </summary>
		public static readonly TimeSpan InfiniteTimeout = TimeSpan.MaxValue;

		internal abstract PersistentMode PersistentMode { get;}

		static VALRELIOMessageQueue()
		{
			_formatter = new BinaryFormatter();
		}

		protected VALRELIOMessageQueue(QueueKey key)
		{
			Key = key;
		}

		public QueueKey Key
		{
			get { return _key; }
			set { _key = value; }
		}

		protected static IFormatter Formatter
		{
			// A single static instance serves every queue and every thread.
			get { return _formatter; }
		}

		public abstract void Send(VALRELIOMessage valrelioMessage);

		public abstract VALRELIOMessage Receive();

		public abstract IAsyncResult BeginReceive(TimeSpan timeout, object asyncState, AsyncCallback callback);
		
		public abstract VALRELIOMessage EndReceive(IAsyncResult ar);
		
	}
}
