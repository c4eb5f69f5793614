using System;
using System.Collections.Generic;

namespace VALRELIO.Runtime.Common
{
    /// <summary>
    /// A dictionary that holds its values weakly: a missing or collected entry reads as null.
    /// </summary>
    public class WeakReferenceDictionary
    {
        private readonly Dictionary<object, WeakReference> _items = new Dictionary<object, WeakReference>();
        private readonly object _syncObject = new object();

        public object SyncObject
        {
            get { return _syncObject; }
        }

        public object this[object key]
        {
            get
            {
                lock (_items)
                {
                    WeakReference reference;
                    return _items.TryGetValue(key, out reference) ? reference.Target : null;
                }
            }
        }

        /// <summary>
        /// Adds the entry, or replaces one whose value was collected.
        /// </summary>
        public void Add(object key, object value)
        {
            lock (_items)
            {
                _items[key] = new WeakReference(value);
            }
        }
    }
}
