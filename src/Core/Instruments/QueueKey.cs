/*
 * Identifies queues by name, optionally with a host and a port, and serves as cache keys and
 * response-queue references. Equality first requires the exact same runtime type, then each level
 * compares its own field. GetHashCode and ToString build on the base class in the same layered
 * way. Custom serialization stores each level's field under its own name through chained
 * constructors and overrides.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace VALRELIO.Runtime.Messaging.Core.Instruments
{
	[Serializable]
	public abstract class QueueKey : ISerializable
	{
		/// <summary>
		///     获取队列名称
		/// </summary>
		public string QueueName
		{
			get;
		}

		public QueueKey(string queueName)
		{
			QueueName = queueName;
		}

		#region 重写的方法

		public override int GetHashCode()
		{
			return QueueName.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			// Because the runtime types must match exactly, a LocalQueueKey and a RemoteQueueKey
			// with the same name are not equal, and a RemoteQueueKey never equals a
			// RemoteQueueKey2.
			if (obj.GetType() == GetType())
			{
				QueueKey key = obj as QueueKey;
				// String == compares ordinally, so names that differ only in case are different
				// keys.
				return key.QueueName == QueueName;
			}
			return false;
		}

		public override string ToString()
		{
			return QueueName;
		}

		#endregion

		#region ISerializable实现

		protected QueueKey(SerializationInfo info, StreamingContext context)
		{
			QueueName = info.GetString("QueueName");
		}

		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			GetObjectData(info, context);
		}

		/// <summary>
		/// Subclasses override this, call the base first and then add their own field, matching the
		/// chained deserialization constructors.
		/// </summary>
		protected virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("QueueName", QueueName);
		}

		#endregion
	}

	/// <summary>
	///     本地队列键
	/// </summary>
	[Serializable]
	[System.Diagnostics.DebuggerDisplay("QueueName = {QueueName}")]
	public class LocalQueueKey : QueueKey
	{
		public LocalQueueKey(string queueName) : base(queueName)
		{
		}
	}

	/// <summary>
	///     远程队列键
	/// </summary>
	[Serializable]
	[System.Diagnostics.DebuggerDisplay("QueueName = {QueueName}, HostName = {HostName}")]
	public class RemoteQueueKey : QueueKey
	{
		public const string LocalHostName = ".";

		/// <summary>
		///     主机名
		/// </summary>
		public string HostName
		{
			get;
		}

		public RemoteQueueKey(string queueName) : this(RemoteQueueKey.LocalHostName, queueName)
		{
		}

		public RemoteQueueKey(string hostName, string queueName) : base(queueName)
		{
			HostName = hostName;
		}

		#region 重写的方法

		public override int GetHashCode()
		{
			// Example: name hash h and host hash g give h*29+g, and RemoteQueueKey2 then
			// multiplies that result by 29 and adds the port.
			return base.GetHashCode() * 29 + HostName.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (!base.Equals(obj))
			{
				return false;
			}
			// The base check already proved obj has exactly this type, so the cast cannot yield
			// null.
			RemoteQueueKey key = obj as RemoteQueueKey;
			return key.HostName == HostName;
		}

		public override string ToString()
		{
			// Example: queue "q" on host "h" prints "q@h", and a RemoteQueueKey2 for it with port
			// 80 prints "q@h:80".
			return base.ToString() + "@" + HostName;
		}

		#endregion

		#region ISerializable实现

		protected RemoteQueueKey(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			HostName = info.GetString("HostName");
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("HostName", HostName);
		}

		#endregion
	}

	/// <summary>
	///     远程队列键2
	/// </summary>
	[Serializable]
	[System.Diagnostics.DebuggerDisplay("QueueName = {QueueName}, HostName = {HostName}, Port = {Port}")]
	public class RemoteQueueKey2 : RemoteQueueKey
	{
		public int Port
		{
			get;
		}
		
		/// <summary>
		/// Uses the same "." as LocalHostName.
		/// </summary>
		public RemoteQueueKey2(int port, string queueName) : this(".", port, queueName)
		{
		}

		public RemoteQueueKey2(string hostName, int port, string queueName) : base(hostName, queueName)
		{
			Port = port;
		}

		#region 重写的方法

		public override int GetHashCode()
		{
			return base.GetHashCode() * 29 + Port;
		}

		public override bool Equals(object obj)
		{
			if (!base.Equals(obj))
			{
				return false;
			}
			RemoteQueueKey2 key = obj as RemoteQueueKey2;
			return key.Port == Port;
		}

		public override string ToString()
		{
			return base.ToString() + ":" + Port;
		}

		#endregion

		#region ISerializable实现

		protected RemoteQueueKey2(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			Port = info.GetInt32("Port");
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Port", Port);
		}

		#endregion
	}
}
