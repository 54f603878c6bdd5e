using System;
using System.Collections.Generic;
using System.Web.UI;

namespace Rentara.Domain
{
    /// <summary>
    /// The NB user group list.
    /// </summary>
    [Serializable]
    public class NBUserGroupList : List<NBUserGroup>, IHierarchicalEnumerable, ICloneable
    {
        #region Public Properties

        /// <summary>
        /// Gets Root.
        /// </summary>
        public NBUserGroup Root
        {
            // The root is the group with Id 0. It is null when the list has none, and then
            // BuildTree links nothing.
            get
            {
                return this.GetRoot();
            }
        }
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="NBUserGroupList"/> class.
        /// </summary>
        public NBUserGroupList()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The add children.
        /// </summary>
        /// <param name="root">
        /// The root.
        /// </param>
        private void AddChildren(NBUserGroup root)
        {
            // Links every group whose ParentId is root.Id below it, depth first. ParentIds must
            // not loop back, and the root's own ParentId must not be 0, or this recursion never
            // returns.
            if (root == null)
            {
                return;
            }

            // Scans the whole flat list for each node, so a build of n groups costs n scans of n.
            foreach (NBUserGroup userGroup in this)
            {
                if (userGroup.ParentId != root.Id)
                {
                    continue;
                }

                userGroup.Parent = root;
                root.Children.Add(userGroup);
                this.AddChildren(userGroup);
            }
        }

        /// <summary>
        /// The build tree.
        /// </summary>
        public void BuildTree()
        {
            // Children are cleared first so repeated builds don't add groups twice. Parent is left
            // as it was for groups the root no longer reaches.
            foreach (NBUserGroup userGroup in this)
            {
                userGroup.Children.Clear();
            }

            this.AddChildren(this.Root);
        }

        /// <summary>
        /// The get root.
        /// </summary>
        /// <returns>
        /// The <see cref="NBUserGroup"/>.
        /// </returns>
        public NBUserGroup GetRoot()
        {
            return this.GetUserGroup(0);
        }

        /// <summary>
        /// The contains id.
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool ContainsId(int id)
        {
            return this.GetUserGroup(id) != null;
        }

        /// <summary>
        /// The get user group.
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <returns>
        /// The <see cref="NBUserGroup"/>.
        /// </returns>
        public NBUserGroup GetUserGroup(int id)
        {
            // This is a linear scan; with duplicate ids the first one wins.
            foreach (NBUserGroup userGroup in this)
            {
                if (userGroup.Id == id)
                {
                    return userGroup;
                }
            }

            return null;
        }
        /// <summary>
        /// Moves the user group.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="DestinationId">The destination id.</param>
        public void MoveUserGroup(int id, int DestinationId)
        {
            NBUserGroup ug = this.GetUserGroup(id);
            NBUserGroup destination = this.GetUserGroup(DestinationId);
            // If either id is missing, the list is left untouched. Moving a group under one of its
            // own descendants leaves that branch out of the rebuilt tree.
            if (ug == null || destination == null)
            {
                return;
            }

            ug.Parent = destination;
            ug.ParentId = destination.Id;
            this.BuildTree();
        }

        #endregion

        #region IHierarchicalEnumerable Members

        /// <summary>
        /// The get hierarchy data.
        /// </summary>
        /// <param name="enumeratedItem">
        /// The enumerated item.
        /// </param>
        /// <returns>
        /// The <see cref="IHierarchyData"/>.
        /// </returns>
        public IHierarchyData GetHierarchyData(object enumeratedItem)
        {
            // Items that don't implement IHierarchyData give null.
            return enumeratedItem as IHierarchyData;
        }

        #endregion


        /// <summary>
        /// Gets the group.
        /// </summary>
        /// <param name="userGroupId">The user group id.</param>
        /// <returns></returns>
        public NBUserGroup GetGroup(int userGroupId)
        {
            // Searches this level and then, depth first, each group's children, so a group
            // reachable only through Children is still found.
            foreach(NBUserGroup urg in this)
            {
                if (urg.Id == userGroupId)
                    return urg;

                if (urg.Children.Count > 0)
                {
                    NBUserGroup ug = urg.Children.GetGroup(userGroupId);
                    if (ug != null)
                        return ug;
                }
            }
            return null;
        }

        #region ICloneable Members

        /// <summary>
        /// The clone.
        /// </summary>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        public object Clone()
        {
            // This is a shallow copy: it holds the same NBUserGroup objects, so tree links and
            // edits are shared with this list.
            NBUserGroupList userGroupList = new NBUserGroupList();
            userGroupList.AddRange(this);
            return userGroupList;
        }

        #endregion
    }
}
