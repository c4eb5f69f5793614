/*
 * Keeps one open SQLite connection per queue, each backed by a file named after the queue in the
 * application's data folder, and holds the SQL run against its InProcQueue table. GetConnection
 * writes the file from an embedded template database when it is missing or fails a test query,
 * then opens and caches the connection for reuse. Parameters use a "$" prefix, which
 * ToParameterName adds to plain names.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;

using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Config;

namespace VALRELIO.Runtime.Messaging.Core.Instruments
{
    internal static class SqlUtils
    {
        private const string ParameterPrefix = "$";

        private static DbProviderFactory _factory;

        /// <summary>
        /// 发送消息的SQL
        /// </summary>
        public static readonly string SEND_MESSAGE_SQL =
            string.Format(
@"insert into InProcQueue 
(ID, Body, SendTime, TimeToBeReceived, ResponseQueueName) 
values({0}ID, {0}Body, {0}SendTime, {0}TimeToBeReceived, {0}ResponseQueueName)", ParameterPrefix);

        /// <summary>
        /// Returns at most one row; RECEIVE deletes by ID, so a peek followed by a receive with
        /// that row's ID takes it out of the queue.
        /// </summary>
        public static readonly string PEEK_MESSAGE_SQL =
            string.Format(
@"select ID, Body, SendTime, TimeToBeReceived, ResponseQueueName 
from InProcQueue limit 1", ParameterPrefix);

        /// <summary>
        /// 接收消息的SQL
        /// </summary>
        public static readonly string RECEIVE_MESSAGE_SQL =
            string.Format(
@"delete from InProcQueue where ID = {0}ID", ParameterPrefix);

        /// <summary>
        /// 测试SQLITE数据库是否有效的SQL
        /// </summary>
        private static readonly string TEST_SQL = "select ID from InProcQueue limit 1";

        /// <summary>
        /// Open connections keyed by queue name; nothing in this class removes them, so each stays
        /// open once created.
        /// </summary>
        private static Hashtable _connections = new Hashtable();

        private static string _queueFileDir;

        static SqlUtils()
        {
            _factory = DbProviderFactories.GetFactory("System.Data.SQLite");
            _queueFileDir = VALRELIOConfigurationManager.GetAppDataStorageFullPath("data", "FileStorage\\DataFiles\\queues");
        }

        public static DbConnection GetConnection(string queueName)
        {
            // Passed to the connection string as pooling=False.
            bool pool = false;
            // Read without the lock first; Hashtable allows this alongside one writer, and the
            // second read under the lock stops two threads from opening the same queue.
            DbConnection ret = (DbConnection)_connections[queueName];
            if (ret == null)
            {
                lock (_connections)
                {
                    ret = (DbConnection)_connections[queueName];
                    if (ret == null)
                    {
                        // 只在建立连接之前检查文件，已打开的连接下面的文件不会被覆盖
                        string sqlFileFullName = EnsureQueueFileExists(queueName);
                        ret = CreateConnection(sqlFileFullName, pool);
                        ret.Open();
                        _connections.Add(queueName, ret);
                    }
                }
            }
            return ret;
        }

        private static string EnsureQueueFileExists(string queueName)
        {
            // Example: queue "orders" maps to orders.gmq inside the queue directory.
            string fileName = queueName + ".gmq";

            EnsureQueueFileDirectoryExists(_queueFileDir);
            
            string sqlFileFullName = Path.Combine(_queueFileDir, fileName);
            
            if (!File.Exists(sqlFileFullName) || 
                //这一步测试sqlite数据库是否有效，
                //如果数据库文件已经存在，但因为编码不一致，或导致文件损坏而无法打开
                //则需要重新创建该数据库，这样将导致当前队列无法工作的风险
                !TestConnection(sqlFileFullName))
            {
                // FileMode.Create truncates any existing file, so a file that failed the test is
                // replaced by a fresh copy of the embedded template.
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(SqlUtils), "app.db"))
                using (FileStream fs = new FileStream(sqlFileFullName, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    stream.CopyTo(fs);
                    fs.Flush();
                }
            }
            return sqlFileFullName;
        }

        private static void EnsureQueueFileDirectoryExists(string queueFileDir)
        {
            if (Directory.Exists(queueFileDir))
            {
                return;
            }
            Directory.CreateDirectory(queueFileDir);
        }

        private static DbConnection CreateConnection(string sqlFileFullName, bool pool)
        {
            DbConnection ret = _factory.CreateConnection();
            // The bool is formatted as True or False; journal mode=memory keeps the rollback
            // journal in memory rather than in a file beside the database.
            ret.ConnectionString = 
                string.Format("data source={0};flags=none;journal mode=memory;default timeout=30;cache size=4000;version=3;pooling={1};", sqlFileFullName, pool);
            return ret;
        }
        /// <summary>
        /// A DbException, from opening the file or from the test query, counts as invalid, unless it
        /// says that another connection holds the file locked (SQLITE_BUSY 5, SQLITE_LOCKED 6).
        /// </summary>
        private static bool TestConnection(string sqlFileFullName)
        {
            // Only a DbException is turned into a result; any other exception propagates out
            // through GetConnection.
            DbConnection conn = CreateConnection(sqlFileFullName, false);
            DbCommand cmd = conn.CreateCommand();
            try
            {
                conn.Open();
                cmd.CommandText = TEST_SQL;
                cmd.ExecuteScalar();
                return true;
            }
            catch (DbException ex)
            {
                // 提供程序的错误码属性各有类型（整数或枚举），取异常类型自己声明的那个
                PropertyInfo code = ex.GetType().GetProperty("ErrorCode", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                // Falls back to DbException.ErrorCode when the concrete type declares no ErrorCode
                // of its own.
                int errorCode = code == null ? ex.ErrorCode : Convert.ToInt32(code.GetValue(ex, null));
                // A busy or locked file is reported as valid, so a database that another
                // connection is using is not overwritten.
                return errorCode == 5 || errorCode == 6;
            }
            finally
            {
                cmd.Dispose();
                // Closed in every case, so the test never keeps the file open ahead of the real
                // connection.
                conn.Close();
            }
        }

        /// <summary>
        /// 将参数名转为当前的SQL语句里的参数名
        /// </summary>
        internal static string ToParameterName(string paramName)
        {
            // Example: "ID" becomes "$ID", matching the placeholders in the SQL above.
            return ParameterPrefix + paramName;
        }

        internal static bool Open(DbConnection connection)
        {
            return false;
        }
        internal static void Close(DbConnection connection)
        {

        }
    }
}
