/*
 * Serializable table description holding the table name, the name of its primary key constraint
 * and its columns.
 */
using System;

namespace RALRITIA.Common.Domain
{
    [Serializable()]
    public class NBDbTable
    {
        private string m_name;
        /// <summary>
        /// Name of the existing primary key constraint; GetPrimaryKeyScript drops it only when it
        /// is non-empty.
        /// </summary>
        private string m_primaryKey = "";
        private NBDbColumnCollection m_columns = null;

        #region Properties

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string PrimaryKey
        {
            get { return m_primaryKey; }
            set { m_primaryKey = value; }
        }

        public NBDbColumnCollection Columns
        {
            get
            {
                // Created on first read, so reading Columns never yields null, even after it was
                // set to null.
                if (m_columns == null) m_columns = new NBDbColumnCollection();

                return m_columns;
            }

            set { m_columns = value; }
        }

        #endregion

        public NBDbTable()
        {
        }

        public NBDbTable(string name)
        {
            m_name = name;
        }
    }
}
