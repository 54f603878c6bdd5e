using System;
using System.Collections.Generic;

namespace Rentara.Domain
{
    /// <summary>
    /// Types of the Usergroups possible values 'Users', 'Public', 'Internal'.
    /// </summary>
    [Serializable]
    public class NBUserGroupType : NBAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NBUserGroupType"/> class.
        /// </summary>
        public NBUserGroupType()
        {
            // The parameterless constructor sets Id to 1, not 0, and Name to an empty string.
            this.Id = 1;
            this.Name = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NBUserGroupType"/> class.
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <param name="name">
        /// The name.
        /// </param>
        public NBUserGroupType(int id, string name)
        {
            this.Id = id;
            this.Name = name;
        }
    }

    /// <summary>
    /// User group type list.
    /// </summary>
    [Serializable]
    public class NBUserGroupTypeList : List<NBUserGroupType>
    {
        public NBUserGroupTypeList()
        {

        }

        public NBUserGroupType GetType(int id)
        {
            // Linear scan in list order. With duplicate ids the first match wins, and an unknown
            // id returns null instead of throwing.
            foreach (NBUserGroupType UserGroupType in this)
            {
                if (UserGroupType.Id == id)
                {
                    return UserGroupType;
                }
            }
            return null;
        }
    }
}
