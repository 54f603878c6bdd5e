/*
 * Reads and changes SQL Server databases through an ADO.NET provider chosen from the registry.
 * Every public method opens its own connection through OpenConnection and disposes it before
 * returning. Scripts are split on GO lines and run batch by batch; table structure is read from
 * INFORMATION_SCHEMA into NBDbTableCollection; and CompareTables matches a structure file against
 * such a read. InsertTableData upserts the rows of a data file and is the only method that changes
 * instance state, the three Status properties it updates as rows are written. Most statement
 * errors are appended to the caller's StringBuilder rather than thrown, while connection failures
 * are thrown.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.OleDb;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using RALRITIA.Common.Domain;

namespace RALRITIA.Common.Infrastructure
{
    /// <summary>
    /// Reads and changes SQL Server databases through the ADO.NET provider named by the registry value
    /// <c>HKLM\Software\Artisan\Installer</c> <c>DbFactory</c> (default System.Data.OleDb).
    /// </summary>
    public class NBDatabaseManager
    {
        private const string FactoryKey = @"HKEY_LOCAL_MACHINE\Software\Artisan\Installer\"; // spelled as SetupForm.GetApiUrl opens it
        private const string DefaultFactory = "System.Data.OleDb";

        /// <summary>
        /// The result columns are, by index: 0 table, 1 column, 2 ordinal, 3 data type, 4 max
        /// length, 5 nullable, 6 default, 7 identity flag, 8 primary key constraint name (null when
        /// the column is not in the key). GetTables reads them by these indexes, so their order
        /// must stay.
        /// </summary>
        private const string TablesQuery =
            "SELECT c.TABLE_NAME, c.COLUMN_NAME, c.ORDINAL_POSITION, c.DATA_TYPE, c.CHARACTER_MAXIMUM_LENGTH, c.IS_NULLABLE, c.COLUMN_DEFAULT, " +
            "COLUMNPROPERTY(OBJECT_ID(QUOTENAME(c.TABLE_SCHEMA) + '.' + QUOTENAME(c.TABLE_NAME)), c.COLUMN_NAME, 'IsIdentity') AS IS_IDENTITY, k.CONSTRAINT_NAME " +
            "FROM INFORMATION_SCHEMA.COLUMNS c " +
            "INNER JOIN INFORMATION_SCHEMA.TABLES t ON t.TABLE_SCHEMA = c.TABLE_SCHEMA AND t.TABLE_NAME = c.TABLE_NAME AND t.TABLE_TYPE = 'BASE TABLE' " +
            "LEFT JOIN (SELECT tc.TABLE_SCHEMA, tc.TABLE_NAME, tc.CONSTRAINT_NAME, ku.COLUMN_NAME FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS tc " +
            "INNER JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE ku ON ku.CONSTRAINT_SCHEMA = tc.CONSTRAINT_SCHEMA AND ku.CONSTRAINT_NAME = tc.CONSTRAINT_NAME " +
            "WHERE tc.CONSTRAINT_TYPE = 'PRIMARY KEY') k ON k.TABLE_SCHEMA = c.TABLE_SCHEMA AND k.TABLE_NAME = c.TABLE_NAME AND k.COLUMN_NAME = c.COLUMN_NAME " +
            "WHERE c.TABLE_SCHEMA = 'dbo'";

        /// <summary>
        /// Gets the name of the table that is being filled by <see cref="InsertTableData"/>.
        /// </summary>
        public string StatusInsertTableName { get; private set; } = "";

        /// <summary>
        /// Gets the number of rows of the table that is being filled.
        /// </summary>
        public int StatusInsertTableRows { get; private set; }

        /// <summary>
        /// Gets the number of rows of the table that have been written.
        /// </summary>
        public int StatusInsertTableProgress { get; private set; }

        #region Connection

        /// <summary>
        /// The provider invariant name comes from the registry value DbFactory, or
        /// System.Data.OleDb when it is unset or empty; DbProviderFactories.GetFactory throws for a
        /// name that is not registered.
        /// </summary>
        private static DbConnection OpenConnection(string connectionString)
        {
            var name = Registry.GetValue(FactoryKey, "DbFactory", null) as string;
            var factory = DbProviderFactories.GetFactory(string.IsNullOrEmpty(name) ? DefaultFactory : name);
            var connection = factory.CreateConnection();

            connection.ConnectionString = connectionString;

            try
            {
                connection.Open();
            }
            catch
            {
                // A connection that fails to open is disposed before the exception is rethrown
                // unchanged.
                connection.Dispose();
                throw;
            }

            return connection;
        }

        /// <summary>
        /// Parameters get no names, so they bind to the "?" markers in text by position; values
        /// must be passed in the same order as the markers.
        /// </summary>
        private static DbCommand CreateCommand(DbConnection connection, string text, params object[] values)
        {
            var command = connection.CreateCommand();
            command.CommandText = text;

            foreach (var value in values)
            {
                var parameter = command.CreateParameter();
                // A null value is sent as DBNull.Value, i.e. SQL NULL.
                parameter.Value = value ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }

            return command;
        }

        private static IEnumerable<string> SplitBatches(string script)
        {
            if (string.IsNullOrWhiteSpace(script))
                return Enumerable.Empty<string>();

            // Multiline mode makes ^ and $ match at each line; a line holding only GO, in any case
            // and with optional spaces or tabs, separates batches. "\r?" takes the CR of a CRLF
            // ending. A line such as "GO 5" is not a separator and stays in its batch.
            return Regex.Split(script, @"^[ \t]*GO[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase)
                .Where(batch => !string.IsNullOrWhiteSpace(batch));
        }

        #endregion

        #region Scripts

        /// <summary>
        /// Runs a script batch by batch (batches are separated by <c>GO</c> lines); a failing batch is written to the error log and the run goes on.
        /// </summary>
        public void RunSQLScript(string connectionString, string script, StringBuilder errorLog)
        {
            RunBatches(connectionString, script, errorLog, false);
        }

        /// <summary>
        /// Runs a script batch by batch and returns the first value the last batch answered with.
        /// </summary>
        public object RunSQLScriptScalar(string connectionString, string script, StringBuilder errorLog)
        {
            return RunBatches(connectionString, script, errorLog, true);
        }

        private static object RunBatches(string connectionString, string script, StringBuilder errorLog, bool scalar)
        {
            // Each successful batch overwrites result and a failing one resets it to null, so the
            // caller gets the scalar of the last batch, or null if that batch failed or returned
            // no row.
            object result = null;
            var batches = SplitBatches(script).ToList();

            // An empty or whitespace-only script returns null without opening a connection.
            if (batches.Count == 0)
                return null;

            // All batches share one connection, so session settings made by one batch carry into
            // the next.
            using (var connection = OpenConnection(connectionString))
            {
                foreach (var batch in batches)
                {
                    try
                    {
                        using (var command = CreateCommand(connection, batch))
                        {
                            if (scalar)
                                result = command.ExecuteScalar();
                            else
                                command.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        result = null;
                        // The batch is logged with its error, and the loop goes on with the next
                        // batch.
                        errorLog.AppendLine($"{ex.Message}\r\n{batch.Trim()}");
                    }
                }
            }

            return result;
        }

        #endregion

        #region Structure

        /// <summary>
        /// Gets the server's databases; throws when the server cannot be reached, so it serves as a connection test.
        /// </summary>
        public void GetCatalogs(string connectionString, out string[] catalogs)
        {
            // The server query lists every database name; open or query errors are thrown, not
            // logged.
            var result = new List<string>();

            using (var connection = OpenConnection(connectionString))
            using (var command = CreateCommand(connection, "SELECT name FROM sys.databases ORDER BY name"))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                    result.Add(reader.GetString(0));
            }

            catalogs = result.ToArray();
        }

        /// <summary>
        /// Reads the tables of the database (schema dbo) as the structure files hold them; <paramref name="tableName"/> limits it to one table when not empty.
        /// </summary>
        public NBDbTableCollection GetTables(string connectionString, string tableName)
        {
            var tables = new NBDbTableCollection { DbType = NBDbTypes.SQL };
            var query = TablesQuery;

            // The filter is appended before ORDER BY is added below, and its "?" is bound to
            // tableName.
            if (!string.IsNullOrEmpty(tableName))
                query += " AND c.TABLE_NAME = ?";

            using (var connection = OpenConnection(connectionString))
            {
                // The collection takes the name of the database and server the connection actually
                // opened.
                tables.Name = connection.Database;
                tables.Datasource = connection.DataSource;

                // Rows arrive sorted by table and ordinal, so each table is created at its first
                // row and its columns are added in column order.
                using (var command = string.IsNullOrEmpty(tableName)
                    ? CreateCommand(connection, query + " ORDER BY c.TABLE_NAME, c.ORDINAL_POSITION")
                    : CreateCommand(connection, query + " ORDER BY c.TABLE_NAME, c.ORDINAL_POSITION", tableName))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var name = reader.GetString(0);
                        var table = tables.GetTable(name);

                        if (table == null)
                        {
                            table = new NBDbTable(name);
                            tables.Add(table);
                        }

                        var typeName = reader.GetString(3).ToLowerInvariant();
                        // CHARACTER_MAXIMUM_LENGTH is NULL for non-character types, which gives 0,
                        // and -1 for (max) types.
                        var length = reader.IsDBNull(4) ? 0 : Convert.ToInt32(reader.GetValue(4));
                        // nvarchar(max) has length -1 and becomes IsLong with Length 0;
                        // varchar(50) keeps Length 50 and is not long; text, ntext, image and xml
                        // are always long.
                        var isLong = length == -1 || typeName == "text" || typeName == "ntext" || typeName == "image" || typeName == "xml";
                        // The same mapped OleDbType value is stored as both the database and the
                        // working type id.
                        var type = (int)GetOleDbType(typeName);

                        var column = new NBDbColumn
                        {
                            ID = Convert.ToInt32(reader.GetValue(2)),
                            Name = reader.GetString(1),
                            DbTypeID = type,
                            WorkingTypeID = type,
                            WorkingTypeName = typeName,
                            Length = isLong ? 0 : length,
                            IsLong = isLong,
                            IsNullable = string.Compare(reader.GetString(5), "YES", true) == 0,
                            DefaultValue = reader.IsDBNull(6) ? null : GetDefaultValue(reader.GetString(6)),
                            IsIdentity = !reader.IsDBNull(7) && Convert.ToInt32(reader.GetValue(7)) == 1,
                            IsKey = !reader.IsDBNull(8)
                        };

                        // Every key column carries the same constraint name, so setting it again
                        // per column does not change it.
                        if (column.IsKey)
                            table.PrimaryKey = reader.GetString(8);

                        table.Columns.Add(column);
                    }
                }
            }

            return tables;
        }

        /// <summary>
        /// Maps a lower-cased SQL Server type name to an OleDbType; several names share one type,
        /// e.g. datetime2 and date both give DBTimeStamp.
        /// </summary>
        private static OleDbType GetOleDbType(string typeName)
        {
            switch (typeName)
            {
                case "int": return OleDbType.Integer;
                case "bigint": return OleDbType.BigInt;
                case "smallint": return OleDbType.SmallInt;
                case "tinyint": return OleDbType.UnsignedTinyInt;
                case "bit": return OleDbType.Boolean;
                case "float": return OleDbType.Double;
                case "real": return OleDbType.Single;
                case "decimal": case "numeric": return OleDbType.Numeric;
                case "money": case "smallmoney": return OleDbType.Currency;
                case "datetime": case "datetime2": case "smalldatetime": case "date": return OleDbType.DBTimeStamp;
                case "char": case "varchar": case "text": return OleDbType.Char;
                case "nchar": case "nvarchar": case "ntext": case "xml": return OleDbType.WChar;
                case "binary": case "varbinary": case "image": case "timestamp": return OleDbType.Binary;
                case "uniqueidentifier": return OleDbType.Guid;
                // Any type not listed, such as time or sql_variant, maps to Variant.
                default: return OleDbType.Variant;
            }
        }

        /// <summary>
        /// SQL Server reports defaults wrapped in parentheses, "((0))" or "(getdate())"; the structure files hold "0" and "getdate".
        /// </summary>
        private static string GetDefaultValue(string value)
        {
            value = value.Trim();

            // Strips outer parentheses only while the first one closes at the last character:
            // "((0))" gives "(0)" then "0", while "(1)+(2)" stays as it is.
            while (value.Length > 1 && value[0] == '(' && value[value.Length - 1] == ')' && WrapsAll(value))
                value = value.Substring(1, value.Length - 2).Trim();

            // "(getdate())" becomes "getdate()" above and then "getdate"; the match ignores case.
            return string.Compare(value, "getdate()", true) == 0 ? "getdate" : value;
        }

        /// <summary>
        /// True when the parenthesis depth first returns to zero at the last character, i.e. the
        /// opening parenthesis encloses the whole value; parentheses inside string literals are
        /// counted too.
        /// </summary>
        private static bool WrapsAll(string value)
        {
            var depth = 0;

            for (var i = 0; i < value.Length; i++)
            {
                if (value[i] == '(') depth++;
                else if (value[i] == ')') depth--;

                if (depth == 0 && i < value.Length - 1)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Compares a structure file with the database: new tables, new columns, altered columns and primary keys to recreate, for SQL Server.
        /// </summary>
        public NBDbTableCompareResult CompareTables(NBDbTableCollection fromFile, NBDbTableCollection fromDb)
        {
            var result = new NBDbTableCompareResult(NBDbTypes.SQL);

            foreach (var fileTable in fromFile)
            {
                // Only tables in the file are visited, so tables found only in the database never
                // appear in the result.
                var dbTable = fromDb.GetTable(fileTable.Name);

                if (dbTable == null)
                {
                    // A table missing from the database is reported whole, and its columns are not
                    // compared.
                    result.NewTables.Add(fileTable);
                    continue;
                }

                NBDbTable newColumns = null;

                foreach (var fileColumn in fileTable.Columns)
                {
                    var dbColumn = dbTable.Columns.GetColumnByName(fileColumn.Name);

                    if (dbColumn == null)
                    {
                        // At most one entry per table is added to NewColumns, created at the first
                        // missing column and collecting all of them.
                        if (newColumns == null)
                        {
                            newColumns = new NBDbTable(fileTable.Name);
                            result.NewColumns.Add(newColumns);
                        }

                        newColumns.Columns.Add(fileColumn);
                        continue;
                    }

                    var difference = fileColumn.GetDifference(dbColumn);

                    // Only differences marked Alterd on one of these seven properties count; a
                    // column whose overall result is Alterd only through another property, or that
                    // shows MinorDifferences, is not reported.
                    if (difference.Result == NBColumnCompareResultType.Alterd
                        && (difference.DbTypeID == NBColumnCompareResultType.Alterd
                        || difference.WorkingTypeName == NBColumnCompareResultType.Alterd
                        || difference.Length == NBColumnCompareResultType.Alterd
                        || difference.IsLong == NBColumnCompareResultType.Alterd
                        || difference.IsIdentity == NBColumnCompareResultType.Alterd
                        || difference.IsNullable == NBColumnCompareResultType.Alterd
                        || difference.DefaultValue == NBColumnCompareResultType.Alterd))
                    {
                        result.AlteredTables.GetTable(fileTable.Name).Columns.Add(difference);
                    }
                }

                // Key column names are lower-cased and sorted, so order and case do not matter:
                // {Code, ID} in the file equals {id, code} in the database.
                var fileKeys = fileTable.Columns.GetKeyColumns().Select(c => c.Name.ToLowerInvariant()).OrderBy(n => n);
                var dbKeys = dbTable.Columns.GetKeyColumns().Select(c => c.Name.ToLowerInvariant()).OrderBy(n => n);

                if (!fileKeys.SequenceEqual(dbKeys))
                    result.RecreatePrimaryKeys.Add(new NBDbTable(fileTable.Name) { PrimaryKey = dbTable.PrimaryKey, Columns = fileTable.Columns });
            }

            return result;
        }

        #endregion

        #region Table Data

        /// <summary>
        /// Writes the rows of a table data (.dbd) file into its table.
        /// </summary>
        public void InsertTableData(string connectionString, string dbdFile, StringBuilder errorLog)
        {
            var data = NBTableData.LoadFromFile(dbdFile);
            // The name is bracket-quoted with "]" doubled, e.g. "Order]x" gives
            // "[dbo].[Order]]x]".
            var table = $"[dbo].[{data.Name.Replace("]", "]]")}]";

            // The status values are reset before connecting and stay at 0 progress if the method
            // returns early.
            StatusInsertTableName = data.Name;
            StatusInsertTableRows = data.Rows.Count;
            StatusInsertTableProgress = 0;

            using (var connection = OpenConnection(connectionString))
            {
                // When the data is for clean installs only and the table already has rows, the
                // method returns without changing anything.
                if (data.OnlyOnCleanInstall)
                {
                    using (var command = CreateCommand(connection, $"SELECT COUNT(*) FROM {table}"))
                    {
                        var count = command.ExecuteScalar();

                        if (count != null && count != DBNull.Value && Convert.ToInt32(count) > 0)
                            return;
                    }
                }

                if (data.ClearBeforeInstall)
                    Execute(connection, $"DELETE FROM {table}", errorLog);

                var names = string.Join(", ", data.ColumnNames.Select(c => $"N'{c.Replace("'", "''")}'"));
                // SET IDENTITY_INSERT is issued only when one of the data's columns is an identity
                // column of the table, because SQL Server rejects it for a table without one;
                // column names go in as N'' literals with quotes doubled.
                var identity = $"IF EXISTS (SELECT 1 FROM sys.identity_columns WHERE object_id = OBJECT_ID(N'{table.Replace("'", "''")}') AND name IN ({names})) SET IDENTITY_INSERT {table} ";

                Execute(connection, identity + "ON", errorLog);

                var columns = data.ColumnNames.Select(c => $"[{c.Replace("]", "]]")}]").ToList();
                // Key names are matched to data columns ignoring case; a key with no matching
                // column is dropped, and its index is not used.
                var keys = data.KeyColumns.Select(k => data.ColumnNames.FindIndex(c => string.Compare(c, k, true) == 0)).Where(i => i >= 0).ToList();
                var insert = $"INSERT INTO {table} ({string.Join(", ", columns)}) VALUES ({string.Join(", ", columns.Select(c => "?"))})";
                var where = string.Join(" AND ", keys.Select(i => $"{columns[i]} = ?"));
                // Indexes of the non-key columns, which the UPDATE sets.
                var sets = Enumerable.Range(0, columns.Count).Where(i => !keys.Contains(i)).ToList();

                foreach (var row in data.Rows)
                {
                    // Lazy sequence, enumerated again each time it is added below, in key order.
                    var keyValues = keys.Select(i => row.Columns[i]);
                    string text;
                    var values = new List<object>();

                    // With no key columns, every row is inserted as is, with only the row values
                    // as parameters.
                    if (keys.Count == 0)
                    {
                        text = insert;
                    }
                    else if (data.AllowUpdate && sets.Count > 0)
                    {
                        var update = $"UPDATE {table} SET {string.Join(", ", sets.Select(i => $"{columns[i]} = ?"))} WHERE {where}";

                        if (!string.IsNullOrEmpty(data.UpdateWhere))
                            update += $" AND ({data.UpdateWhere})";

                        text = $"IF EXISTS (SELECT 1 FROM {table} WHERE {where}) {update} ELSE {insert}";
                        // Parameters follow the "?" order: keys for EXISTS, set values, keys for
                        // the UPDATE WHERE, then all row values for the INSERT. For columns [Id,
                        // Name] keyed on Id and row (1, "A"), that gives 1, "A", 1, 1, "A".
                        values.AddRange(keyValues);
                        values.AddRange(sets.Select(i => row.Columns[i]));
                        values.AddRange(keyValues);
                    }
                    else
                    {
                        // Without updates, or when every column is a key, rows whose key already
                        // exists are left unchanged and only new keys are inserted.
                        text = $"IF NOT EXISTS (SELECT 1 FROM {table} WHERE {where}) {insert}";
                        values.AddRange(keyValues);
                    }

                    values.AddRange(row.Columns);
                    // A failing row is logged, and the loop goes on.
                    Execute(connection, text, errorLog, values.ToArray());

                    // Counts every row attempted, including rows that failed or were skipped by
                    // the IF.
                    StatusInsertTableProgress++;
                }

                // Runs after all rows, with the same guard, so IDENTITY_INSERT is left off for the
                // session.
                Execute(connection, identity + "OFF", errorLog);
            }
        }

        /// <summary>
        /// Runs one statement and logs its message with the statement text on failure; parameter
        /// values are not logged, and nothing is thrown.
        /// </summary>
        private static void Execute(DbConnection connection, string text, StringBuilder errorLog, params object[] values)
        {
            try
            {
                using (var command = CreateCommand(connection, text, values))
                    command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                errorLog.AppendLine($"{ex.Message}\r\n{text}");
            }
        }

        #endregion
    }
}
