/*
 * List of column descriptions with linear lookups by ID or by case-insensitive name, each
 * returning the first match or null. It also has filters that copy the key or identity columns
 * into a new collection in their original order.
 */
using System;
using System.Collections.Generic;

namespace RALRITIA.Common.Domain
{
    [Serializable()]
    public class NBDbColumnCollection : List<NBDbColumn>
    {
        public NBDbColumn GetColumnByID(int colId)
        {
            NBDbColumn col = null;

            foreach (NBDbColumn c in this)
            {
                if (c.ID == colId)
                {
                    col = c;
                    break;
                }
            }

            return col;
        }

        public NBDbColumn GetColumnByName(string field)
        {
            NBDbColumn col = null;

            foreach (NBDbColumn c in this)
            {
                if (string.Compare(c.Name, field, true) == 0)
                {
                    col = c;
                    break;
                }
            }

            return col;
        }

        /// <summary>
        /// The returned collection is new but holds the same column objects, so changes made to its
        /// items show in this collection too.
        /// </summary>
        public NBDbColumnCollection GetKeyColumns()
        {
            NBDbColumnCollection result = new NBDbColumnCollection();

            foreach (NBDbColumn c in this)
                if (c.IsKey)
                    result.Add(c);

            return result;
        }

        public NBDbColumnCollection GetIdentityColumns()
        {
            NBDbColumnCollection result = new NBDbColumnCollection();

            foreach (NBDbColumn c in this)
                if (c.IsIdentity)
                    result.Add(c);

            return result;
        }
    }
}
