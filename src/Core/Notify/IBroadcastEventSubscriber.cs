using System;
using System.Collections.Generic;

namespace VALRELIO.Runtime.Messaging.Core.Notify
{
    /// <summary>
    /// The arguments dictionary is passed as given.
    /// </summary>
    public interface IBroadcastEventSubscriber
    { 
        /// <summary>
        /// 执行事件
        /// </summary>
        /// <param name="moduleName">事件模块名称</param>
        /// <param name="eventName">事件名称</param>
        /// <param name="arguments">事件参数</param>
        void DoEvent(string moduleName, string eventName, IDictionary<string, Object> arguments);
    }
}
