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

		protected void WaitMessage()
		{
			Monitor.Wait(SyncObject);
		}

		public sealed override void Send(VALRELIOMessage valrelioMessage)
		{
			logger.WriteTraceLog(LogLevel.Detail, m => { m("开始向队列[{0}]发送消息", Key); });
			try
			{
				lock (SyncObject)
				{
					InnerSend(valrelioMessage);
					NotifyAllWorkerThreadReady();
				}
			}
			catch (Exception ex)
			{
				logger.WriteExceptionLog(ex, m => { m("向队列[{0}]发送消息失败", Key); });
			}
			logger.WriteTraceLog(LogLevel.Detail, m => { m("向队列[{0}]发送消息成功", Key); });
		}

		protected abstract void InnerSend(VALRELIOMessage valrelioMessage);

		private void ReceiveAction(InProcAsyncResult result)
		{
			VALRELIOMessage message = null;
			lock (SyncObject)
			{
				for (;;)
				{
					message = InnerReceiveAction();
					if (message != null)
					{
						break;
					}
					WaitMessage();
				}
				NotifyAllWorkerThreadReady();
			}
			logger.WriteTraceLog(LogLevel.Detail, m => { m("队列[{0}]接收到一条件消息", Key); });
			result.Message = message;
			result.SetCompleted();
		}

		protected abstract VALRELIOMessage InnerReceiveAction();

		public sealed override IAsyncResult BeginReceive(TimeSpan timeout, object asyncState, AsyncCallback callback)
		{
			var result = new InProcAsyncResult(callback);
			ThreadWorker worker = new ThreadWorker(ReceiveAction, result);
			ThreadPool.QueueUserWorkItem(worker.ThreadWorkerRun, asyncState);
			return result;
		}

		public override VALRELIOMessage Receive()
		{
			IAsyncResult asyncResult = BeginReceive(InfiniteTimeout, null, null);
			asyncResult.AsyncWaitHandle.WaitOne();
			InProcAsyncResult inProcAsyncResult = (InProcAsyncResult) asyncResult;
			return inProcAsyncResult.Message;
		}

		public sealed override VALRELIOMessage EndReceive(IAsyncResult ar)
		{
			var result = ar as InProcAsyncResult;
			if (result == null || !result.IsCompleted)
			{
				return null;
			}
			return result.Message;
		}
	}
}
