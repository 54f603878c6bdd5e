/*
 * Collects the differences between two schemas: new tables, new columns, altered columns, primary
 * keys to recreate, deletions and minor differences. It turns the first four into DDL text for the
 * destination type fixed at construction. Each Get...Script method walks one collection, switches
 * on DestinationType for SQL, ACCESS or ORACLE syntax and skips any other type. Each column
 * definition comes from the matching private Get...ColumnStr helper. These helpers throw on an OLE
 * DB type they do not map, which aborts the whole script being built.
 */
using System;
using RALRITIA.Common;
using System.Data.OleDb;
using System.Text;

namespace RALRITIA.Common.Domain
{
    public class NBDbTableCompareResult
    {
        /// <summary>
        /// Only the constructor sets this, and there is no setter, so one instance produces scripts
        /// for a single destination.
        /// </summary>
        private NBDbTypes m_destinationType = NBDbTypes.SQL;
        /// <summary>
        /// Entries need full column definitions, since each becomes a complete CREATE TABLE.
        /// </summary>
        private NBDbTableCollection m_newTables = new NBDbTableCollection();
        /// <summary>
        /// GetNewColumnScript emits an ADD for every column each entry lists.
        /// </summary>
        private NBDbTableCollection m_newColumns = new NBDbTableCollection();
        /// <summary>
        /// Keyed by table name through GetTable; each entry's Columns hold comparison results whose
        /// To column becomes the ALTER definition.
        /// </summary>
        private NBDbAlteredTablesCollection m_alteredTables = new NBDbAlteredTablesCollection();
        /// <summary>
        /// Each entry needs its full column list with key flags and, for the old constraint to be
        /// dropped, its PrimaryKey name.
        /// </summary>
        private NBDbTableCollection m_recreatePrimaryKeys = new NBDbTableCollection();
        private NBDbTableCollection m_deletedColumns = new NBDbTableCollection();
        private NBDbTableCollection m_deletedTables = new NBDbTableCollection();
        private NBDbAlteredTablesCollection m_minorDifferences = new NBDbAlteredTablesCollection();

        #region Properties

        public NBDbTypes DestinationType { get { return this.m_destinationType; } }
        public NBDbTableCollection NewTables { get { return m_newTables; } }
        public NBDbTableCollection NewColumns { get { return m_newColumns; } }
        public NBDbAlteredTablesCollection AlteredTables { get { return m_alteredTables; } }
        public NBDbTableCollection RecreatePrimaryKeys { get { return m_recreatePrimaryKeys; } }
        public NBDbTableCollection DeletedColumns { get { return m_deletedColumns; } }
        public NBDbTableCollection DeletedTables { get { return m_deletedTables; } }
        public NBDbAlteredTablesCollection MinorDifferences { get { return m_minorDifferences; } }

        #endregion Properties

        #region Constructors

        public NBDbTableCompareResult(NBDbTypes destinationDbType)
        {
            this.m_destinationType = destinationDbType;
        }

        #endregion Constructors

        #region Method

        /// <summary>
        /// Emits one CREATE TABLE per new table, listing every column and then a primary key clause
        /// over the key columns in column order. Tables without key columns get no key clause, and
        /// an empty NewTables yields an empty string.
        /// </summary>
        public string GetCreateTableScript()
        {
            StringBuilder result = new StringBuilder();

            foreach (NBDbTable newTable in this.NewTables)
            {
                int i;

                switch (this.DestinationType)
                {
                    case NBDbTypes.SQL:
                        result.AppendFormat("CREATE TABLE [dbo].[{0}] (\n", newTable.Name);

                            // Countdown separator: i starts at the column count and is decremented
                            // before the test, so every column but the last gets a comma. Example
                            // with 3 columns: i becomes 2, 1, 0, giving commas after the first
                            // two.
                            i = newTable.Columns.Count;
                            foreach (NBDbColumn col in newTable.Columns)
                            {
                                result.AppendLine(this.GetSQLColumnStr(col) + (--i > 0 ? "," : ""));
                            }

                            // keys is declared in this switch section, but a switch block has one
                            // scope, so the later sections reuse the name and assign it before
                            // reading it.
                            NBDbColumnCollection keys = newTable.Columns.GetKeyColumns();

                            if (keys.Count > 0)
                            {
                                // The key clause starts with its own comma because the last column
                                // line was written without one.
                                result.Append(", PRIMARY KEY CLUSTERED (");
                                i = keys.Count;
                                foreach (NBDbColumn col in keys)
                                    result.AppendFormat(" [{0}]{1}", col.Name, (--i > 0 ? "," : ""));
                                result.AppendLine(" )");
                            }

                        result.AppendLine(")");
                        result.AppendLine("GO");
                        result.AppendLine();
                        break;

                    case NBDbTypes.ACCESS:
                        result.AppendFormat("CREATE TABLE {0} (\n", newTable.Name);

                            i = newTable.Columns.Count;
                            foreach (NBDbColumn col in newTable.Columns)
                            {
                                result.AppendLine(this.GetAccessColumnStr(col) + (--i > 0 ? "," : ""));
                            }

                            keys = newTable.Columns.GetKeyColumns();
                            if (keys.Count > 0)
                            {
                                result.Append(", PRIMARY KEY (");
                                i = keys.Count;
                                foreach (NBDbColumn col in keys)
                                    result.AppendFormat(" [{0}]{1}", col.Name, (--i > 0 ? "," : ""));
                                result.AppendLine(" )");
                            }

                        result.AppendLine(")");
                        result.AppendLine("GO");
                        result.AppendLine();
                        break;

                    case NBDbTypes.ORACLE:
                        // Identity is emulated: each identity column gets a sequence named
                        // SQ_{table}_{column} before the table and, after it, a trigger that fills
                        // the column from that sequence on insert or on update of that column.
                        foreach (NBDbColumn col in newTable.Columns.GetIdentityColumns())
                        {
                            result.AppendFormat("CREATE SEQUENCE SQ_{0}_{1} INCREMENT BY 1 START WITH 1;\n", newTable.Name, col.Name);
                        }

                        result.AppendFormat("CREATE TABLE {0} (\n", newTable.Name);

                            i = newTable.Columns.Count;
                            foreach (NBDbColumn col in newTable.Columns)
                            {
                                result.AppendLine(this.GetOracleColumnStr(col) + (--i > 0 ? "," : ""));
                            }

                            keys = newTable.Columns.GetKeyColumns();
                            if (keys.Count > 0)
                            {
                                // Unlike the other two types, the key columns are unbracketed and
                                // the constraint is named PK_{table}.
                                result.AppendFormat(", CONSTRAINT PK_{0} PRIMARY KEY (", newTable.Name);
                                i = keys.Count;
                                foreach (NBDbColumn col in keys)
                                    result.AppendFormat(" {0}{1}", col.Name, (--i > 0 ? "," : ""));
                                result.AppendLine(" )");
                            }

                        // No GO line follows the ORACLE statements; only a blank line separates
                        // tables.
                        result.AppendLine(")");

                        foreach (NBDbColumn col in newTable.Columns.GetIdentityColumns())
                        {
                            result.AppendFormat("CREATE OR REPLACE TRIGGER TR_{0}_{1}\n BEFORE INSERT OR UPDATE OF \"{1}\" ON {0}\n FOR EACH ROW\n BEGIN\n   SELECT SQ_{0}_{1}.NEXTVAL INTO :NEW.{1} FROM DUAL;\n END;\n", newTable.Name, col.Name);
                        }

                        result.AppendLine();
                        break;

                    default:
                        break;
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Emits one ALTER TABLE ... ADD statement and a GO line per listed column, so a table with
        /// two new columns gives two statements. Each table's block ends with a blank line.
        /// Identity columns get no sequence or trigger here, since only GetCreateTableScript emits
        /// those.
        /// </summary>
        public string GetNewColumnScript()
        {
            StringBuilder result = new StringBuilder();

            foreach (NBDbTable newTable in this.NewColumns)
            {
                switch (this.DestinationType)
                {
                    case NBDbTypes.SQL:
                        foreach (NBDbColumn col in newTable.Columns)
                        {
                            result.AppendFormat("ALTER TABLE [dbo].[{0}] ADD ", newTable.Name);
                            result.AppendLine(this.GetSQLColumnStr(col));
                            result.AppendLine("GO");
                        }
                        result.AppendLine();
                        break;

                    case NBDbTypes.ACCESS:
                        foreach (NBDbColumn col in newTable.Columns)
                        {
                            result.AppendFormat("ALTER TABLE {0} ADD ", newTable.Name);
                            result.AppendLine(this.GetAccessColumnStr(col));
                            result.AppendLine("GO");
                        }
                        result.AppendLine();
                        break;

                    case NBDbTypes.ORACLE:
                        foreach (NBDbColumn col in newTable.Columns)
                        {
                            result.AppendFormat("ALTER TABLE {0} ADD ", newTable.Name);
                            result.AppendLine(this.GetOracleColumnStr(col));
                            result.AppendLine("GO");
                        }
                        result.AppendLine();
                        break;

                    default:
                        break;
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Rewrites each compared column to its target definition, the result's To column, whatever
        /// the comparison flags say. SQL and ACCESS use one ALTER COLUMN statement per column,
        /// while ORACLE uses one MODIFY list per table.
        /// </summary>
        public string GetAlteredColumnScript()
        {
            StringBuilder result = new StringBuilder();

            foreach (NBDbAlteredTable tbl in this.AlteredTables)
            {
                switch (this.DestinationType)
                {
                    case NBDbTypes.SQL:
                        foreach (NBDbColumnCompareResult cmp in tbl.Columns)
                        {
                            result.AppendFormat("ALTER TABLE [dbo].[{0}] ALTER COLUMN ", tbl.Name);
                            result.AppendLine(this.GetSQLColumnStr(cmp.To));

                            result.AppendLine("GO");
                        }
                        result.AppendLine();
                        break;

                    case NBDbTypes.ACCESS:
                        foreach (NBDbColumnCompareResult cmp in tbl.Columns)
                        {
                            result.AppendFormat("ALTER TABLE {0} ALTER COLUMN ", tbl.Name);
                            result.Append(this.GetAccessColumnStr(cmp.To));
                            // When the default changed and the target has none, a bare DEFAULT
                            // keyword follows the definition; otherwise the definition already
                            // carries any default.
                            if (cmp.DefaultValue == NBColumnCompareResultType.Alterd && cmp.To.DefaultValue == null)
                                result.Append(" DEFAULT");
                            
                            result.AppendLine();

                            result.AppendLine("GO");
                        }
                        result.AppendLine();
                        break;

                    case NBDbTypes.ORACLE:
                        // Uses the same countdown separator as GetCreateTableScript, so the last
                        // column has no trailing comma.
                        result.AppendFormat("ALTER TABLE {0} MODIFY ( ", tbl.Name);
                        int i = tbl.Columns.Count;
                        foreach (NBDbColumnCompareResult cmp in tbl.Columns)
                        {
                            result.AppendLine(this.GetOracleColumnStr(cmp.To) + (--i > 0 ? "," : ""));
                        }

                        result.AppendLine(")");
                        result.AppendLine("GO");
                        result.AppendLine();
                        break;

                    default:
                        break;
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// For each table in RecreatePrimaryKeys, drops the constraint named by PrimaryKey when it
        /// is set and adds PK_{table} over the key columns in column order. A table with no key
        /// columns gets only the drop. All three destination types share the same bracketed text,
        /// [dbo] schema included.
        /// </summary>
        public string GetPrimaryKeyScript()
        {
            StringBuilder result = new StringBuilder();
            // One list is reused across tables; the Clear below empties it so keys never carry
            // over from one table to the next.
            NBDbColumnCollection primaryKeys = new NBDbColumnCollection();

            foreach (NBDbTable tbl in this.RecreatePrimaryKeys)
            {
                primaryKeys.Clear();

                foreach (NBDbColumn col in tbl.Columns)
                    if (col.IsKey) primaryKeys.Add(col);

                switch (this.DestinationType)
                {
                    case NBDbTypes.SQL:
                    case NBDbTypes.ACCESS:
                    case NBDbTypes.ORACLE:
                        if (!string.IsNullOrEmpty(tbl.PrimaryKey))
                        {
                            result.AppendFormat("ALTER TABLE [dbo].[{0}] DROP CONSTRAINT [{1}]", tbl.Name, tbl.PrimaryKey);
                            result.AppendLine();
                            result.AppendLine("GO");
                        }

                        if (primaryKeys.Count > 0)
                        {
                            // The first key is written with the opening bracket, and each further
                            // key is prefixed by a comma. Example: keys A and B give PRIMARY KEY
                            // ([A],[B]).
                            result.AppendFormat("ALTER TABLE [dbo].[{0}] ADD CONSTRAINT [PK_{0}] PRIMARY KEY ([{1}]", tbl.Name, primaryKeys[0].Name);
                            for (int i = 1; i < primaryKeys.Count; i++)
                                result.AppendFormat(",[{0}]", primaryKeys[i].Name);
                            result.AppendLine(")");

                            result.AppendLine("GO");
                        }

                        result.AppendLine();
                        break;

                    default:
                        break;
                }
            }

            return result.ToString();
        }


        /// <summary>
        /// Builds one bracketed column definition: name, type, optional IDENTITY(1,1), NULL or NOT
        /// NULL, then any default. Example: a non-nullable Integer column Qty with default 0 gives
        /// " [Qty] [int] NOT NULL DEFAULT (0)".
        /// </summary>
        private string GetSQLColumnStr(NBDbColumn col)
        {
            StringBuilder result = new StringBuilder();
            result.AppendFormat(" [{0}]", col.Name);

            switch (col.DbType)
            {
                // Numeric maps to int, matching GetDifference, which treats an Integer/Numeric
                // swap as minor.
                case OleDbType.Integer: case OleDbType.UnsignedInt: case OleDbType.Numeric:
                    result.Append(" [int]");
                    break;
                case OleDbType.BigInt: case OleDbType.UnsignedBigInt:
                    result.AppendFormat(" [bigint]");
                    break;
                case OleDbType.Boolean:
                    result.AppendFormat(" [bit]");
                    break;
                case OleDbType.Date: case OleDbType.DBDate: case OleDbType.DBTimeStamp:
                    result.AppendFormat(" [datetime]");
                    break;
                case OleDbType.Double:
                    result.AppendFormat(" [float]");
                    break;
                case OleDbType.Single:
                    result.AppendFormat(" [real]");
                    break;
                case OleDbType.SmallInt: case OleDbType.UnsignedSmallInt:
                    result.AppendFormat(" [smallint]");
                    break;
                case OleDbType.TinyInt: case OleDbType.UnsignedTinyInt:
                    result.AppendFormat(" [tinyint]");
                    break;
                // Char and WChar use varchar or nvarchar with the column length, or MAX when
                // IsLong; other character codes such as VarChar fall to the default branch and
                // throw.
                case OleDbType.Char:
                    if (col.IsLong)
                        result.Append(" [varchar](MAX)");
                    else
                        result.AppendFormat(" [varchar]({0})", col.Length);
                    break;
                case OleDbType.WChar:
                    if (col.IsLong)
                        result.Append(" [nvarchar](MAX)");
                    else
                        result.AppendFormat(" [nvarchar]({0})", col.Length);
                    break;
                case OleDbType.Binary:
                    if (col.IsLong)
                        result.AppendFormat(" [varbinary](MAX)");
                    else
                        result.AppendFormat(" [varbinary]({0})", col.Length);
                    break;
                case OleDbType.Guid:
                    result.AppendFormat(" [uniqueidentifier]");
                    break;
                // Any other type, Decimal or Currency for example, throws here and aborts the
                // whole script.
                default:
                    throw new Exception("Unsupported type: " + col.DbType.ToString());
            }

            if (col.IsIdentity)
                result.Append(" IDENTITY(1,1)");

            // NULL or NOT NULL is always written, so the output never relies on a default
            // nullability.
            if (!col.IsNullable) result.Append(" NOT");
            result.Append(" NULL");

            // Only the literal getdate, in any case, is wrapped as a function call; any other
            // default is placed verbatim inside parentheses, so it must already be valid SQL text.
            if (col.DefaultValue != null)
                switch (col.DefaultValue.ToLower())
                {
                    case "getdate":
                        result.Append(" DEFAULT (getdate())");
                        break;
                    default:
                        result.AppendFormat(" DEFAULT ({0})", col.DefaultValue);
                        break;
                }

            return result.ToString();
        }

        /// <summary>
        /// ACCESS variant: every integer type, BigInt included, becomes INT, or AUTOINCREMENT for
        /// identity columns, since no separate identity clause is written. Defaults are appended
        /// verbatim, without parentheses.
        /// </summary>
        private string GetAccessColumnStr(NBDbColumn col)
        {
            StringBuilder result = new StringBuilder();
            result.AppendFormat(" [{0}]", col.Name);

            switch (col.DbType)
            {
                case OleDbType.SmallInt: case OleDbType.Integer:
                case OleDbType.TinyInt: case OleDbType.UnsignedTinyInt:
                case OleDbType.UnsignedSmallInt: case OleDbType.UnsignedInt:
                case OleDbType.BigInt: case OleDbType.UnsignedBigInt: 
                case OleDbType.Numeric:
                    if (col.IsIdentity)
                        result.Append(" AUTOINCREMENT");
                    else
                        result.Append(" INT");
                    break;
                case OleDbType.Boolean:
                    result.AppendFormat(" bit");
                    break;
                case OleDbType.Date: case OleDbType.DBDate: case OleDbType.DBTimeStamp:
                    result.AppendFormat(" datetime");
                    break;
                case OleDbType.Double:
                    result.AppendFormat(" double");
                    break;
                case OleDbType.Single:
                    result.AppendFormat(" single");
                    break;
                case OleDbType.Char:
                    // Long columns and lengths above 256 become memo; otherwise text is capped at
                    // 255. Examples: 300 gives memo, 256 gives text(255) and 100 gives text(100).
                    if (col.IsLong || col.Length > 256)
                        result.Append(" memo");
                    else
                        result.AppendFormat(" text({0})", col.Length > 255 ? 255 : col.Length);
                    break;
                case OleDbType.WChar:
                    // Same length rules as Char, with WITH Compression added in both forms.
                    if (col.IsLong || col.Length > 256)
                        result.Append(" memo WITH Compression");
                    else
                        result.AppendFormat(" text({0}) WITH Compression", col.Length > 255 ? 255 : col.Length);
                    break;
                default:
                    throw new Exception("Unsupported type: " + col.DbType.ToString());
            }

            if (!col.IsNullable) result.Append(" NOT");
            result.Append(" NULL");

            if (col.DefaultValue != null)
                result.AppendFormat(" DEFAULT {0}", col.DefaultValue);

            return result.ToString();
        }

        /// <summary>
        /// ORACLE variant with unbracketed names. Identity is not expressed in the column, Boolean
        /// becomes number(1), long text becomes clob or nclob, and defaults are appended verbatim.
        /// </summary>
        private string GetOracleColumnStr(NBDbColumn col)
        {
            StringBuilder result = new StringBuilder();
            result.AppendFormat(" {0}", col.Name);

            switch (col.DbType)
            {
                case OleDbType.Integer: case OleDbType.UnsignedInt: case OleDbType.Numeric:
                    result.Append(" int");
                    break;
                case OleDbType.BigInt: case OleDbType.UnsignedBigInt:
                    result.AppendFormat(" number");
                    break;
                case OleDbType.Boolean:
                    result.AppendFormat(" number(1)");
                    break;
                case OleDbType.Date: case OleDbType.DBDate: case OleDbType.DBTimeStamp:
                    result.AppendFormat(" date");
                    break;
                case OleDbType.Double:
                    result.AppendFormat(" double");
                    break;
                case OleDbType.Single:
                    result.AppendFormat(" real");
                    break;
                case OleDbType.SmallInt: case OleDbType.TinyInt: 
                case OleDbType.UnsignedTinyInt: case OleDbType.UnsignedSmallInt:
                    result.AppendFormat(" smallint");
                    break;
                case OleDbType.Char:
                    if (col.IsLong)
                        result.Append(" clob");
                    else
                        result.AppendFormat(" varchar2({0})", col.Length);
                    break;
                case OleDbType.WChar:
                    if (col.IsLong)
                        result.Append(" nclob");
                    else
                        result.AppendFormat(" nvarchar2({0})", col.Length);
                    break;
                default:
                    throw new Exception("Unsupported type: " + col.DbType.ToString());
            }

            if (!col.IsNullable) result.Append(" NOT");
            result.Append(" NULL");

            if (col.DefaultValue != null)
                result.AppendFormat(" DEFAULT {0}", col.DefaultValue);

            return result.ToString();
        }

        #endregion Method
    }
}
