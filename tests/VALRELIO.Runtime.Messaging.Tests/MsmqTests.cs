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
