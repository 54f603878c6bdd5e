// Stands in for SQL Server: a connection that opens when the connection string names a server (Data Source or Server)
// and writes every statement sent over it to the log file named by the environment variable SQLSTANDIN_LOG
// (default: SqlServerStandIn.log in the temp folder).
using System;
using System.Data;
using System.Data.Common;
using System.IO;

namespace Artisan.SqlServerStandIn
{
    public sealed class StandInConnection : DbConnection
    {
        private static readonly object LogLock = new object();

        private string connectionString = "";
        private string database = "";
        private string dataSource = "";
        private ConnectionState state = ConnectionState.Closed;

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value ?? "";
                var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
                dataSource = Get(builder, "Data Source") ?? Get(builder, "Server") ?? "";
                database = Get(builder, "Initial Catalog") ?? Get(builder, "Database") ?? "";
            }
        }

        public override string Database => database;

        public override string DataSource => dataSource;

        /// <summary>
        /// Fixed and readable while closed, whereas SqlConnection reports the connected server's
        /// version and throws when closed.
        /// </summary>
        public override string ServerVersion => "15.00.0000";

        public override ConnectionState State => state;

        public static string LogPath =>
            Environment.GetEnvironmentVariable("SQLSTANDIN_LOG") ?? Path.Combine(Path.GetTempPath(), "SqlServerStandIn.log");

        public override void Open()
        {
            // Only checks that a server is named and never connects; unlike SqlConnection, it does
            // not throw when already open.
            if (string.IsNullOrWhiteSpace(dataSource))
                throw new StandInException("A network-related or instance-specific error occurred while establishing a connection to SQL Server. The server was not found or was not accessible.");

            state = ConnectionState.Open;
        }

        public override void Close() => state = ConnectionState.Closed;

        public override void ChangeDatabase(string databaseName)
        {
            Log("USE [" + databaseName + "]");
            database = databaseName;
        }

        /// <summary>
        /// SqlConnection would start a server transaction here.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) =>
            throw new NotSupportedException("The SQL Server stand-in has no transactions.");

        protected override DbCommand CreateDbCommand() => new StandInCommand { Connection = this };

        internal void Log(string statement)
        {
            if (state != ConnectionState.Open)
                throw new InvalidOperationException("The connection is not open.");

            lock (LogLock)
                File.AppendAllText(LogPath, string.Format("-- {0} [{1}].[{2}]{3}{4}{3}GO{3}", DateTime.Now.ToString("s"), dataSource, database, Environment.NewLine, statement));
        }

        private static string Get(DbConnectionStringBuilder builder, string key) =>
            builder.TryGetValue(key, out var value) ? value as string : null;
    }
}
