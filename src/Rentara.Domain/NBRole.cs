/*
 * Models roles as NBObjects that also carry an application name and a role name, with a list
 * offering lookups and membership checks by Id or by Name.
 */
using System;
using System.Collections.Generic;

namespace Rentara.Domain
{
    // Role has an application name and a role name
    [Serializable]
    public class NBRole : NBObject
    {
        private string m_applicationName;
        private string m_roleName;

        public string ApplicationName
        {
            get
            {
                return m_applicationName;
            }
            set
            {
                m_applicationName = value;
            }
        }

        public string RoleName
        {
            get
            {
                return m_roleName;
            }
            set
            {
                m_roleName = value;
            }
        }

        public NBRole()
        {

        }

        /// <summary>
        /// Sets only Id, Name and Description; ApplicationName and RoleName stay null.
        /// </summary>
        public NBRole(int id, string name, string desc)
            : base(id, name, desc)
        {

        }
    }

    // RoleList is a list of Roles
    [Serializable]
    public class NBRoleList : List<NBRole>
    {
        /// <summary>
        /// Compares by Id only; a null role throws NullReferenceException.
        /// </summary>
        public Boolean ContainsRole(NBRole role)
        {
            return ContainsRole(role.Id);
        }
        public Boolean ContainsRole(int roleId)
        {
            foreach (NBRole item in this)
            {
                if (item.Id == roleId)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first role with that Id, or null.
        /// </summary>
        public NBRole GetRole(int roleId)
        {
            foreach (NBRole role in this)
            {
                if (role.Id == roleId)
                    return role;
            }
            return null;
        }

        /// <summary>
        /// Matches the inherited Name, not RoleName, with a case-sensitive ordinal comparison;
        /// first match or null.
        /// </summary>
        public NBRole GetRole(string roleName)
        {
            foreach (NBRole role in this)
                if (role.Name == roleName)
                    return role;
            return null;
        }

        /// <summary>
        /// HasRole(int) gives the same answer as ContainsRole(int).
        /// </summary>
        public Boolean HasRole(int roleId)
        {
            return GetRole(roleId) != null;
        }
        public Boolean HasRole(string roleName)
        {
            return GetRole(roleName) != null;
        }
    }
}
