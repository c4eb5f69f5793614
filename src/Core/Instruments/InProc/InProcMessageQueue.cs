/*
 * Base for in-process queues. Subclasses supply storage through InnerSend and InnerReceiveAction
 * plus a monitor object, and this class adds the blocking behavior on top. Send stores a message
 * and pulses all waiters under the monitor. BeginReceive runs ReceiveAction on a thread-pool
 * thread, which polls storage and waits on the monitor until a message appears or the deadline
 * passes, then completes an InProcAsyncResult. Receive and EndReceive block on that result.
 */
using System;
using System.Threading;
using VALRELIO.Runtime.Common.Logging;

namespace VALRELIO.Runtime.Messaging.Core.Instruments.InProc
{
	internal abstract class InProcMessageQueue : VALRELIOMessageQueue
	{
		private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<InProcMessageQueue>();

		protected abstract object SyncObject { get; }

		public LocalQueueKey Key
		{
			get { return (LocalQueueKey) base.Key; }
		}

		protected InProcMessageQueue(QueueKey key) : base(key)
		{
		}

		protected void NotifyAllWorkerThreadReady()
		{
			Monitor.PulseAll(SyncObject);
		}

		/// <summary>
		/// Returns false once the deadline has passed or the wait times out, and DateTime.MaxValue
		/// means wait with no limit. Example: a deadline 5 s away that is pulsed after 3 s leaves 2
		/// s for the next wait.
		/// </summary>
		protected bool WaitMessage(DateTime deadline)
		{
			if (deadline == DateTime.MaxValue)
			{
				return Monitor.Wait(SyncObject);
			}
			TimeSpan left = deadline - DateTime.UtcNow;
			return left > TimeSpan.Zero && Monitor.Wait(SyncObject, left);
		}

		public sealed override void Send(VALRELIOMessage valrelioMessage)
		{
			logger.WriteTraceLog(LogLevel.Detail, m => { m("开始向队列[{0}]发送消息", Key); });
			try
			{
				lock (SyncObject)
				{
					InnerSend(valrelioMessage);
					// Pulsing while the lock is still held wakes every receiver waiting on this
					// monitor so it re-checks storage.
					NotifyAllWorkerThreadReady();
				}
			}
			catch (Exception ex)
			{
				logger.WriteExceptionLog(ex, m => { m("向队列[{0}]发送消息失败", Key); });
				throw;
			}
			logger.WriteTraceLog(LogLevel.Detail, m => { m("向队列[{0}]发送消息成功", Key); });
		}

		protected abstract void InnerSend(VALRELIOMessage valrelioMessage);

		private void ReceiveAction(InProcAsyncResult result, TimeSpan timeout)
		{
			VALRELIOMessage message = null;
			// 有限的超时到期后以空消息完成
			DateTime deadline = timeout == InfiniteTimeout ? DateTime.MaxValue : DateTime.UtcNow + timeout;
			lock (SyncObject)
			{
				for (;;)
				{
					message = InnerReceiveAction();
					if (message != null || !WaitMessage(deadline))
					{
						break;
					}
				}
				// After taking a message or giving up, the other waiters are woken so each
				// re-checks storage for itself.
				NotifyAllWorkerThreadReady();
			}
			logger.WriteTraceLog(LogLevel.Detail, m => { m("队列[{0}]接收到一条件消息", Key); });
			result.Message = message;
			result.SetCompleted();
		}

		protected abstract VALRELIOMessage InnerReceiveAction();

		public sealed override IAsyncResult BeginReceive(TimeSpan timeout, object asyncState, AsyncCallback callback)
		{
			var result = new InProcAsyncResult(callback, asyncState);
			ThreadWorker worker = new ThreadWorker(r => ReceiveAction(r, timeout), result);
			ThreadPool.QueueUserWorkItem(worker.ThreadWorkerRun, asyncState);
			return result;
		}

		public override VALRELIOMessage Receive()
		{
			IAsyncResult asyncResult = BeginReceive(InfiniteTimeout, null, null);
			asyncResult.AsyncWaitHandle.WaitOne();
			asyncResult.AsyncWaitHandle.Close();
			InProcAsyncResult inProcAsyncResult = (InProcAsyncResult) asyncResult;
			return inProcAsyncResult.Message;
		}

		public sealed override VALRELIOMessage EndReceive(IAsyncResult ar)
		{
			var result = ar as InProcAsyncResult;
			if (result == null)
			{
				return null;
			}
			if (!result.IsCompleted)
			{
				result.AsyncWaitHandle.WaitOne();
			}
			return result.Message;
		}
	}
}
