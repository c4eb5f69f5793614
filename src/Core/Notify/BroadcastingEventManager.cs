/*
 * Delivers named module events to local subscribers and sends them out as broadcasts. Subscribers
 * are grouped per module-and-event key in a shared Hashtable, each group a HashSet guarded by its
 * own lock. FireEvent packs the names and arguments into an EventMessage, wraps it in a
 * BroadCastMessage and hands it to a client of the provider named "messaging". DoEvent calls every
 * subscriber registered for a key, one after another.
 */
namespace VALRELIO.Runtime.Messaging.Core.Notify
{
    using Common.Logging;
    using Kernel;
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Net.Sockets;

    /// <summary>
    /// 广播事件管理器
    /// </summary>
    public static class BroadcastingEventManager
    {
        /// <summary>
        /// 获取日志记录者
        /// </summary>
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger(typeof(BroadcastingEventManager));

        /// <summary>
        /// 事件映射
        /// </summary>
        private static Hashtable _eventMappings = new Hashtable();

        /// <summary>
        /// 注册广播事件的处理器
        /// </summary>
        /// <param name="eventName">事件的名字</param>
        /// <param name="subscriber">时间订阅者</param>
        public static void RegisterEventSubscriber(String moduleName,String eventName, IBroadcastEventSubscriber subscriber)
        {
            // The key is built before the subscriber check, so a null moduleName or eventName
            // throws before a null subscriber is reported.
            var key = EventKey.CreateKey(moduleName, eventName);
            if (subscriber == null)
            {
                throw new ArgumentNullException("subscriber");
            }

            ICollection<IBroadcastEventSubscriber> subscribers = null;
            // Double-checked creation: the unlocked test skips the lock once the key exists, and
            // the second test under the lock stops two threads from both adding a set, which would
            // make Hashtable.Add throw.
            if (!_eventMappings.Contains(key))
            {
                
                lock (_eventMappings)
                {
                    if (!_eventMappings.Contains(key))
                    {
                        subscribers = new HashSet<IBroadcastEventSubscriber>();

                        _eventMappings.Add(key, subscribers);
                    }                      
                }
            }
            // When the set existed already or another thread created it, it is fetched from the
            // table.
            if (subscribers == null)
            {
                subscribers = (ICollection<IBroadcastEventSubscriber>)_eventMappings[key];
            }

            // The HashSet drops repeat registrations of the same subscriber instance. Adding locks
            // the set, and DoEvent enumerates a copy taken under the same lock.
            lock (subscribers)
            {
                subscribers.Add(subscriber);
            }
        }

        /// <summary>
        /// 执行事件
        /// </summary>
        /// <param name="arguments">消息</param>
        internal static void DoEvent(String moduleName,String eventName, IDictionary<String, Object> arguments)
        {
            var key = EventKey.CreateKey(moduleName, eventName);
            // A key with no registrations yields null, and the event is skipped.
            var subscribers = (ICollection<IBroadcastEventSubscriber>)_eventMappings[key];
            if (subscribers != null && subscribers.Count > 0)
            {
                List<IBroadcastEventSubscriber> copy;
                lock (subscribers)
                {
                    // Copying under the lock lets subscribers register while the event runs
                    // without invalidating this enumeration.
                    copy = new List<IBroadcastEventSubscriber>(subscribers);
                }
                foreach (var subscriber in copy)
                {
                    try
                    {
                        subscriber.DoEvent(moduleName, eventName, arguments);
                    }
                    catch (Exception ex)
                    {
                        // A failing subscriber is logged with its type and error message, and the
                        // rest still run; the exception is not rethrown.
                        logger.WriteTraceLog(LogLevel.Error, m => m("执行广播事件处理器【{0}】时出错: moduleName={1}, eventName={2}, error={3}", subscriber.GetType().FullName, moduleName, eventName, ex.Message));
                    }
                }
            }
        }

        /// <summary>
        /// 触发消息发送
        /// </summary>
        /// <param name="eventName">事件的名字</param>
        public static void FireEvent(String moduleName, String eventName)
        {
            FireEvent(moduleName, eventName, null);
        }

        public static void FireEvent(String moduleName,String eventName, IDictionary<String, Object> arguments)
        {
            // GetProvider returns null if no provider is named "messaging", and the next line then
            // throws NullReferenceException.
            var provider = MessagingProviderManager.GetProvider("messaging");
            var messageClient = provider.CreateClient();

            var body = new EventMessage();
            body.ModuleName = moduleName;
            body.EventName = eventName;
            // Arguments are copied into the event body; a null or empty dictionary sends an event
            // with no arguments.
            if (arguments != null && arguments.Count > 0)
            {
                foreach (var pair in arguments)
                {
                    body.Arguments.Add(pair.Key, pair.Value);
                }
            }

            var msg = new BroadCastMessage { Body = body };

            //消息发送出去被Dispatch监听线程给分发
            messageClient.Broadcast(msg);
        }

        /// <summary>
        /// Hashtable key for a module and event pair: Equals compares both names with string
        /// equality, and equal keys always get equal hash codes, as lookups require.
        /// </summary>
        private class EventKey
        {
            public String ModuleName { get; set; }

            public String EventName { get; set; }

            public override int GetHashCode()
            {
                Int32 hashCode = this.ModuleName == null ? 0 : this.ModuleName.GetHashCode();
                hashCode = 29 * hashCode + (this.EventName == null ? 0 : this.ModuleName.GetHashCode());

                return hashCode;
            }

            public static EventKey CreateKey(String moduleName, String eventName)
            {
                if (moduleName == null)
                {
                    throw new ArgumentNullException("moduleName");
                }
                if (eventName == null)
                {
                    throw new ArgumentNullException("eventName");
                }
                return new EventKey { ModuleName = moduleName, EventName = eventName };
            }

            public override bool Equals(object obj)
            {
                if (!(obj is EventKey))
                {
                    return false;
                }
                var other = obj as EventKey;
                return this.ModuleName == other.ModuleName && this.EventName == other.EventName;
            }
        }
    }
}
