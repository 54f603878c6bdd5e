/*
 * Groups column comparison results by table: each NBDbAlteredTable pairs a name with its
 * NBDbColumnCompareResultCollection, and the collection hands out tables by name, creating them as
 * needed.
 */
using System.Collections.Generic;

namespace RALRITIA.Common.Domain
{
    public class NBDbAlteredTable
    {
        private string m_name;
        private NBDbColumnCompareResultCollection m_columns = new NBDbColumnCompareResultCollection();

        #region Properties

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public NBDbColumnCompareResultCollection Columns { get { return m_columns; } }

        #endregion Properties
    }

    public class NBDbAlteredTablesCollection : List<NBDbAlteredTable>
    {
        /// <summary>
        /// Returns the first table whose name matches ignoring case; when none matches, a new table
        /// with that name is appended and returned, so repeated calls with the same name share one
        /// entry.
        /// </summary>
        public NBDbAlteredTable GetTable(string name)
        {
            NBDbAlteredTable result = null;

            foreach (NBDbAlteredTable t in this)
            {
                if (string.Compare(t.Name, name, true) == 0)
                {
                    result = t;
                    break;
                }
            }

            if (result == null)
            {
                result = new NBDbAlteredTable() { Name = name };
                this.Add(result);
            }

            return result;
        }
    }
}
