/*
 * Runs the shared transport jobs over the RpcMemory and RpcSQL queue types, both on one alone
 * port. RpcMemory adds checks of sends that travel over WCF: to a named host and port, while the
 * start's port is taken, to a port where nothing listens, and to the host that an appSettings
 * entry in the application's configuration file names. A synchronous Send comes back with the
 * remote sink's error message, and bodies arrive as copies rather than the sender's instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using VALRELIO.Runtime.Messaging.Core;
using Xunit;
using static VALRELIO.Runtime.Messaging.Tests.TestRuntime;

namespace VALRELIO.Runtime.Messaging.Tests
{
    public class RpcMemoryTests : TransportJobs
    {
        /// <summary>
        /// RpcSqlTests reuses this port. That works only because the assembly's CollectionBehavior
        /// runs tests one at a time.
        /// </summary>
        internal const int Port = 19527;

        protected override string QueueType
        {
            get { return "RpcMemory"; }
        }

        protected override string QueueAttributes
        {
            // Renders as useAlonePort="true" alonePort="19527" inside the messageQueue element.
            get { return $@"useAlonePort=""true"" alonePort=""{Port}"""; }
        }

        /// <summary>
        /// This host under a name that the sender does not take for itself, so it goes through WCF.
        /// </summary>
        private static readonly string ThisHostByName = System.Net.Dns.GetHostName().ToUpperInvariant();

        [Fact]
        public void Sends_to_a_named_host_and_port_go_through_WCF_and_Send_gets_that_hosts_result()
        {
            // Each message runs both sinks in turn: the first records it and the second throws
            // "remote boom".
            using (StartWith(Channel("wcf" + Id, TestSink("Tag", "T"), TestSink("Fail", "remote boom"))))
            {
                // Sends that name a host and port are only on IMessageClient2, hence the cast.
                var client = (Core.Kernel.IMessageClient2)MessageSenderFactory.CreateMessageClient();
                var body = new List<string> { "x" };
                var error = Assert.Throws<InvalidOperationException>(() => client.Send(NewMessage("wcf" + Id, body), ThisHostByName, Port));
                Assert.Equal("remote boom", error.Message);
                client.SendAsync(NewMessage("wcf" + Id, "async"), ThisHostByName);
                // The count of 4 is 2 sinks times 2 messages, the synchronous send and the
                // asynchronous one.
                WaitFor(() => TestSink.Of("wcf" + Id).Count == 4);
                // A different instance shows that the body was carried across WCF rather than
                // handed over in memory.
                Assert.NotSame(body, TestSink.Of("wcf" + Id)[0].Body);
            }
        }

        [Fact]
        public void The_start_fails_while_the_port_is_taken_and_succeeds_once_it_is_free()
        {
            // Uses port 19528, apart from the class's own port, so that only this test's listener
            // blocks it.
            string config = Configuration(QueueType, QueueName, Channel("port" + Id, TestSink()), @"useAlonePort=""true"" alonePort=""19528""");
            var taken = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Any, 19528);
            taken.Start();
            try
            {
                // Dispose runs inside the lambda, so the runtime is still stopped if the start
                // unexpectedly succeeds.
                Assert.ThrowsAny<Exception>(() => Start(config).Dispose());
            }
            finally
            {
                // The port must be freed before the second start, or that start would fail too.
                taken.Stop();
            }
            using (Start(config))
            {
                MessageSenderFactory.CreateMessageClient().Send(NewMessage("port" + Id, "a"));
                Assert.Single(TestSink.Of("port" + Id));
            }
        }

        [Fact]
        public void Sending_where_nothing_listens_is_retried_three_times_then_Send_throws_the_communication_error()
        {
            var message = NewMessage("nobody" + Id, "a");
            string log = CaptureLog(_ =>
            {
                using (StartWith(Channel("nobody" + Id, TestSink())))
                {
                    var client = (Core.Kernel.IMessageClient2)MessageSenderFactory.CreateMessageClient();
                    // Nothing listens on port 19599, so every delivery attempt fails.
                    Assert.ThrowsAny<CommunicationException>(() => client.Send(message, ThisHostByName, 19599));
                }
            });
            string requeued = "[" + message.Headers["UniqueIdentitfier"] + "]的消息在传递时发生错误，重新放回队列";
            // Exactly three lines contain the requeue text with this message's identifier, one for
            // each retry.
            Assert.Equal(3, log.Split('\n').Count(line => line.Contains(requeued)));
            Assert.Empty(TestSink.Of("nobody" + Id));
        }

        [Fact]
        public void The_centre_that_the_access_gateway_names_takes_the_sends_without_a_host_and_Send_gets_its_result()
        {
            // The access gateway stand-in reads the host's configuration file on each call.
            string file = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            string original = File.ReadAllText(file);
            var config = XDocument.Parse(original);
            // With port 19527 the value reads "<HOSTNAME>:19527", which sends without a host are
            // expected to reach.
            config.Root.Element("appSettings").Add(new XElement("add",
                new XAttribute("key", "AccessGate.Service.messaging"), new XAttribute("value", ThisHostByName + ":" + Port)));
            config.Save(file);
            try
            {
                using (StartWith(Channel("centre" + Id, TestSink()), Channel("centre-bad" + Id, TestSink("Fail", "centre boom"))))
                {
                    var client = MessageSenderFactory.CreateMessageClient();
                    var body = new List<string> { "x" };
                    client.Send(NewMessage("centre" + Id, body));
                    Assert.NotSame(body, Assert.Single(TestSink.Of("centre" + Id)).Body);
                    var error = Assert.Throws<InvalidOperationException>(() => client.Send(NewMessage("centre-bad" + Id, "b")));
                    Assert.Equal("centre boom", error.Message);
                }
            }
            finally
            {
                // Restored in finally so the entry never leaks into later tests, even when an
                // assertion fails.
                File.WriteAllText(file, original);
            }
        }
    }

    /// <summary>
    /// Adds no tests of its own. It only runs the inherited jobs on the RpcSQL queue type.
    /// </summary>
    public class RpcSqlTests : TransportJobs
    {
        protected override string QueueType
        {
            get { return "RpcSQL"; }
        }

        protected override string QueueAttributes
        {
            get { return $@"useAlonePort=""true"" alonePort=""{RpcMemoryTests.Port}"""; }
        }
    }
}
