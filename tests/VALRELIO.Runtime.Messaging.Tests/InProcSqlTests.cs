/*
 * Runs the messaging engine on the InProcSQL queue, which keeps each queue in an SQLite file under
 * App_Data, and checks what that storage adds: bodies read back as copies, a message kept while no
 * engine runs, an unreadable file replaced, a body that cannot be stored rejected at once, and a
 * file locked by another connection. The tests open the queue file themselves through
 * System.Data.SQLite to count the rows of its InProcQueue table or to lock it.
 */
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Xunit;
using static VALRELIO.Runtime.Messaging.Tests.TestRuntime;

namespace VALRELIO.Runtime.Messaging.Tests
{
    public class InProcSqlTests : TransportJobs
    {
        protected override string QueueType
        {
            get { return "InProcSQL"; }
        }

        private string QueueFile
        {
            get { return QueueFileOf(QueueName); }
        }

        private static string QueueFileOf(string queueName)
        {
            // For queue name "q1" this gives
            // Dir/App_Data/data/FileStorage/DataFiles/queues/q1.gmq, which has to be where the
            // runtime keeps that queue, since the tests open and copy this file.
            return Path.Combine(Dir, "App_Data", "data", "FileStorage", "DataFiles", "queues", queueName + ".gmq");
        }

        [Fact]
        public void Bodies_of_the_projects_own_types_arrive_whole_through_the_queue_file()
        {
            var im = GTPIMMessage.CreateIMMessage(new long[] { 5, 6 }, "hello");
            im.Sender = 9;
            im.ReserveDays = 4;
            im.CustomInfo = "ci";
            var mail = VALRELIOMailMessage.CreateMailMessage(new[] { new MailAddress("a@b.test", "A") }, "subject", "body", true);
            mail.CC.Add(new MailAddress("c@b.test"));
            using (StartWith(Channel("body" + Id, TestSink())))
            {
                var client = MessageSenderFactory.CreateMessageClient();
                client.Send(NewMessage("body" + Id, im));
                client.Send(NewMessage("body" + Id, mail));
            }
            // Read after the runtime has stopped; the test relies on the IM message arriving first
            // and the mail second, in the order sent.
            var bodies = TestSink.Of("body" + Id).Select(m => m.Body).ToList();
            var imCopy = Assert.IsType<GTPIMMessage>(bodies[0]);
            // The bodies went through the queue file, so the sink gets new objects; NotSame proves
            // a copy and the fields below show each value survived.
            Assert.NotSame(im, imCopy);
            // Sorted before comparing, so the order in which the receivers come back does not
            // matter.
            Assert.Equal(new long[] { 5, 6 }, imCopy.To.OrderBy(t => t));
            Assert.Equal(new object[] { "hello", 9L, 4, "ci" }, new object[] { imCopy.Content, imCopy.Sender, imCopy.ReserveDays, imCopy.CustomInfo });
            var mailCopy = Assert.IsType<VALRELIOMailMessage>(bodies[1]);
            Assert.Equal(new object[] { "a@b.test", "A", "c@b.test", "subject", "body", true },
                new object[] { mailCopy.To[0].Address, mailCopy.To[0].DisplayName, mailCopy.CC[0].Address, mailCopy.Subject, mailCopy.Body, mailCopy.IsBodyHtml });
        }

        [Fact]
        public void A_message_sent_while_no_engine_runs_is_kept_in_its_queue_file_and_handled_after_a_restart()
        {
            // StoreOneMessage leaves one row in the file, which the direct count confirms; after
            // the restart the kept message must be the type's second delivery.
            string config = StoreOneMessage("keep" + Id);
            Assert.Equal(1L, CountStoredMessages());

            using (Start(config))
            {
                WaitFor(() => TestSink.Of("keep" + Id).Count == 2);
            }
            Assert.Equal("kept", TestSink.Of("keep" + Id)[1].Body);
        }

        [Fact]
        public void A_queue_file_that_is_not_a_database_is_replaced_by_the_template()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(QueueFile));
            // Text in place of an SQLite file; delivery must still work, and the count of 0
            // afterwards shows the file was rebuilt as an empty queue with its InProcQueue table.
            File.WriteAllText(QueueFile, "not a database, not a database, not a database, not a database, not a database");
            using (StartWith(Channel("bad-file" + Id, TestSink())))
            {
                MessageSenderFactory.CreateMessageClient().Send(NewMessage("bad-file" + Id, "a"));
            }
            Assert.Single(TestSink.Of("bad-file" + Id));
            Assert.Equal(0L, CountStoredMessages());
        }

        [Fact]
        public void Send_throws_at_once_when_the_message_cannot_be_stored()
        {
            using (StartWith(Channel("unstored" + Id, TestSink())))
            {
                var client = MessageSenderFactory.CreateMessageClient();
                // Both sends must throw SerializationException to the caller rather than fail
                // later in the engine.
                Assert.Throws<SerializationException>(() => client.Send(NewMessage("unstored" + Id, new Unserializable())));
                Assert.Throws<SerializationException>(() => client.SendAsync(NewMessage("unstored" + Id, new Unserializable())));
            }
        }

        [Fact]
        public void A_queue_file_that_another_connection_holds_locked_keeps_its_messages()
        {
            // Leaves one row, "kept", in QueueName's file, and one delivery already recorded under
            // this type.
            StoreOneMessage("locked" + Id);
            // The stored message under a queue name this process has not opened yet.
            string copy = QueueName + "c";
            File.Copy(QueueFile, QueueFileOf(copy));

            using (DbConnection locker = Connect(copy))
            {
                DbCommand command = locker.CreateCommand();
                // Takes an exclusive lock on the copy that holds until the delayed task closes the
                // connection.
                command.CommandText = "begin exclusive";
                command.ExecuteNonQuery();
                // Released after the opening's 30 s busy timeout.
                var release = System.Threading.Tasks.Task.Delay(32000).ContinueWith(_ => locker.Close());
                using (Start(Configuration(QueueType, copy, Channel("locked" + Id, TestSink()), threads: 1)))
                {
                    // The count includes the message taken inside StoreOneMessage, so 2 means the
                    // kept row came out of the locked copy.
                    WaitFor(() => TestSink.Of("locked" + Id).Count == 2, 45000);
                }
                // Waits for the close, so that the using block does not dispose the connection
                // while the delayed task is still closing it.
                release.Wait();
            }
            Assert.Equal("kept", TestSink.Of("locked" + Id)[1].Body);
        }

        /// <summary>
        /// Has no serialization attribute or interface, so the queue cannot store it.
        /// </summary>
        private class Unserializable
        {
        }

        /// <summary>
        /// Starts and stops the engine, then leaves one message "kept" of the type in the queue file;
        /// the stopped engine still ends the one receive it had begun, so that takes the first message.
        /// Returns the configuration.
        /// </summary>
        private string StoreOneMessage(string messageType)
        {
            // One work thread leaves a single receive pending after the stop, so only one message
            // is taken.
            string config = Configuration(QueueType, QueueName, Channel(messageType, TestSink()), threads: 1);
            Start(config).Dispose();
            var client = MessageSenderFactory.CreateMessageClient();
            client.SendAsync(NewMessage(messageType, "taken by the receive begun before the stop"));
            WaitFor(() => TestSink.Of(messageType).Count == 1);
            client.SendAsync(NewMessage(messageType, "kept"));
            // The fixed pause lets the second SendAsync write its row before the caller counts the
            // rows or copies the file.
            System.Threading.Thread.Sleep(500);
            return config;
        }

        private static DbConnection Connect(string queueName)
        {
            // Resolves the provider by its invariant name, so System.Data.SQLite must be
            // registered as a provider for the test process.
            DbConnection connection = DbProviderFactories.GetFactory("System.Data.SQLite").CreateConnection();
            connection.ConnectionString = "data source=" + QueueFileOf(queueName);
            connection.Open();
            return connection;
        }

        private long CountStoredMessages()
        {
            using (DbConnection connection = Connect(QueueName))
            {
                DbCommand command = connection.CreateCommand();
                // The cast relies on System.Data.SQLite returning count(*) as a 64-bit integer.
                command.CommandText = "select count(*) from InProcQueue";
                return (long)command.ExecuteScalar();
            }
        }
    }
}
