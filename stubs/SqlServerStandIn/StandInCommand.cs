// Stands in for SQL Server: a command that writes its text (and parameter values) to the stand-in's log and answers
// with empty results; a statement containing RAISERROR fails, as it would on a server.
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;

namespace Artisan.SqlServerStandIn
{
    public sealed class StandInCommand : DbCommand
    {
        private readonly StandInParameterCollection parameters = new StandInParameterCollection();

        public override string CommandText { get; set; } = "";

        public override int CommandTimeout { get; set; } = 30;

        public override CommandType CommandType { get; set; } = CommandType.Text;

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection { get; set; }

        protected override DbParameterCollection DbParameterCollection => parameters;

        protected override DbTransaction DbTransaction { get; set; }

        public override void Cancel()
        {
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter() => new StandInParameter();

        public override int ExecuteNonQuery()
        {
            Send();
            // Always -1, whereas SqlCommand returns the count of rows an INSERT, UPDATE or DELETE
            // affected.
            return -1;
        }

        public override object ExecuteScalar()
        {
            Send();
            return null;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            Send();
            return new StandInDataReader();
        }

        private void Send()
        {
            var connection = DbConnection as StandInConnection
                ?? throw new InvalidOperationException("The command has no stand-in connection.");
            var text = CommandText;

            if (parameters.Count > 0)
                text += Environment.NewLine + "-- parameters: " + string.Join(", ", parameters.Cast<DbParameter>().Select(p => Format(p.Value)));

            connection.Log(text);

            // Any text containing RAISERROR fails here, even at severity 10 or lower, which SQL
            // Server does not treat as an error.
            if (CommandText.IndexOf("RAISERROR", StringComparison.OrdinalIgnoreCase) >= 0)
                throw new StandInException("RAISERROR: " + CommandText.Trim());
        }

        private static string Format(object value)
        {
            if (value == null || value == DBNull.Value)
                return "NULL";
            if (value is string s)
                return "N'" + s.Replace("'", "''") + "'";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
