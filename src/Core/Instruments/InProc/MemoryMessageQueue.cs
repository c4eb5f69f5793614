/*
 * Keeps messages in a process-wide ConcurrentQueue per key. Open returns the one cached instance
 * for a key, Send enqueues, and receivers dequeue in first-in, first-out order. The queue object
 * itself serves as the monitor the base class waits on.
 */
using System.Collections;
using System.Collections.Concurrent;
using VALRELIO.Runtime.Common.Logging;

namespace VALRELIO.Runtime.Messaging.Core.Instruments.InProc
{
	internal class MemoryMessageQueue : InProcMessageQueue
	{
		private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<MemoryMessageQueue>();

		private static Hashtable _queueCache;

		private ConcurrentQueue<VALRELIOMessage> _messageQueue;

		

		static MemoryMessageQueue()
		{
			_queueCache = new Hashtable(System.StringComparer.OrdinalIgnoreCase);
		}

		protected override object SyncObject
		{
			// Each instance locks its own queue, so waiters on one key are not woken by sends to
			// another key.
			get { return _messageQueue; }
		}
		
		private MemoryMessageQueue(QueueKey key) : base(key)
		{
			_messageQueue = new ConcurrentQueue<VALRELIOMessage>();
		}

		internal override PersistentMode PersistentMode
		{
			get { return PersistentMode.Memory; }
		}

		protected override void InnerSend(VALRELIOMessage valrelioMessage)
		{
			_messageQueue.Enqueue(valrelioMessage);
		}
		
		protected override VALRELIOMessage InnerReceiveAction()
		{
			VALRELIOMessage valrelioMessage;
			if (!_messageQueue.TryDequeue(out valrelioMessage))
			{
				valrelioMessage = null;
			}
			return valrelioMessage;
		}

		

		internal static MemoryMessageQueue Open(LocalQueueKey key)
		{
			// The first read is unlocked, and the locked re-check ensures only one instance is
			// created and added per key.
			MemoryMessageQueue queue = (MemoryMessageQueue) _queueCache[key];
			if (queue == null)
			{
				lock (_queueCache)
				{
					queue = (MemoryMessageQueue) _queueCache[key];
					if (queue == null)
					{
						queue = new MemoryMessageQueue(key);
						_queueCache.Add(key, queue);
					}
				}
			}
			logger.WriteTraceLog(LogLevel.Detail, m => { m("成功打开队列[{0}]", key); });
			return queue;
		}
	}
}
