/*
 * Runs the shared transport jobs over the MSMQ queue type and adds two checks of its own. The
 * first posts a binary-formatted plain string straight into the engine's queue and its reply
 * queue, then expects a real message still to reach the sink exactly once. The second names this
 * machine as "localhost" when sending.
 */
using Xunit;
using static VALRELIO.Runtime.Messaging.Tests.TestRuntime;

namespace VALRELIO.Runtime.Messaging.Tests
{
    /// <summary>
    /// Mono's System.Messaging over the RabbitMQ server on this machine (MONO_MESSAGING_PROVIDER=rabbitmq).
    /// </summary>
    public class MsmqTests : TransportJobs
    {
        protected override string QueueType
        {
            get { return "MSMQ"; }
        }

        [Fact]
        public void Bodies_that_are_not_messages_in_the_engines_or_the_reply_queue_stop_neither_loop()
        {
            using (StartWith(Channel("junk" + Id, TestSink())))
            {
                // With Id "ab12cd34" this posts to "tab12cd34" and then to "tab12cd34_reply".
                foreach (string queue in new[] { QueueName, QueueName + "_reply" })
                {
                    using (var posted = new System.Messaging.MessageQueue(@".\Private$\" + queue))
                    {
                        posted.Formatter = new System.Messaging.BinaryMessageFormatter();
                        posted.Send("not a message");
                    }
                }
                // Gives both receive loops time to take the junk before the real message is sent.
                System.Threading.Thread.Sleep(500);
                MessageSenderFactory.CreateMessageClient().Send(NewMessage("junk" + Id, "a"));
                // A single record shows that the junk never reached the sink and that the real
                // message still got through.
                Assert.Single(TestSink.Of("junk" + Id));
            }
        }

        [Fact]
        public void Send_to_this_machine_by_name_reaches_the_sinks()
        {
            using (StartWith(Channel("named" + Id, TestSink())))
            {
                MessageSenderFactory.CreateMessageClient().Send(NewMessage("named" + Id, "a"), "localhost");
                Assert.Single(TestSink.Of("named" + Id));
            }
        }
    }
}
