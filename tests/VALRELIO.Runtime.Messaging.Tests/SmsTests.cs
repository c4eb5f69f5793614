/*
 * Checks the SendSMSink sink over an InProcMemory queue. One test runs a gateway program under
 * mono and takes its first output line as a sign that it is ready. It then sends one SMS to two
 * mobiles asynchronously, waits for two records in a file and compares them with the configured
 * account. The other test points the sink at a port where nothing answers and expects a
 * synchronous Send to throw.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using Xunit;
using static VALRELIO.Runtime.Messaging.Tests.TestRuntime;

namespace VALRELIO.Runtime.Messaging.Tests
{
    /// <summary>
    /// SendSMSink against the SMS gateway stand-in (stubs/SmsGateway), started as a process.
    /// </summary>
    public class SmsTests
    {
        private const string Address = "http://127.0.0.1:18088/sms/WebService.asmx";
        /// <summary>
        /// A new suffix per test instance keeps queue names and the record file apart between
        /// tests.
        /// </summary>
        private readonly string _id = Guid.NewGuid().ToString("N").Substring(0, 8);

        private static string SmsChannel(string address)
        {
            // The channel's message type is fixed at "sm". Only the queue name carries the suffix,
            // so messages must use type "sm".
            return Channel("sm", Sink("VALRELIO.Runtime.Messaging.SendSMSink, VALRELIO.Runtime.Messaging",
                "AddressURL", address, "UserName", "valrelio", "PassWord", "secret"));
        }

        [Fact]
        public void An_SMS_is_recorded_by_the_gateway_once_for_each_mobile_with_the_configured_account()
        {
            string records = Path.Combine(Dir, "sms-" + _id + ".txt");
            Process gateway = Run("mono", "SmsGateway.exe " + Address + " " + records);
            try
            {
                // Blocks until the gateway writes its first line, so nothing is sent before it is
                // ready.
                gateway.StandardOutput.ReadLine();
                using (Start(Configuration("InProcMemory", "sm" + _id, SmsChannel(Address))))
                {
                    MessageSenderFactory.CreateSMSender().SendSMMessageAsync(
                        GTPSMMessage.CreateSMMessage(new[] { "13800000001", "13800000002" }, "text " + _id));
                    // Waits for one record line per mobile; two mobiles give two lines.
                    WaitFor(() => File.Exists(records) && File.ReadAllLines(records).Length == 2);
                }
                Assert.Equal(new[]
                {
                    "SendSmsBySupersky\tmobile=13800000001\ttext=text " + _id + "\tusername=valrelio\tpassword=secret",
                    "SendSmsBySupersky\tmobile=13800000002\ttext=text " + _id + "\tusername=valrelio\tpassword=secret"
                }, File.ReadAllLines(records));
            }
            finally
            {
                // Closes the piped input, then waits up to 10 seconds for the process to end.
                gateway.StandardInput.Close();
                gateway.WaitForExit(10000);
            }
        }

        [Fact]
        public void When_the_gateway_does_not_answer_a_synchronous_Send_throws_the_error()
        {
            // Port 18089 differs from the gateway's 18088 and has no server started on it.
            using (Start(Configuration("InProcMemory", "sm" + _id, SmsChannel("http://127.0.0.1:18089/sms/WebService.asmx"))))
            {
                var message = NewMessage("sm", GTPSMMessage.CreateSMMessage(new[] { "13800000001" }, "text"));
                Assert.ThrowsAny<CommunicationException>(() => MessageSenderFactory.CreateMessageClient().Send(message));
            }
        }
    }
}
