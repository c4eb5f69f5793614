/*
 * Priority names matching those of System.Net.Mail.MailPriority, in the same order.
 */
namespace VALRELIO.Runtime.Messaging
{
    internal enum MailPriority
    {
        Normal,
        Low,
        High
    }
}
