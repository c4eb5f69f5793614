/*
 * Declares a serializable GTPIMMessage subtype with no members of its own. Its private constructor
 * rebuilds it by passing SerializationInfo to the base constructor.
 */
using System;
using System.Runtime.Serialization;

namespace VALRELIO.Runtime.Messaging
{
    /// <summary>
    /// 取消未读消息：按CustomInfo和Catalog取消，PartialMatch为真时部分匹配CustomInfo。
    /// </summary>
    [Serializable]
    public class GTPIMCancelMessage : GTPIMMessage
    {
        public GTPIMCancelMessage()
        {
        }

        private GTPIMCancelMessage(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
