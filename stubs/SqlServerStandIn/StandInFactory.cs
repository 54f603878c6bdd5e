// Stands in for SQL Server: the ADO.NET provider factory that DbProviderFactories hands out for the invariant
// name "Artisan.SqlServerStandIn" (registered in Setup.exe.config by stubs/start.sh).
using System.Data.Common;

namespace Artisan.SqlServerStandIn
{
    public sealed class StandInFactory : DbProviderFactory
    {
        public static readonly StandInFactory Instance = new StandInFactory();

        public override DbConnection CreateConnection() => new StandInConnection();
    }
}
