// Stands in for SQL Server: the parameters of a stand-in command.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace Artisan.SqlServerStandIn
{
    public sealed class StandInParameterCollection : DbParameterCollection
    {
        private readonly List<DbParameter> items = new List<DbParameter>();

        public override int Count => items.Count;

        public override object SyncRoot => ((ICollection)items).SyncRoot;

        /// <summary>
        /// Accepts null and any DbParameter, whereas SqlParameterCollection rejects null and
        /// anything but SqlParameter.
        /// </summary>
        public override int Add(object value)
        {
            items.Add((DbParameter)value);
            return items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (var value in values)
                Add(value);
        }

        public override void Clear() => items.Clear();

        public override bool Contains(object value) => items.Contains((DbParameter)value);

        public override bool Contains(string value) => IndexOf(value) >= 0;

        public override void CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);

        public override IEnumerator GetEnumerator() => items.GetEnumerator();

        public override int IndexOf(object value) => items.IndexOf((DbParameter)value);

        /// <summary>
        /// Names match case-sensitively here; SqlParameterCollection also falls back to a
        /// case-insensitive match.
        /// </summary>
        public override int IndexOf(string parameterName) => items.FindIndex(p => p.ParameterName == parameterName);

        public override void Insert(int index, object value) => items.Insert(index, (DbParameter)value);

        public override void Remove(object value) => items.Remove((DbParameter)value);

        public override void RemoveAt(int index) => items.RemoveAt(index);

        public override void RemoveAt(string parameterName) => items.RemoveAt(IndexOf(parameterName));

        protected override DbParameter GetParameter(int index) => items[index];

        protected override DbParameter GetParameter(string parameterName) => items[IndexOf(parameterName)];

        protected override void SetParameter(int index, DbParameter value) => items[index] = value;

        protected override void SetParameter(string parameterName, DbParameter value) => items[IndexOf(parameterName)] = value;
    }
}
