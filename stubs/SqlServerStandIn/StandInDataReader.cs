// Stands in for SQL Server: the answer to every query, a result without columns or rows.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;

namespace Artisan.SqlServerStandIn
{
    public sealed class StandInDataReader : DbDataReader
    {
        private bool closed;

        public override int Depth => 0;

        public override int FieldCount => 0;

        public override bool HasRows => false;

        public override bool IsClosed => closed;

        public override int RecordsAffected => -1;

        public override object this[int ordinal] => NoRow<object>();

        public override object this[string name] => NoRow<object>();

        /// <summary>
        /// Always false, whereas SqlDataReader yields the rows a query returns.
        /// </summary>
        public override bool Read() => false;

        public override bool NextResult() => false;

        public override void Close() => closed = true;

        public override DataTable GetSchemaTable() => new DataTable("SchemaTable");

        public override IEnumerator GetEnumerator() => new object[0].GetEnumerator();

        /// <summary>
        /// These throw for every ordinal, whereas SqlDataReader gives the names and types of the
        /// result's columns even before Read.
        /// </summary>
        public override string GetName(int ordinal) => NoRow<string>();

        public override int GetOrdinal(string name) => throw new IndexOutOfRangeException(name);

        public override string GetDataTypeName(int ordinal) => NoRow<string>();

        public override Type GetFieldType(int ordinal) => NoRow<Type>();

        public override bool GetBoolean(int ordinal) => NoRow<bool>();

        public override byte GetByte(int ordinal) => NoRow<byte>();

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => NoRow<long>();

        public override char GetChar(int ordinal) => NoRow<char>();

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => NoRow<long>();

        public override DateTime GetDateTime(int ordinal) => NoRow<DateTime>();

        public override decimal GetDecimal(int ordinal) => NoRow<decimal>();

        public override double GetDouble(int ordinal) => NoRow<double>();

        public override float GetFloat(int ordinal) => NoRow<float>();

        public override Guid GetGuid(int ordinal) => NoRow<Guid>();

        public override short GetInt16(int ordinal) => NoRow<short>();

        public override int GetInt32(int ordinal) => NoRow<int>();

        public override long GetInt64(int ordinal) => NoRow<long>();

        public override string GetString(int ordinal) => NoRow<string>();

        public override object GetValue(int ordinal) => NoRow<object>();

        public override int GetValues(object[] values) => NoRow<int>();

        public override bool IsDBNull(int ordinal) => NoRow<bool>();

        private static T NoRow<T>() => throw new InvalidOperationException("Invalid attempt to read when no data is present.");
    }
}
