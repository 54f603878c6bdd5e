using System;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace RALRITIA.Setup.Helpers
{
    /// <summary>
    /// SQL Server instances and OLE DB / ODBC drivers as Windows records them in the registry, and OLE DB connection strings.
    /// </summary>
    public static class DbHelper
    {
        private static readonly string[] SqlServerKeys = { @"SOFTWARE\Microsoft\Microsoft SQL Server", @"SOFTWARE\WOW6432Node\Microsoft\Microsoft SQL Server" };
        private const string OleDbProviderKey = @"SOFTWARE\Classes\CLSID\{5A23DE84-1D7B-4A16-8DED-B29C09CB648D}";
        private const string OdbcDriversKey = @"SOFTWARE\ODBC\ODBCINST.INI\ODBC Drivers";
        private const string OdbcDrivers6432Key = @"SOFTWARE\WOW6432Node\ODBC\ODBCINST.INI\ODBC Drivers";

        /// <summary>
        /// The Microsoft OLE DB Driver for SQL Server (MSOLEDBSQL) has its class registered; it speaks TLS 1.2, the old SQLOLEDB does not.
        /// </summary>
        public static bool HasOleDbTLS12Support
        {
            get
            {
                using (var key = Registry.LocalMachine.OpenSubKey(OleDbProviderKey))
                    return key != null;
            }
        }

        public static bool HasOdbcTLS12Support => BestOdbcDriver != null;

        public static bool HasOdbc6432TLS12Support => BestOdbcDriver6432 != null;

        /// <summary>
        /// The newest installed "ODBC Driver N for SQL Server", or null.
        /// </summary>
        public static string BestOdbcDriver => GetBestOdbcDriver(OdbcDriversKey);

        /// <summary>
        /// The newest installed 32-bit "ODBC Driver N for SQL Server" on a 64-bit system, or null.
        /// </summary>
        public static string BestOdbcDriver6432 => GetBestOdbcDriver(OdbcDrivers6432Key);

        /// <summary>
        /// The SQL Server instances installed on this machine (value InstalledInstances), as server names.
        /// </summary>
        public static string[] GetKnownServers()
        {
            return SqlServerKeys
                .SelectMany(path =>
                {
                    using (var key = Registry.LocalMachine.OpenSubKey(path))
                        return key?.GetValue("InstalledInstances") as string[] ?? new string[0];
                })
                .Select(instance => string.Compare(instance, "MSSQLSERVER", true) == 0 ? Environment.MachineName : Environment.MachineName + "\\" + instance)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
        }

        /// <summary>
        /// Builds an OLE DB connection string for SQL Server; <paramref name="additionalOptions"/> is appended when not empty.
        /// </summary>
        public static string BuildOleDbConnectionString(string server, string catalog, string user, string password, bool integratedSecurity, string additionalOptions)
        {
            var builder = new DbConnectionStringBuilder();

            builder["Provider"] = HasOleDbTLS12Support ? "MSOLEDBSQL" : "SQLOLEDB";
            builder["Data Source"] = server;

            if (!string.IsNullOrEmpty(catalog))
                builder["Initial Catalog"] = catalog;

            if (integratedSecurity)
            {
                builder["Integrated Security"] = "SSPI";
            }
            else
            {
                builder["User ID"] = user;
                builder["Password"] = password;
            }

            if (string.IsNullOrEmpty(additionalOptions))
                return builder.ConnectionString;

            return builder.ConnectionString + ";" + additionalOptions;
        }

        private static string GetBestOdbcDriver(string path)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(path))
            {
                if (key == null)
                    return null;

                return key.GetValueNames()
                    .Where(name => string.Compare(key.GetValue(name) as string, "Installed", true) == 0)
                    .Select(name => Regex.Match(name, @"^ODBC Driver (\d+) for SQL Server$", RegexOptions.IgnoreCase))
                    .Where(match => match.Success)
                    .OrderByDescending(match => int.Parse(match.Groups[1].Value))
                    .Select(match => match.Value)
                    .FirstOrDefault();
            }
        }
    }
}
