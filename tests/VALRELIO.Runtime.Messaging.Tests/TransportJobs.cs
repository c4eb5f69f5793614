/*
 * Base class that each transport test class derives from, supplying QueueType and optionally
 * QueueAttributes. Every inherited fact starts the runtime with one queue, named from the
 * instance's Id, plus the given channels. It then checks Send, SendAsync with and without a reply
 * action, and broadcast events. TestSink records into one static list shared by all tests, so each
 * test reads back only the message types suffixed with its own Id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using VALRELIO.Runtime.Messaging.Core;
using VALRELIO.Runtime.Messaging.Core.Notify;
using Xunit;
using static VALRELIO.Runtime.Messaging.Tests.TestRuntime;

namespace VALRELIO.Runtime.Messaging.Tests
{
    /// <summary>
    /// The client's jobs, run on each transport through the runtime's start.
    /// </summary>
    public abstract class TransportJobs
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own eight-character Id.
        /// </summary>
        protected readonly string Id = Guid.NewGuid().ToString("N").Substring(0, 8);

        protected abstract string QueueType { get; }

        protected virtual string QueueAttributes
        {
            get { return ""; }
        }

        protected string QueueName
        {
            get { return "t" + Id; }
        }

        /// <summary>
        /// Calling StartWith() with no channels yields an empty dispatcher element.
        /// </summary>
        internal TestRuntime StartWith(params string[] channels)
        {
            return Start(Configuration(QueueType, QueueName, string.Concat(channels), QueueAttributes));
        }

        [Fact]
        public void Send_returns_once_the_sinks_ran_and_throws_a_sinks_error()
        {
            // One channel tags its messages and the other throws "boom", so one runtime covers
            // both outcomes.
            using (StartWith(Channel("ok" + Id, TestSink("Tag", "T")), Channel("bad" + Id, TestSink("Fail", "boom"))))
            {
                var client = MessageSenderFactory.CreateMessageClient();
                client.Send(NewMessage("ok" + Id, "a"));
                // Send is synchronous, so the record is expected right after it returns, without
                // waiting.
                Assert.Single(TestSink.Of("ok" + Id));

                var error = Assert.Throws<InvalidOperationException>(() => client.Send(NewMessage("bad" + Id, "b")));
                Assert.Equal("boom", error.Message);
            }
        }

        [Fact]
        public void SendAsync_reaches_the_sinks()
        {
            using (StartWith(Channel("async" + Id, TestSink())))
            {
                MessageSenderFactory.CreateMessageClient().SendAsync(NewMessage("async" + Id, "a"));
                // WaitFor is needed because SendAsync may return before the sink has run.
                WaitFor(() => TestSink.Of("async" + Id).Count == 1);
            }
        }

        [Fact]
        public void SendAsync_with_an_action_gets_the_reply_with_the_sinks_result()
        {
            using (StartWith(Channel("reply" + Id, TestSink("Tag", "T"))))
            {
                var message = NewMessage("reply" + Id, "body");
                ReplyMessage reply = null;
                MessageSenderFactory.CreateMessageClient().SendAsync(message, r => reply = r);
                WaitFor(() => reply != null);
                // TestSink stores Tag + ":" + Body under the message type, and that becomes the
                // reply body: "T" and "body" give "T:body".
                Assert.Equal("T:body", reply.Body);
                // The reply is matched to its message through the header key, spelled as the
                // runtime spells it.
                Assert.Equal(message.Headers["UniqueIdentitfier"], reply.ReplyedMessageId);
                Assert.False(reply.IsFault);
            }
        }

        [Fact]
        public void FireEvent_reaches_the_subscribers_of_that_module_and_event_only()
        {
            var hit = new Subscriber();
            var otherEvent = new Subscriber();
            var otherModule = new Subscriber();
            // Subscribers are registered before the runtime starts.
            BroadcastingEventManager.RegisterEventSubscriber("m" + Id, "saved", hit);
            BroadcastingEventManager.RegisterEventSubscriber("m" + Id, "deleted", otherEvent);
            BroadcastingEventManager.RegisterEventSubscriber("n" + Id, "saved", otherModule);
            using (StartWith())
            {
                BroadcastingEventManager.FireEvent("m" + Id, "saved", new Dictionary<string, object> { { "id", 42 } });
                WaitFor(() => hit.Arguments != null);
                // Gives any wrongly matched subscriber time to be called before the null checks.
                Thread.Sleep(300);
                Assert.Equal(42, hit.Arguments["id"]);
                Assert.Null(otherEvent.Arguments);
                Assert.Null(otherModule.Arguments);
            }
        }

        /// <summary>
        /// Keeps the arguments of the last call. They stay null until DoEvent runs.
        /// </summary>
        private class Subscriber : IBroadcastEventSubscriber
        {
            public IDictionary<string, object> Arguments;

            public void DoEvent(string moduleName, string eventName, IDictionary<string, object> arguments)
            {
                Arguments = arguments;
            }
        }
    }
}
