/*
 * Records settings for resource tables, a table name, several string settings, a filter, an
 * editable flag and a text length, and collects them in a list offering lookup by Id,
 * case-insensitive lookups by table name, and views restricted to distinct or editable tables.
 * Every view and filter returns a new list that shares the same table objects, so changing an item
 * through a view changes it in the source list too.
 */
using System;
using System.Collections.Generic;

namespace Rentara.Domain
{
    [Serializable]
    public class NBResourceTable
    {
        public Int32 Id
        {
            get;
            set;
        }
        public String TableName
        {
            get;
            set;
        }
        public String KeyFields
        {
            get;
            set;
        }
        public String LanguageField
        {
            get;
            set;
        }
        public String TextField
        {
            get;
            set;
        }
        public String DataModifiedField
        {
            get;
            set;
        }
        public String DataModifiedDateField
        {
            get;
            set;
        }
        public String Filter
        {
            get;
            set;
        }
        public Boolean IsEditable
        {
            get;
            set;
        }
        public Int32 TextMaxLength
        {
            get;
            set;
        }
    }

    [Serializable]
    public class NBResourceTableList : List<NBResourceTable>
    {
        /// <summary>
        /// Keeps the first entry for each table name, compared ignoring case; example: A (Id 1), a
        /// (Id 2), B gives A (Id 1), B. Each item is checked against the list built so far, so the
        /// cost grows with the square of the count.
        /// </summary>
        public NBResourceTableList UniqueTables
        {
            get
            {
                NBResourceTableList retVal = new NBResourceTableList();
                foreach (NBResourceTable item in this)
                {
                    if (retVal.FindByTableName(item.TableName) == null)
                        retVal.Add(item);
                }
                return retVal;
            }
        }
        public NBResourceTableList Editable
        {
            get
            {
                NBResourceTableList retVal = new NBResourceTableList();
                foreach (NBResourceTable item in this)
                {
                    if (item.IsEditable)
                        retVal.Add(item);
                }
                return retVal;
            }
        }

        /// <summary>
        /// First entry with the given Id, or null.
        /// </summary>
        public NBResourceTable Find(Int32 id)
        {
            foreach (NBResourceTable item in this)
            {
                if (item.Id == id)
                    return item;
            }
            return null;
        }
        public NBResourceTable FindByTableName(String tableName)
        {
            foreach (NBResourceTable item in this)
            {
                // Invariant-culture, case-insensitive match; two null names also count as equal.
                if (String.Equals(item.TableName, tableName, StringComparison.InvariantCultureIgnoreCase))
                    return item;
            }
            return null;
        }
        /// <summary>
        /// Unlike FindByTableName, returns every match, in list order.
        /// </summary>
        public NBResourceTableList FilterByTableName(String tableName)
        {
            NBResourceTableList retVal = new NBResourceTableList();
            foreach (NBResourceTable item in this)
            {
                if (String.Equals(item.TableName, tableName, StringComparison.InvariantCultureIgnoreCase))
                    retVal.Add(item);
            }
            return retVal;
        }
    }


}
