/*
 * Checks the messaging engine on the InProcMemory queue: a synchronous send that times out, the
 * error a sink chain reports, an unlimited thread count, a message type with no channel, a
 * provider other than messaging, and reconfiguration and shutdown through the runtime. Message
 * types end in Id, and TestSink.Of reads back what sinks got under one type. QueueType hands the
 * queue type to the base class and to each Configuration call here.
 */
using System;
using System.IO;
using System.Threading;
using VALRELIO.Runtime.Messaging.Core;
using Xunit;
using static VALRELIO.Runtime.Messaging.Tests.TestRuntime;

namespace VALRELIO.Runtime.Messaging.Tests
{
    public class InProcMemoryTests : TransportJobs
    {
        protected override string QueueType
        {
            get { return "InProcMemory"; }
        }

        [Fact]
        public void Send_throws_the_timeout_error_when_no_reply_comes_in_time()
        {
            // The sink's 2500 ms sleep outlasts the timeout given here, so Send must give up with
            // SENDER_SYNC_MESSAGE_TIMEOUT instead of returning a reply.
            string config = Configuration(QueueType, QueueName, Channel("slow" + Id, TestSink("SleepMs", "2500")), timeout: 1);
            using (Start(config))
            {
                var error = Assert.Throws<VALRELIOMessagingException>(
                    () => MessageSenderFactory.CreateMessageClient().Send(NewMessage("slow" + Id, "a")));
                Assert.Contains("SENDER_SYNC_MESSAGE_TIMEOUT", error.Message);
            }
        }

        [Fact]
        public void Send_throws_the_error_of_a_sink_after_one_that_cleared_the_earlier_errors()
        {
            // Three sinks on one channel: the first fails, the second clears the errors so far,
            // the third fails again, and Send must report only "second".
            using (StartWith(Channel("clear" + Id, TestSink("Fail", "first"), TestSink("Clear", "1"), TestSink("Fail", "second"))))
            {
                var error = Assert.Throws<InvalidOperationException>(
                    () => MessageSenderFactory.CreateMessageClient().Send(NewMessage("clear" + Id, "a")));
                Assert.Equal("second", error.Message);
            }
        }

        [Fact]
        public void An_engine_with_no_limit_on_work_threads_still_receives()
        {
            // threads: 0 means no limit on work threads, and one synchronous Send must still reach
            // the sink exactly once.
            using (Start(Configuration(QueueType, QueueName, Channel("nolimit" + Id, TestSink()), threads: 0)))
            {
                MessageSenderFactory.CreateMessageClient().Send(NewMessage("nolimit" + Id, "a"));
                Assert.Single(TestSink.Of("nolimit" + Id));
            }
        }

        [Fact]
        public void A_message_type_with_no_channel_is_dropped_with_a_warning()
        {
            // The known-type Send and the wait for the unknown type's log line give the
            // asynchronous message time to be dispatched before the runtime stops.
            string log = CaptureLog(captured =>
            {
                using (StartWith(Channel("known" + Id, TestSink())))
                {
                    var client = MessageSenderFactory.CreateMessageClient();
                    client.SendAsync(NewMessage("unknown" + Id, "a"));
                    client.Send(NewMessage("known" + Id, "b"));
                    WaitFor(() => captured.ToString().Contains("unknown" + Id));
                }
            });
            // The warning text is matched literally as the dispatcher logs it, so changing its
            // wording breaks this check.
            Assert.Contains("Warn DefaultMessageDispatcher: 未找到类型为【unknown" + Id, log);
            Assert.Empty(TestSink.Of("unknown" + Id));
        }

        [Fact]
        public void Without_a_messaging_provider_the_client_does_nothing()
        {
            // With the provider set to "other", neither Send nor SendAsync may reach the sink; the
            // 500 ms sleep gives an asynchronous delivery time to show up if one were made.
            string config = Configuration(QueueType, QueueName, Channel("nop" + Id, TestSink()), provider: "other");
            using (Start(config))
            {
                var client = MessageSenderFactory.CreateMessageClient();
                client.Send(NewMessage("nop" + Id, "a"));
                client.SendAsync(NewMessage("nop" + Id, "b"));
                Thread.Sleep(500);
                Assert.Empty(TestSink.Of("nop" + Id));
            }
        }

        [Fact]
        public void OnRefresh_loads_the_changed_configuration()
        {
            using (var runtime = StartWith(Channel("r" + Id, TestSink("Tag", "before"))))
            {
                // The refreshed configuration has a new queue name and a sink tagged "after", so
                // the reply "after:x" shows the channel now runs on the refreshed configuration.
                runtime.Refresh(Configuration(QueueType, QueueName + "b", Channel("r" + Id, TestSink("Tag", "after"))));
                ReplyMessage reply = null;
                MessageSenderFactory.CreateMessageClient().SendAsync(NewMessage("r" + Id, "x"), r => reply = r);
                WaitFor(() => reply != null);
                Assert.Equal("after:x", reply.Body);
            }
        }

        [Fact]
        public void OnStop_stops_the_engine_after_the_receive_it_had_begun()
        {
            // With one work thread, Dispose stops the engine while a receive is pending; of the
            // two messages sent afterwards only the first is taken, and the sleep gives a second
            // delivery time to appear before asserting one.
            var runtime = Start(Configuration(QueueType, QueueName, Channel("s" + Id, TestSink()), threads: 1));
            runtime.Dispose();
            var client = MessageSenderFactory.CreateMessageClient();
            client.SendAsync(NewMessage("s" + Id, "first"));
            client.SendAsync(NewMessage("s" + Id, "second"));
            WaitFor(() => TestSink.Of("s" + Id).Count == 1);
            Thread.Sleep(500);
            Assert.Single(TestSink.Of("s" + Id));
        }
    }
}
