using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using VALRELIO.Runtime.Config;
using VALRELIO.Runtime.Config.Runtime;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.Messaging;
using VALRELIO.Runtime.Messaging.Core;
using VALRELIO.Runtime.Messaging.Core.Kernel.Channels;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VALRELIO.Runtime.Messaging.Tests
{
    /// <summary>
    /// Starts messaging as the runtime does: a configuration file, the runtime listeners that the
    /// messaging assembly holds, OnStart; disposing calls OnStop.
    /// </summary>
    internal sealed class TestRuntime : IDisposable
    {
        public static readonly string Dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "runtime");

        private readonly List<AbstractRuntimeListener> _listeners;
        private RuntimeEventArgs _args;

        static TestRuntime()
        {
            // Under Mono, a section that the tests' AppDomain first reads after a WCF host has opened
            // comes from the process's own configuration; the provider table is read once and kept.
            System.Data.Common.DbProviderFactories.GetFactory("System.Data.SQLite");
            Directory.CreateDirectory(Dir);
        }

        private TestRuntime(string configuration)
        {
            _listeners = typeof(MessageSenderFactory).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && typeof(AbstractRuntimeListener).IsAssignableFrom(t))
                .Select(t => (AbstractRuntimeListener)Activator.CreateInstance(t, true))
                .ToList();
            _args = Load(configuration);
            _listeners.ForEach(l => l.OnStart(_args));
        }

        public static TestRuntime Start(string configuration)
        {
            return new TestRuntime(configuration);
        }

        public void Refresh(string configuration)
        {
            _args = Load(configuration);
            _listeners.ForEach(l => l.OnRefresh(_args));
        }

        public void Dispose()
        {
            _listeners.ForEach(l => l.OnStop(_args));
        }

        private static RuntimeEventArgs Load(string configuration)
        {
            string file = Path.Combine(Dir, Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(file, configuration);
            return new RuntimeEventArgs(VALRELIOConfigurationManager.Load(file));
        }

        /// <summary>
        /// A configuration with one provider on one queue.
        /// </summary>
        public static string Configuration(string queueType, string queueName, string channels, string queueAttributes = "",
            int timeout = 10, int threads = 2, string provider = "messaging")
        {
            return $@"<configuration>
  <system><appSettings><add key=""App_Domain"" value=""{Environment.MachineName}"" /></appSettings></system>
  <messaging>
    <provider name=""{provider}"">
      <messageQueue queueType=""{queueType}"" queueName=""{queueName}"" {queueAttributes} />
      <engine maxWorkThreadCount=""{threads}""><listener /><dispatcher>{channels}</dispatcher></engine>
      <client timeout=""{timeout}"" timeToReachQueue=""00:10:00"" />
    </provider>
  </messaging>
</configuration>";
        }

        public static string Channel(string messageType, params string[] sinks)
        {
            return $@"<channel messageType=""{messageType}"">{string.Concat(sinks)}</channel>";
        }

        public static string Sink(string type, params string[] keyValues)
        {
            string settings = string.Concat(Enumerable.Range(0, keyValues.Length / 2)
                .Select(i => $@"<add key=""{keyValues[2 * i]}"" value=""{keyValues[2 * i + 1]}"" />"));
            return $@"<sink type=""{type}"">{settings}</sink>";
        }

        /// <summary>
        /// A TestSink with its settings: Tag, Fail, SleepMs.
        /// </summary>
        public static string TestSink(params string[] keyValues)
        {
            return Sink(typeof(TestSink).AssemblyQualifiedName, keyValues);
        }

        public static Message NewMessage(string messageType, object body)
        {
            return new Message { MessageType = messageType, Body = body };
        }

        /// <summary>
        /// Starts a server program from the tests' folder, with its standard input and output piped.
        /// </summary>
        public static Process Run(string fileName, string arguments)
        {
            return Process.Start(new ProcessStartInfo(fileName, arguments)
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
        }

        /// <summary>
        /// What the runtime logs while the action runs.
        /// </summary>
        public static string CaptureLog(Action<StringWriter> action)
        {
            var log = new StringWriter();
            TextWriter stderr = Console.Error;
            Console.SetError(TextWriter.Synchronized(log));
            try
            {
                action(log);
            }
            finally
            {
                Console.SetError(stderr);
            }
            return log.ToString();
        }

        public static void WaitFor(Func<bool> condition, int milliseconds = 15000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < milliseconds, "timed out waiting");
                Thread.Sleep(20);
            }
        }
    }

    /// <summary>
    /// A sink that records each message, then fails with the "Fail" text or leaves
    /// "Tag:body" as the channel's result; "SleepMs" delays it first; "Clear" clears the errors so far.
    /// </summary>
    public class TestSink : IMessageSink
    {
        private static readonly ConcurrentQueue<Message> _received = new ConcurrentQueue<Message>();
        private string _tag;
        private string _fail;
        private int _sleep;
        private bool _clear;

        public static List<Message> Of(string messageType)
        {
            return _received.Where(m => m.MessageType == messageType).ToList();
        }

        public void Process(Message msg)
        {
            Thread.Sleep(_sleep);
            _received.Enqueue(msg);
            if (_clear)
            {
                MessageContext.Current.ClearError();
            }
            if (_fail != null)
            {
                throw new InvalidOperationException(_fail);
            }
            MessageContext.Current.Items[msg.MessageType] = _tag + ":" + msg.Body;
        }

        public void LoadFromConfig(SinkConfig sinkCfg)
        {
            _tag = sinkCfg.Properties.GetValue("Tag");
            _fail = sinkCfg.Properties.GetValue("Fail");
            int.TryParse(sinkCfg.Properties.GetValue("SleepMs"), out _sleep);
            _clear = sinkCfg.Properties.GetValue("Clear") != null;
        }
    }
}
