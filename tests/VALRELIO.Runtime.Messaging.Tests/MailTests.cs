/*
 * Drives SendMailSink against SMTP listeners, each started as a Python process on a loopback
 * address, that write one tab-separated line per mail to a records file named after the test id.
 * Received waits for a set line count and splits each line. Going by the assertions, fields 0 and
 * 1 hold the login user and password, 2 the sender address, 3 the recipients, 4 the From with
 * display name, 5 the subject and 6 the body. One test also runs dnsmasq to answer the MX lookup,
 * and one uses an address where no server is started.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Mail;
using Xunit;
using static VALRELIO.Runtime.Messaging.Tests.TestRuntime;

namespace VALRELIO.Runtime.Messaging.Tests
{
    /// <summary>
    /// SendMailSink against SMTP servers on port 25 of loopback addresses (smtp_recorder.py), and for
    /// the MX lookup a dnsmasq server on 127.0.0.1:53, which tests/run.sh makes the tests' resolver.
    /// </summary>
    public class MailTests
    {
        /// <summary>
        /// Eight hex characters of a fresh GUID, different for each test, used in the records file
        /// name and in subjects.
        /// </summary>
        private readonly string _id = Guid.NewGuid().ToString("N").Substring(0, 8);

        private string Records
        {
            get { return Path.Combine(Dir, "mail-" + _id + ".txt"); }
        }

        private void WithSmtpServer(string address, Action action)
        {
            // Port 25 is below 1024, so the recorder usually needs elevated rights to bind it.
            Process server = Run("/usr/bin/python3", "smtp_recorder.py " + address + " 25 " + Records);
            try
            {
                // Blocks until the recorder prints its first line, so the test body runs only once
                // it listens.
                Assert.Equal("listening", server.StandardOutput.ReadLine());
                action();
            }
            finally
            {
                // Closes the recorder's input, then waits up to 10 s for it to exit.
                server.StandardInput.Close();
                server.WaitForExit(10000);
            }
        }

        private TestRuntime StartMail(params string[] settings)
        {
            var sink = Sink("VALRELIO.Runtime.Messaging.SendMailSink, VALRELIO.Runtime.Messaging",
                new[] { "FromAddress", "noreply@valrelio.test", "FromDisplayName", "VALRELIO" }.Concat(settings).ToArray());
            return Start(Configuration("InProcMemory", "mail" + _id, Channel("mail", sink)));
        }

        private string[][] Received(int count)
        {
            // Waits for exactly count lines, so one line too many keeps it waiting.
            WaitFor(() => File.Exists(Records) && File.ReadAllLines(Records).Length == count);
            return File.ReadAllLines(Records).Select(line => line.Split('\t')).ToArray();
        }

        [Fact]
        public void The_relay_gets_the_mail_from_the_configured_or_the_messages_own_sender_to_every_recipient_in_UTF8()
        {
            WithSmtpServer("127.0.0.1", () =>
            {
                using (StartMail("RcptServer", "127.0.0.1"))
                {
                    var mail = VALRELIOMailMessage.CreateMailMessage(new[] { new MailAddress("to@a.test", "To") }, "主题 " + _id, "正文\nline 2");
                    mail.CC.Add(new MailAddress("cc@a.test"));
                    mail.Bcc.Add(new MailAddress("bcc@a.test"));
                    var sender = MessageSenderFactory.CreateMailSender();
                    sender.SendMailAsync(mail);
                    // Waiting for the first record before the second send makes the order of the
                    // two lines known.
                    Received(1);
                    var own = VALRELIOMailMessage.CreateMailMessage(new[] { new MailAddress("to@a.test") }, "own", "body", true);
                    own.Sender = new MailAddress("ann@b.test", "Ann");
                    sender.SendMailAsync(own);
                }
                var received = Received(2);
                // With no Sender set, fields 2 and 4 show the configured address and name; To, CC
                // and BCC are all in one recipients field, both login fields are empty, and the
                // body's newline is recorded as \n to keep the mail on one line.
                Assert.Equal(new[] { "", "", "noreply@valrelio.test", "to@a.test,cc@a.test,bcc@a.test", "VALRELIO <noreply@valrelio.test>", "主题 " + _id, "正文\\nline 2" },
                    received[0]);
                // The second mail's own Sender replaces the configured one in both sender fields.
                Assert.Equal(new[] { "ann@b.test", "to@a.test", "Ann <ann@b.test>" }, new[] { received[1][2], received[1][3], received[1][4] });
            });
        }

        [Fact]
        public void A_relay_that_needs_authentication_gets_the_configured_user_and_password()
        {
            WithSmtpServer("127.0.0.1", () =>
            {
                using (StartMail("RcptServer", "127.0.0.1", "RcptServerNeedAuthentication", "true", "RcptUser", "relay-user", "RcptPassword", "relay-pass"))
                {
                    MessageSenderFactory.CreateMailSender().SendMailAsync(
                        VALRELIOMailMessage.CreateMailMessage(new[] { new MailAddress("to@a.test") }, "auth", "body"));
                    // Both login fields were empty in the first test and carry the configured
                    // credentials here.
                    Assert.Equal(new[] { "relay-user", "relay-pass" }, Received(1)[0].Take(2));
                }
            });
        }

        [Fact]
        public void Without_a_relay_the_mail_goes_to_the_exchanger_that_DNS_names_for_the_senders_domain()
        {
            Process dns = Run("/usr/sbin/dnsmasq", "--keep-in-foreground --no-resolv --no-hosts --bind-interfaces --listen-address=127.0.0.1 --port=53"
                + " --mx-host=valrelio.test,mx.valrelio.test,10 --host-record=mx.valrelio.test,127.0.0.3");
            try
            {
                WithSmtpServer("127.0.0.3", () =>
                {
                    using (StartMail())
                    {
                        MessageSenderFactory.CreateMailSender().SendMailAsync(
                            VALRELIOMailMessage.CreateMailMessage(new[] { new MailAddress("to@a.test") }, "mx " + _id, "body"));
                        Assert.Equal("mx " + _id, Received(1)[0][5]);
                    }
                });
            }
            finally
            {
                // dnsmasq stays in the foreground until it is killed.
                dns.Kill();
            }
        }

        [Fact]
        public void When_no_server_answers_a_synchronous_Send_throws_the_error()
        {
            using (StartMail("RcptServer", "127.0.0.4", "RetryCount", "1"))
            {
                var mail = VALRELIOMailMessage.CreateMailMessage(new[] { new MailAddress("to@a.test") }, "lost", "body");
                Assert.ThrowsAny<SmtpException>(() => MessageSenderFactory.CreateMessageClient().Send(NewMessage("mail", mail)));
            }
        }
    }
}
