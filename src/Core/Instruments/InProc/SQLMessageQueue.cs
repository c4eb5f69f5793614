/*
 * Stores queue messages as database rows reached through SqlUtils by queue name. Send serializes
 * the body and runs the send statement with a process-wide rising ID. Receive runs under the
 * base-class monitor: it reads the first row of the peek query, passes that row's ID to the
 * receive statement, and rebuilds the message, reopening any response queue as a SQL queue. Open
 * caches one instance per key, and all instances share one static monitor.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Data.Common;
using System.IO;
using System.Runtime.Serialization;
using System.Data;
using System.Threading;
using VALRELIO.Runtime.Common.Logging;

namespace VALRELIO.Runtime.Messaging.Core.Instruments.InProc
{
	internal class SQLMessageQueue : InProcMessageQueue
	{
		private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<SQLMessageQueue>();

		private static Hashtable _queueCache;
		
		/// <summary>
		/// Seeded from the clock at type load and incremented atomically on each send, so IDs are
		/// unique and rising within this process.
		/// </summary>
		private static long _sequeuce = DateTime.UtcNow.Ticks;
		private static object lockObj = new object();

		static SQLMessageQueue()
		{
			_queueCache = new Hashtable(System.StringComparer.OrdinalIgnoreCase);
		}
		
		
		protected override object SyncObject
		{
			// Static and shared by all SQL queues, so a send to any one of them wakes receivers
			// waiting on all of them, and each re-checks its own queue.
			get{ return lockObj; }
		}
		
		private SQLMessageQueue(QueueKey key) : base(key)
		{
			// 提前进行连接检查
			SqlUtils.GetConnection(key.QueueName);
		}

		

		internal override PersistentMode PersistentMode
		{
			get { return PersistentMode.SQL; }
		}

		protected override void InnerSend(VALRELIOMessage valrelioMessage)
		{
			VirtualEnqueue(valrelioMessage);
		}
		
		protected override VALRELIOMessage InnerReceiveAction()
		{
			VALRELIOMessage valrelioMessage = null;
			using (var reader = ExecuteReader(Key.QueueName, SqlUtils.PEEK_MESSAGE_SQL, null))
			{
				if (reader.Read())
				{
					valrelioMessage = VirtualDequeue(reader);
				}
			}
			return valrelioMessage;
		}

		internal static SQLMessageQueue Open(LocalQueueKey key)
		{
			SQLMessageQueue queue = (SQLMessageQueue) _queueCache[key];
			if (queue == null)
			{
				lock (_queueCache)
				{
					queue = (SQLMessageQueue) _queueCache[key];
					if (queue == null)
					{
						queue = new SQLMessageQueue(key);
						_queueCache.Add(key, queue);
					}
				}
			}
			logger.WriteTraceLog(LogLevel.Detail, m => { m("成功打开队列[{0}]", key); });
			return queue;
		}
		

		private static byte[] SerializeMessage(VALRELIOMessage valrelioMessage)
		{
			MemoryStream stream = new MemoryStream();
			// Only Body is serialized; the send time, expiry and response queue go into separate
			// parameters.
			Formatter.Serialize(stream, valrelioMessage.Body);
			byte[] bytes = stream.ToArray();
			return bytes;
		}

		private static T GetValue<T>(object[] values, int index, T defaultValue = default(T))
		{
			var value = values[index];
			// A null column yields the default only for reference types; for a value type, DBNull
			// reaches the cast and throws InvalidCastException. Example: a null ResponseQueueName
			// gives a null string, so no response queue is set.
			if (value == DBNull.Value && !typeof(T).IsValueType)
			{
				return defaultValue;
			}
			return (T) value;
		}

		
		private void VirtualEnqueue(VALRELIOMessage valrelioMessage)
		{
			byte[] body = SerializeMessage(valrelioMessage);
			DateTime sendTime = DateTime.Now;
			VALRELIOMessageQueue responseQueue = valrelioMessage.GetResponseQueue();
			object responseQueueName = DBNull.Value;
			if (responseQueue != null)
			{
				// RPC队列的消息保存在本地队列"$Private@队列名"中，应答也放到那里
				responseQueueName = responseQueue is InProcMessageQueue
					? responseQueue.Key.QueueName : "$Private@" + responseQueue.Key.QueueName;
			}

			Hashtable parameters = new Hashtable();
			parameters.Add("ID", Interlocked.Increment(ref _sequeuce));
			parameters.Add("Body", body);
			parameters.Add("SendTime", sendTime);
			parameters.Add("TimeToBeReceived", valrelioMessage.TimeToBeReceived.Ticks);
			parameters.Add("ResponseQueueName", responseQueueName);

			ExecuteNonQuery(Key.QueueName, SqlUtils.SEND_MESSAGE_SQL, parameters);
		}

		private VALRELIOMessage VirtualDequeue(DbDataReader reader)
		{
			// Columns are read by position, so the peek query must return ID, body, send time,
			// expiry ticks and response queue name in this order.
			object[] values = new object[5];
			reader.GetValues(values);

			// 删除数据
			long id = GetValue(values, 0, 0L);
			Hashtable parameters = new Hashtable();
			parameters.Add("ID", id);
			// This runs before the body is deserialized. Because the caller holds the shared
			// monitor, no other thread in this process can take the same row between the peek and
			// this statement.
			ExecuteNonQuery(Key.QueueName, SqlUtils.RECEIVE_MESSAGE_SQL, parameters);
			

			byte[] body = GetValue<byte[]>(values, 1);
			MemoryStream memoryStream = new MemoryStream(body);
			// The cast requires the stored body to be a Message, which is then wrapped in a new
			// VALRELIOMessage.
			Message message = (Message) Formatter.Deserialize(memoryStream);
			VALRELIOMessage valrelioMessage = new VALRELIOMessage(message);
			valrelioMessage.SendTime = GetValue<DateTime>(values, 2);
			long ticks = GetValue<long>(values, 3);
			TimeSpan timeSpan = TimeSpan.FromTicks(ticks);
			valrelioMessage.TimeToBeReceived = timeSpan;
			// Both expiry spans come from the single stored tick count.
			valrelioMessage.TimeToReachQueue = timeSpan;
			string queueName = GetValue<string>(values, 4);
			if (queueName != null)
			{
				LocalQueueKey key = new LocalQueueKey(queueName);
				
				// The stored name, including any "$Private@" prefix, is reopened as a local SQL
				// queue, whatever kind the original response queue was.
				valrelioMessage.SetResponseQueue(Open(key));
			}
			return valrelioMessage;
		}

		private DbDataReader ExecuteReader(string localQueueName, string sqlText, Hashtable parameters)
		{
			var connection = SqlUtils.GetConnection(localQueueName);
			DbCommand cmd = connection.CreateCommand();
			bool isClosed = false;
			try
			{
				isClosed = SqlUtils.Open(connection);
				InitCommand(cmd,sqlText,parameters);
				var behavior = CommandBehavior.Default;
				if(isClosed)
				{
					// With CloseConnection, disposing the returned reader also closes the
					// connection, as happens in InnerReceiveAction's using block.
					behavior = CommandBehavior.CloseConnection;
				}
				return cmd.ExecuteReader(behavior);
			}
			finally
			{
				cmd.Dispose();
				SqlUtils.Close(connection);
			}
		}
		
		
		private void ExecuteNonQuery(string localQueueName, string sqlText, Hashtable parameters)
		{
			var connection = SqlUtils.GetConnection(localQueueName);
			DbCommand cmd = connection.CreateCommand();
			try
			{
				SqlUtils.Open(connection);
				InitCommand(cmd,sqlText,parameters);
				cmd.ExecuteNonQuery();
			}
			finally
			{
				cmd.Dispose();
				SqlUtils.Close(connection);
			}
		}
		
		
		private static void InitCommand(DbCommand cmd, string sqlText, Hashtable parameters)
		{
			cmd.CommandText = sqlText;
			if (parameters != null)
			{
				// Hashtable order is unspecified, so parameters are bound by name through
				// SqlUtils.ToParameterName, and the SQL must refer to them by name.
				foreach (DictionaryEntry entry in parameters)
				{
					DbParameter parameter = cmd.CreateParameter();
					parameter.ParameterName = SqlUtils.ToParameterName((string)entry.Key);
					parameter.Value = entry.Value;
					cmd.Parameters.Add(parameter);
				}
			}
		}

	}
}
