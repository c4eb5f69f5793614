/*
 * Error code strings, each made of a six-digit number, a '$', then the constant's own name; the
 * numbers run from 000001 to 000007 in declaration order. Because these are const, callers compile
 * the values in, so a changed value needs those callers rebuilt.
 */
namespace VALRELIO.Runtime.Messaging.Core
{
    public static class MessagingErrorCode
    {
        public const string MESSAGE_IS_NULL = "000001$MESSAGE_IS_NULL";

        public const string CHANNEL_IS_NULL = "000002$CHANNEL_IS_NULL";

        public const string NOT_FOUND_MESSAGE_CHANNEL = "000003$NOT_FOUND_MESSAGE_CHANNEL";

        public const string CHANNNEL_NAME_IS_NULL = "000004$CHANNNEL_NAME_IS_NULL";

        public const string TYPE_NOT_IMPLEMENT_INTERFACE = "000005$TYPE_NOT_IMPLEMENT_INTERFACE";

        public const string SENDER_SYNC_MESSAGE_TIMEOUT = "000006$SENDER_SYNC_MESSAGE_TIMEOUT";

        public const string IS_SYSTEM_CHANNNEL_NAME = "000007$IS_SYSTEM_CHANNNEL_NAME";
    }
}
