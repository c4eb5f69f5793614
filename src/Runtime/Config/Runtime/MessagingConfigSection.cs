/*
 * Turns the <messaging> XML into read-only objects, built eagerly in their constructors. Child
 * replaces missing child elements with empty ones, so nested objects are never null and their
 * optional attributes fall back to defaults. Repeated elements become lists in document order,
 * empty when none appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace VALRELIO.Runtime.Config.Runtime
{
    /// <summary>
    /// &lt;messaging&gt; holds one &lt;provider&gt; per messaging provider.
    /// </summary>
    public class MessagingConfigSection
    {
        public MessagingConfigSection(XElement element)
        {
            Providers = element.Elements("provider").Select(e => new MessagingProviderConfig(e)).ToList();
        }

        public IList<MessagingProviderConfig> Providers { get; private set; }
    }

    /// <summary>
    /// &lt;provider name=""&gt; with &lt;messageQueue&gt;, &lt;engine&gt; and &lt;client&gt;.
    /// </summary>
    public class MessagingProviderConfig
    {
        public MessagingProviderConfig(XElement element)
        {
            // ProviderName is null when the attribute is missing.
            ProviderName = (string)element.Attribute("name");
            MessageQueue = new MessageQueueConfig(Child(element, "messageQueue"));
            Engine = new MessageEngineConfig(Child(element, "engine"));
            Client = new MessageClientConfig(Child(element, "client"));
        }

        public string ProviderName { get; private set; }

        public MessageQueueConfig MessageQueue { get; private set; }

        public MessageEngineConfig Engine { get; private set; }

        public MessageClientConfig Client { get; private set; }

        /// <summary>
        /// Returns a new empty element of that name when none exists, so each child config still
        /// builds and reads its defaults.
        /// </summary>
        internal static XElement Child(XElement element, string name)
        {
            return element.Element(name) ?? new XElement(name);
        }
    }

    /// <summary>
    /// The five transports. The sender map names them without, the listener map with the "Queue"
    /// suffix: both names stand for one value.
    /// </summary>
    public enum MessageQueueType
    {
        /// <summary>
        /// Values start at 1, so default(MessageQueueType), which is 0, names no transport.
        /// </summary>
        RpcSQL = 1,
        RpcMemory = 2,
        InProcSQL = 3,
        InProcMemory = 4,
        MSMQ = 5,
        /// <summary>
        /// The aliases share values, so Enum.Parse maps "RpcSQL" and "RpcSQLQueue" to the same
        /// value. ToString on such a value returns one of the two names, and which one is not
        /// defined.
        /// </summary>
        RpcSQLQueue = RpcSQL,
        RpcMemoryQueue = RpcMemory,
        InProcSQLQueue = InProcSQL,
        InProcMemoryQueue = InProcMemory,
        MSMQQueue = MSMQ
    }

    /// <summary>
    /// &lt;messageQueue queueType="" queueName="" useAlonePort="" alonePort="" /&gt;
    /// </summary>
    public class MessageQueueConfig
    {
        public MessageQueueConfig(XElement element)
        {
            // queueType is required: a missing attribute makes Enum.Parse receive null and throw.
            // Parsing is case-sensitive and also accepts a number, so "2" gives RpcMemory.
            QueueType = (MessageQueueType)Enum.Parse(typeof(MessageQueueType), (string)element.Attribute("queueType"));
            QueueName = (string)element.Attribute("queueName");
            // The nullable casts turn a missing attribute into the default, but text that is not a
            // valid boolean or integer throws FormatException.
            UseAlonePort = (bool?)element.Attribute("useAlonePort") ?? false;
            AlonePort = (int?)element.Attribute("alonePort") ?? 0;
        }

        public MessageQueueType QueueType { get; private set; }

        public string QueueName { get; private set; }

        public bool UseAlonePort { get; private set; }

        public int AlonePort { get; private set; }
    }

    /// <summary>
    /// &lt;engine maxWorkThreadCount=""&gt; with &lt;listener&gt; and &lt;dispatcher&gt;.
    /// </summary>
    public class MessageEngineConfig
    {
        public MessageEngineConfig(XElement element)
        {
            MaxWorkThreadCount = (int?)element.Attribute("maxWorkThreadCount") ?? 0;
            // Both children exist even when missing from the XML, so Listener.Properties and
            // Dispatcher.Channels are empty rather than null.
            Listener = new MessageListenerConfig(MessagingProviderConfig.Child(element, "listener"));
            Dispatcher = new MessageDispatcherConfig(MessagingProviderConfig.Child(element, "dispatcher"));
        }

        public int MaxWorkThreadCount { get; private set; }

        public MessageListenerConfig Listener { get; private set; }

        public MessageDispatcherConfig Dispatcher { get; private set; }
    }

    /// <summary>
    /// &lt;listener&gt; with &lt;add key="" value="" /&gt; properties.
    /// </summary>
    public class MessageListenerConfig
    {
        public MessageListenerConfig(XElement element)
        {
            Properties = new SettingCollection(element);
        }

        public SettingCollection Properties { get; private set; }
    }

    /// <summary>
    /// &lt;dispatcher&gt; holds one &lt;channel messageType=""&gt; per configured message type.
    /// </summary>
    public class MessageDispatcherConfig
    {
        public MessageDispatcherConfig(XElement element)
        {
            // The same messageType may appear more than once; each occurrence becomes its own
            // entry.
            Channels = element.Elements("channel").Select(e => new MessageChannelConfig(e)).ToList();
        }

        public IList<MessageChannelConfig> Channels { get; private set; }
    }

    /// <summary>
    /// &lt;channel messageType=""&gt; holds its &lt;sink&gt;s in order.
    /// </summary>
    public class MessageChannelConfig
    {
        public MessageChannelConfig(XElement element)
        {
            MessageType = (string)element.Attribute("messageType");
            Sinks = element.Elements("sink").Select(e => new SinkConfig(e)).ToList();
        }

        public string MessageType { get; private set; }

        public IList<SinkConfig> Sinks { get; private set; }
    }

    /// <summary>
    /// &lt;sink type=""&gt; with &lt;add key="" value="" /&gt; properties.
    /// </summary>
    public class SinkConfig
    {
        public SinkConfig(XElement element)
        {
            // SinkType is kept as the raw type name and is not resolved here.
            SinkType = (string)element.Attribute("type");
            Properties = new SettingCollection(element);
        }

        public string SinkType { get; private set; }

        public SettingCollection Properties { get; private set; }
    }

    /// <summary>
    /// &lt;client timeout="seconds" timeToReachQueue="d.hh:mm:ss" /&gt;
    /// </summary>
    public class MessageClientConfig
    {
        public MessageClientConfig(XElement element)
        {
            // Defaults are 30 when timeout is missing and one day when timeToReachQueue is. A
            // given timeToReachQueue must be in a form TimeSpan.Parse accepts, such as
            // "0.00:10:00" for ten minutes, or it throws.
            Timeout = (int?)element.Attribute("timeout") ?? 30;
            TimeToReachQueue = TimeSpan.Parse((string)element.Attribute("timeToReachQueue") ?? "1.00:00:00");
        }

        public int Timeout { get; private set; }

        public TimeSpan TimeToReachQueue { get; private set; }
    }
}
