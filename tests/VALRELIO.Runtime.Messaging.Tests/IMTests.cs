/*
 * Runs each of the four IM sinks end to end. Each test starts a runtime with one channel per sink,
 * sends one message through the IM sender, then compares the tab-separated line AppMessageProxy
 * writes to the outbox with the expected record, field by field. The id that each test puts into
 * its queue name and into its content or custom info lets Delivered pick that test's line out of
 * the shared outbox. The last test checks that a sink without SenderId makes startup throw.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static VALRELIO.Runtime.Messaging.Tests.TestRuntime;

namespace VALRELIO.Runtime.Messaging.Tests
{
    /// <summary>
    /// The IM sinks, on queue files so that the IM messages are serialized on the way; the IM
    /// client stand-in writes each call to the outbox that App.config names, the access gateway
    /// stand-in gives platform id 77.
    /// </summary>
    public class IMTests
    {
        private const string Namespace = "VALRELIO.Runtime.Messaging.";
        /// <summary>
        /// Resolved against the working directory, so Delivered only sees records if this is the
        /// file the IM.Outbox setting names; the file is shared and never emptied here, hence the
        /// id filter.
        /// </summary>
        private static readonly string Outbox = Path.GetFullPath("im-outbox.txt");
        /// <summary>
        /// Eight hex characters of a fresh GUID; xUnit makes a new instance per test, so each test
        /// has its own value.
        /// </summary>
        private readonly string _id = Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Every sink but the cancel sink gets SenderId 10000, and the popup sink also gets
        /// ReserveDays 9; passing imSink replaces only the "im" channel's sink, which the SenderId
        /// test uses to leave SenderId out.
        /// </summary>
        private TestRuntime StartIM(string imSink = null)
        {
            string channels = Channel("im", imSink ?? Sink(Namespace + "SendIMSink, VALRELIO.Runtime.Messaging", "SenderId", "10000"))
                + Channel("imPopup", Sink(Namespace + "SendIMPopupSink, VALRELIO.Runtime.Messaging", "SenderId", "10000", "ReserveDays", "9"))
                + Channel("imCountChange", Sink(Namespace + "SendIMCountChangeSink, VALRELIO.Runtime.Messaging", "SenderId", "10000"))
                + Channel("imCancelMsg", Sink(Namespace + "SendIMDBMsgCancelSink, VALRELIO.Runtime.Messaging"));
            return Start(Configuration("InProcSQL", "im" + _id, channels));
        }

        /// <summary>
        /// Polls until a line starts with the call name and contains this test's id, then returns
        /// the first such line; an outbox that does not exist yet counts as no line.
        /// </summary>
        private string Delivered(string call)
        {
            string record = null;
            WaitFor(() => (record = File.Exists(Outbox)
                ? File.ReadAllLines(Outbox).FirstOrDefault(line => line.StartsWith(call) && line.Contains(_id))
                : null) != null);
            return record;
        }

        [Fact]
        public void An_IM_message_goes_out_with_the_configured_sender_and_default_reserve_days()
        {
            using (StartIM())
            {
                // Reserve days are not set here, so reserveDays=3 is not this test's value;
                // sender=77:10000: joins the gateway's platform id, the sink's SenderId and a null
                // user name, which prints as nothing.
                var im = GTPIMMessage.CreateIMMessage(new long[] { 5 }, "content " + _id);
                im.FromApp = "app";
                im.Catalog = "cat";
                im.CustomInfo = "ci";
                im.OnlyToOnline = true;
                MessageSenderFactory.CreateIMSender().SendIMMessageAsync(im);
                // Catalog lands in appCode, the unset title leaves appTitle empty, and openAsURL
                // and readReply print False because the message sets neither.
                Assert.Equal("SendCommonMessage\tsender=77:10000:\treceivers=77:5\tfromApp=app\tappCode=cat\tappTitle=\treserveDays=3"
                    + "\tonlyToOnline=True\topenAsURL=False\treadReply=False\tcustomInfo=ci\tcontent=content " + _id, Delivered("SendCommonMessage"));
            }
        }

        [Fact]
        public void A_popup_goes_out_with_its_own_sender_reserve_days_title_and_catalog()
        {
            using (StartIM())
            {
                var popup = GTPIMPopupMessage.CreateIMPopupMessage(new long[] { 5, 6 }, "content " + _id, "title", "cat");
                // The message's Sender and FromUserName replace the sink's 10000 and give
                // sender=77:42:Ann, and its ReserveDays 5 wins over the sink's 9.
                popup.Sender = 42;
                popup.FromUserName = "Ann";
                popup.ReserveDays = 5;
                popup.OpenAsURL = true;
                MessageSenderFactory.CreateIMSender().SendIMPopupMessageAsync(popup);
                // Each To id is written behind platform id 77, so ids 5 and 6 become
                // receivers=77:5,77:6; the unset CustomInfo leaves customInfo empty.
                Assert.Equal("SendPopupMessage\tsender=77:42:Ann\treceivers=77:5,77:6\tfromApp=\tappCode=cat\tappTitle=title\treserveDays=5"
                    + "\tonlyToOnline=False\topenAsURL=True\treadReply=False\tcustomInfo=\tcontent=content " + _id, Delivered("SendPopupMessage"));
            }
        }

        [Fact]
        public void A_count_change_goes_out_with_its_title()
        {
            using (StartIM())
            {
                var change = new GTPIMCountChangeMessage { Title = "unread", Catalog = "cat", CustomInfo = "ci " + _id };
                change.To.Add(7);
                MessageSenderFactory.CreateIMSender().SendIMCountChangeMessageAsync(change);
                // A count change passes no message settings and no content, so the record has no
                // reserveDays to readReply fields and no content field.
                Assert.Equal("SendCountChangeMessage\tsender=77:10000:\treceivers=77:7\tfromApp=\tappCode=cat\tappTitle=unread\tcustomInfo=ci " + _id,
                    Delivered("SendCountChangeMessage"));
            }
        }

        [Fact]
        public void A_cancel_goes_out_with_custom_info_catalog_and_partial_match()
        {
            using (StartIM())
            {
                var cancel = new GTPIMCancelMessage { CustomInfo = "ci " + _id, Catalog = "cat", PartialMatch = true };
                MessageSenderFactory.CreateIMSender().SendIMCancelMsgAsync(cancel);
                // A cancel has no sender or receivers: the record is only custom info, catalog and
                // the flag, printed as True.
                Assert.Equal("DBMsgCancel\tcustomInfo=ci " + _id + "\tcatalog=cat\tpartialMatch=True", Delivered("DBMsgCancel"));
            }
        }

        [Fact]
        public void An_IM_sink_configured_without_SenderId_fails_to_load()
        {
            // No message is sent, so the ArgumentNullException must come from startup, while the
            // runtime loads the sink.
            Assert.Throws<ArgumentNullException>(() => StartIM(Sink(Namespace + "SendIMSink, VALRELIO.Runtime.Messaging")));
        }
    }
}
