using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using VALRELIO.Runtime.Messaging.Core;
using Xunit;
using static VALRELIO.Runtime.Messaging.Tests.TestRuntime;

namespace VALRELIO.Runtime.Messaging.Tests
{
    public class RpcMemoryTests : TransportJobs
    {
        internal const int Port = 19527;

        protected override string QueueType
        {
            get { return "RpcMemory"; }
        }

        protected override string QueueAttributes
        {
            get { return $@"useAlonePort=""true"" alonePort=""{Port}"""; }
        }

        /// <summary>
        /// This host under a name that the sender does not take for itself, so it goes through WCF.
        /// </summary>
        private static readonly string ThisHostByName = System.Net.Dns.GetHostName().ToUpperInvariant();

        [Fact]
        public void Sends_to_a_named_host_and_port_go_through_WCF_and_Send_gets_that_hosts_result()
        {
            using (StartWith(Channel("wcf" + Id, TestSink("Tag", "T"), TestSink("Fail", "remote boom"))))
            {
                var client = (Core.Kernel.IMessageClient2)MessageSenderFactory.CreateMessageClient();
                var body = new List<string> { "x" };
                var error = Assert.Throws<InvalidOperationException>(() => client.Send(NewMessage("wcf" + Id, body), ThisHostByName, Port));
                Assert.Equal("remote boom", error.Message);
                client.SendAsync(NewMessage("wcf" + Id, "async"), ThisHostByName);
                WaitFor(() => TestSink.Of("wcf" + Id).Count == 4);
                Assert.NotSame(body, TestSink.Of("wcf" + Id)[0].Body);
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
                    Assert.ThrowsAny<CommunicationException>(() => client.Send(message, ThisHostByName, 19599));
                }
            });
            string requeued = "[" + message.Headers["UniqueIdentitfier"] + "]的消息在传递时发生错误，重新放回队列";
            Assert.Equal(3, log.Split('\n').Count(line => line.Contains(requeued)));
            Assert.Empty(TestSink.Of("nobody" + Id));
        }

        [Fact]
        public void The_centre_that_the_access_gateway_names_takes_the_sends_without_a_host()
        {
            SetAppSetting("AccessGate.Service.messaging", ThisHostByName + ":" + Port);
            try
            {
                using (StartWith(Channel("centre" + Id, TestSink())))
                {
                    var body = new List<string> { "x" };
                    MessageSenderFactory.CreateMessageClient().SendAsync(NewMessage("centre" + Id, body));
                    WaitFor(() => TestSink.Of("centre" + Id).Count == 1);
                    Assert.NotSame(body, TestSink.Of("centre" + Id)[0].Body);
                }
            }
            finally
            {
                SetAppSetting("AccessGate.Service.messaging", null);
            }
        }

        /// <summary>
        /// Changes the host's setting that the access gateway stand-in reads. Mono reads a refreshed
        /// section from the process's own configuration once a WCF host has opened, so the loaded
        /// settings are changed in place.
        /// </summary>
        private static void SetAppSetting(string key, string value)
        {
            var settings = ConfigurationManager.AppSettings;
            var readOnly = typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.Instance | BindingFlags.NonPublic);
            readOnly.SetValue(settings, false);
            settings.Remove(key);
            if (value != null)
            {
                settings.Add(key, value);
            }
            readOnly.SetValue(settings, true);
        }
    }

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
