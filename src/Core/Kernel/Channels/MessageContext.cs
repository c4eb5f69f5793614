/*
 * Per-thread state shared by the sinks that process one message: an item bag and an error list.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace VALRELIO.Runtime.Messaging.Core.Kernel.Channels
{
    /// <summary>
    /// 消息处理上下文
    /// </summary>
    public class MessageContext
    {
        /// <summary>
        /// Each thread sees its own context, and Current is null on a thread until internal code
        /// sets it.
        /// </summary>
        [ThreadStatic]
        private static MessageContext _current;

        private IDictionary _items;
        private List<Exception> _errors;

        /// <summary>
        /// Index of the first error that Error may return; ClearError moves it forward.
        /// </summary>
        private int _firstError;

        internal MessageContext()
        {
            this._items = new Hashtable();
        }

        public static MessageContext Current
        {
            get { return _current; }
            internal set { _current = value; }
        }

        public IDictionary Items
        {
            get { return _items; }
        }

        public void AddError(Exception errorInfo)
        {
            if (_errors == null)
            {
                _errors = new List<Exception>();
            }
            _errors.Add(errorInfo);
        }

        /// <summary>
        /// Clearing hides the errors recorded so far from Error, so Error returns the first error
        /// added after it; AllErrors still returns every recorded error.
        /// </summary>
        public void ClearError()
        {
            _firstError = _errors != null ? _errors.Count : 0;
        }

        public Exception[] AllErrors
        {
            get 
            {
                int errCount = _errors != null ? _errors.Count : 0;
                if (errCount == 0)
                {
                    // Returns null rather than an empty array when nothing was recorded; otherwise
                    // a copy, so callers cannot change the list.
                    return null;
                }
                else
                {
                    Exception[] ret = new Exception[errCount];
                    _errors.CopyTo(0, ret, 0, errCount);
                    return ret;
                }
            }

        }

        public Exception Error
        {
            get 
            {
                // Example: with e1 and e2 recorded, ClearError sets the index to 2, so Error is
                // null until e3 is added and then returns e3.
                if (_errors != null && _errors.Count > _firstError)
                {
                    return _errors[_firstError];
                }
                return null;
            }
        }
    }
}
