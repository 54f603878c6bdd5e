/*
 * Provides a list of NBAttribute with linear searches by Id or by case-insensitive Name, each
 * returning the first match or null, and a copy built from each item's Clone; AttributeSorter
 * orders attributes by their Order value for use with List.Sort.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rentara.Domain
{
    public class AttributeSorter : IComparer<NBAttribute>
    {
        public int Compare(NBAttribute a, NBAttribute b)
        {
            // A Comparer bound to the current thread culture compares strings culture-sensitively
            // and otherwise uses the values' own IComparable ordering.
            System.Collections.Comparer comparer = new System.Collections.Comparer(System.Threading.Thread.CurrentThread.CurrentCulture);
            return comparer.Compare(a.Order, b.Order);
        }
    }


    [Serializable]
    public class NBAttributeList : List<NBAttribute>
    {
        public NBAttribute FindAttribute(int id)
        {
            foreach (NBAttribute item in this)
            {
                if (item.Id == id)
                    return item;
            }
            return null;
        }
        public NBAttribute FindAttribute(string name)
        {
            foreach (NBAttribute item in this)
            {
                if (string.Compare(item.Name, name, true) == 0)
                    return item;
            }
            return null;
        }

        public NBAttributeList Clone()
        {
            NBAttributeList newAttributeList = new NBAttributeList();

            foreach (NBAttribute item in this)
            {
                newAttributeList.Add(item.Clone());
            }
            return newAttributeList;
        }
        /// <summary>
        /// Same first-match-by-Id search as FindAttribute(int); an empty list or no match gives
        /// null.
        /// </summary>
        public NBAttribute GetAttribute(int attributeId)
        {
            foreach (NBAttribute item in this)
            {
                if (item.Id == attributeId)
                    return item;
            }
            return null;
        }
    }
}
