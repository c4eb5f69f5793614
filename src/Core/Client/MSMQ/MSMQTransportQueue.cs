/*
 * Adapts a System.Messaging queue to ITransportQueue. Send wraps the payload in an MSMQ message
 * that carries this queue's expiry spans, its formatter and the reply queue taken from
 * MSMQTransportData. BeginReceive and EndReceive run the queue's asynchronous receive and unwrap
 * the body.
 */
using System;
using System.Messaging;
using VALRELIO.Runtime.Messaging.Core.Instruments;

namespace VALRELIO.Runtime.Messaging.Core.Client.MSMQ
{
	internal class MSMQTransportQueue : ITransportQueue
	{
		private MessageQueue _innerQueue;

		private TimeSpan _timeToReachQueue;

		private TimeSpan _timeToBeReceived;

		QueueKey ITransportQueue.Key => Key;

		/// <summary>
		/// A new key is built from the inner queue's machine and queue names on every access.
		/// </summary>
		public RemoteQueueKey Key => new RemoteQueueKey(_innerQueue.MachineName, _innerQueue.QueueName);

		public MessageQueue InnerQueue => _innerQueue;

		public MSMQTransportQueue(MessageQueue msgQueue, TimeSpan timeToReachQueue)
		{
			_innerQueue = msgQueue;
			_timeToReachQueue = timeToReachQueue;
			// Both expiry spans take the same value from the single argument.
			_timeToBeReceived = timeToReachQueue;
		}

		public void Send(ITransportData transportData)
		{
			// The cast throws InvalidCastException for any other ITransportData implementation.
			MSMQTransportData mSMQTransportData = (MSMQTransportData)transportData;
			System.Messaging.Message msg = CreateMSMQMessage(transportData.Message);
			msg.ResponseQueue = mSMQTransportData.ReplyQueue;
			InnerQueue.Send(msg);
		}

		public ITransportData EndReceive(IAsyncResult ar)
		{
			System.Messaging.Message message = InnerQueue.EndReceive(ar);
			// With 'as', a body of another type yields null instead of an exception.
			Message valrelioMessage = message.Body as Message;
			return new MSMQTransportData(valrelioMessage);
		}

		public IAsyncResult BeginReceive(TimeSpan timeout, AsyncCallback callback)
		{
			// The sender's infinite-timeout sentinel is translated into MSMQ's own infinite value
			// before it reaches the inner queue.
			if (timeout == AbstractMessageSender.InfiniteTimeout)
			{
				timeout = MessageQueue.InfiniteTimeout;
			}
			return InnerQueue.BeginReceive(timeout, null, callback);
		}

		private System.Messaging.Message CreateMSMQMessage(Message msg)
		{
			return new System.Messaging.Message(msg)
			{
				TimeToReachQueue = _timeToReachQueue,
				TimeToBeReceived = _timeToBeReceived,
				Formatter = InnerQueue.Formatter
			};
		}
	}
}
