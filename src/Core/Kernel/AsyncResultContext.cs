/*
 * Keeps one process-wide, thread-safe map from string keys to objects that TryAdd fills and
 * TryRemove drains.
 */
using System;
using System.Collections.Concurrent;
namespace VALRELIO.Runtime.Messaging.Core.Kernel
{
    internal class AsyncResultContext
    {
        static ConcurrentDictionary<String, Object> _instance;

        static AsyncResultContext()
        {
            _instance = new ConcurrentDictionary<string, object>();
        }

        /// <summary>
        /// Returns false, leaving the stored value, when the key already exists.
        /// </summary>
        internal static Boolean TryAdd(String key, Object value)
        {
            return _instance.TryAdd(key, value);
        }

        internal static Boolean TryRemove(String key, out Object value)
        {
            return _instance.TryRemove(key, out value);
        }
    }
}
