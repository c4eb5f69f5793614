/*
 * Completion token for in-process receives. A pool thread stores the message and then calls
 * SetCompleted, which marks the result done, signals the wait handle if one exists and runs the
 * callback. The wait handle is created only when someone asks for it.
 */
using System;
using System.Threading;
using VALRELIO.Runtime.Messaging.Core.Instruments;

namespace VALRELIO.Runtime.Messaging.Core.Instruments.InProc
{
	internal class InProcAsyncResult : IAsyncResult
	{
		private ManualResetEvent _asyncHandle;
        
        private VALRELIOMessage _valrelioMessage;

        private bool _isCompleted;
        
        private AsyncCallback _asyncCallbackAction;

        private object _asyncState;

        private readonly object _syncRoot = new object();

        public WaitHandle AsyncWaitHandle
        {
            get { InitWaitHandle(); return _asyncHandle; }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }
        

		internal VALRELIOMessage Message
		{
			get{ return _valrelioMessage;}
			set{ _valrelioMessage = value;}
		}

		internal InProcAsyncResult(AsyncCallback callback, object asyncState)
		{
			_asyncCallbackAction = callback;
			_asyncState = asyncState;
		}

        public bool IsCompleted
        {
        	get { return _isCompleted; }
        }

        internal void SetCompleted()
        {
        		// The flag and the handle check share a lock with InitWaitHandle. A handle created
        		// concurrently therefore either exists here and is Set, or is created afterwards
        		// already signaled.
        		lock (_syncRoot)
        		{
        			_isCompleted = true;
        			if (_asyncHandle != null)
        			{
        				_asyncHandle.Set();
        			}
        		}
        		// The callback runs outside the lock, on the thread that completed the receive.
        		if (_asyncCallbackAction != null)
        		{
        			_asyncCallbackAction(this);
        		}
        }

        private void InitWaitHandle()
        {
            lock (_syncRoot)
            {
                if (_asyncHandle == null)
                {
                    // Because the handle starts in the completed state, a handle requested after
                    // completion does not block.
                    _asyncHandle = new ManualResetEvent(_isCompleted);
                }
            }
        }

		#region IAsyncResult接口

		public object AsyncState
		{
			get { return _asyncState; }
		}

		#endregion
	}
}
