/*
 * Describes resource groups by Id, Name, AppName and an NBResourceGroupType, with a list that can
 * be narrowed to one group type.
 */
using System;
using System.Collections.Generic;

namespace Rentara.Domain
{
    [Serializable]
    public class NBResourceGroup
    {
        public Int32 Id
        {
            get;
            set;
        }
        public String Name
        {
            get;
            set;
        }
        public String AppName
        {
            get;
            set;
        }

        public NBResourceGroupType GroupType
        {
            get;
            set;
        }
    }

    [Serializable]
    public class NBResourceGroupList : List<NBResourceGroup>
    {
        /// <summary>
        /// Returns a new list holding the same group objects in their original order, or an empty
        /// list when none match.
        /// </summary>
        public NBResourceGroupList FilterByGroupType(NBResourceGroupType groupType)
        {
            NBResourceGroupList retval = new NBResourceGroupList();
            foreach (NBResourceGroup item in this)
            {
                if (item.GroupType == groupType)
                    retval.Add(item);
            }
            return retval;
        }
    }
}
