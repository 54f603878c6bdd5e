// Stands in for SQL Server: the error the stand-in raises where a server would (no server named, RAISERROR).
using System.Data.Common;

namespace Artisan.SqlServerStandIn
{
    public sealed class StandInException : DbException
    {
        public StandInException(string message) : base(message)
        {
        }
    }
}
