using System;

namespace Rentara.Domain
{
    /// <summary>
    /// The NBUserGroupManager contains all the usergroups basically a Store of usergroup.
    /// </summary>
    [Serializable]
    public class NBUserGroupManager
    {
        /// <summary>
        /// Instantiates a new User Group Manager.
        /// </summary>
        public NBUserGroupManager()
        {

        }

        /// <summary>
        /// Stays null until UserGroups is assigned, because the constructor does not create a list.
        /// </summary>
        private NBUserGroupList m_userGroups;

        /// <summary>
        /// Gets and sets User Groups.
        /// </summary>
        public NBUserGroupList UserGroups
        {
            get { return m_userGroups; }
            // Stores the given list reference as is.
            set { m_userGroups = value; }
        }
    }
}
