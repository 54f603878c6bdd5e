// Stands in for SQL Server: a command parameter; the stand-in only logs its value.
using System.Data;
using System.Data.Common;

namespace Artisan.SqlServerStandIn
{
    public sealed class StandInParameter : DbParameter
    {
        public override DbType DbType { get; set; } = DbType.String;

        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;

        public override bool IsNullable { get; set; } = true;

        public override string ParameterName { get; set; } = "";

        public override int Size { get; set; }

        public override string SourceColumn { get; set; } = "";

        public override bool SourceColumnNullMapping { get; set; }

        public override object Value { get; set; }

        /// <summary>
        /// Fixes String, whereas SqlParameter's reset lets the type follow Value again.
        /// </summary>
        public override void ResetDbType() => DbType = DbType.String;
    }
}
