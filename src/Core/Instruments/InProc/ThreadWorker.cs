/*
 * Adapts an action on an InProcAsyncResult to a thread-pool callback, ignoring the pool's state
 * argument and passing the stored result instead.
 */
using System;

namespace VALRELIO.Runtime.Messaging.Core.Instruments.InProc
{
	internal class ThreadWorker
	{
		private Action<InProcAsyncResult> _action;
        
		private InProcAsyncResult _result;

		public ThreadWorker(Action<InProcAsyncResult> action, InProcAsyncResult result)
		{
			_action = action;
			_result = result;
		}

		public void ThreadWorkerRun(object state)
		{
			_action(_result);
		}
	}
}
