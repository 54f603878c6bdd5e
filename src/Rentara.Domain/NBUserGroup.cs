using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Xml.Serialization;

namespace Rentara.Domain
{
	#region class NBUserGroup
	/// <summary>
	/// Node in a tree of user groups, also exposed as IHierarchyData for hierarchical web controls.
	/// </summary>
	[Serializable]
	public class NBUserGroup : NBObject, IHierarchyData
	{
		private string m_name = null;
		private NBMultilingual m_nameML;
		private string m_description;
		private NBMultilingual m_descriptionML;
		private int m_parentId;
		private NBUserGroup m_parent;
		private NBUserGroupList m_children;
		private NBUserGroupType m_type = new NBUserGroupType();
		private NBRoleList m_roles;
		private int m_sortOrder;
		private DateTime? m_validTo;

		public NBUserGroup()
		{
			// This overload sets id -1; the others pass the given id to the base.
			this.Id = -1;
			this.ValidTo = null;
			this.SortOrder = 1;
			this.Children = new NBUserGroupList();
			this.Roles = new NBRoleList();
		}

		public NBUserGroup(int id, string name, string description)
			: base(id, name, description)
		{
			this.ValidTo = null;
			this.SortOrder = 1;
			this.Children = new NBUserGroupList();
			this.Roles = new NBRoleList();
		}

		public NBUserGroup(int id, string name, string description, NBUserGroup parent)
			: base(id, name, description)
		{
			this.ValidTo = null;
			this.SortOrder = 1;
			this.Children = new NBUserGroupList();
			this.Parent = parent;
			this.Roles = new NBRoleList();
		}

		public override string Name
		{
			get
			{
				// Only a null name falls back to NameML in the current culture; an empty string is
				// returned as is.
				if (m_name == null)
				{
					if (m_nameML != null)
						return m_nameML.ToString();
				}
				return m_name;
			}
			set
			{
				m_name = value;
			}
		}

		public NBMultilingual NameML
		{
			get
			{
				return m_nameML;
			}
			set
			{
				m_nameML = value;
			}
		}

		public override string Description
		{
			get
			{
				if (m_description == null)
				{
					if (m_descriptionML != null)
						return m_descriptionML.ToString();
				}
				return m_description;
			}
			set
			{
				m_description = value;
			}
		}

		public NBMultilingual DescriptionML
		{
			get
			{
				return m_descriptionML;
			}
			set
			{
				m_descriptionML = value;
			}
		}

		public int ParentId
		{
			get
			{
				// A stored id of 0 counts as unset, and the Parent object's Id is used instead.
				if (m_parentId == 0 && Parent != null)
					return Parent.Id;
				else
					return m_parentId;
			}
			set
			{
				m_parentId = value;
			}
		}

		/// <summary>
		/// Not serialized, which keeps the parent/child cycle out of XML output; Children is still
		/// written.
		/// </summary>
		[XmlIgnore]
		public NBUserGroup Parent
		{
			get
			{
				return m_parent;
			}
			set
			{
				m_parent = value;
			}
		}

		/// <summary>
		///   Returns all children in a NBUserGroupList. 
		///   Only the next level is returned! 
		///   If you want all sub-levels of usergroups then call GetAllGroups().
		/// </summary>
		public NBUserGroupList Children
		{
			get
			{
				return m_children;
			}
			set
			{
				m_children = value;
			}
		}

		/// <summary>
		/// Returns true if this group has at least one child.
		/// </summary>
		public bool HasChildren
		{
			get
			{
				return Children.Count > 0;
			}
		}

		/// <summary>
		/// Returns true if this group has a parent.
		/// </summary>
		public bool HasParent
		{
			get
			{
				return Parent != null;
			}
		}

		public NBRoleList Roles
		{
			get
			{
				return m_roles;
			}
			set
			{
				m_roles = value;
			}
		}

		public int SortOrder
		{
			get
			{
				return m_sortOrder;
			}
			set
			{
				m_sortOrder = value;
			}
		}

		public DateTime? ValidTo
		{
			get
			{
				return m_validTo;
			}
			set
			{
				m_validTo = value;
			}
		}

		public NBUserGroupType Type
		{
			get
			{
				return m_type;
			}
			set
			{
				m_type = value;
			}
		}

		/// <summary>
		/// Recursive function to get all children usergroups and itself.
		/// </summary>
		/// <param name="list">Returned NBUserGroupList.</param>
		/// <param name="group">The usegroup to get the children from.</param>
		/// <returns>List with all usergroups in league.</returns>
		protected NBUserGroupList GetAllGroupsRec(NBUserGroupList list, NBUserGroup group)
		{
			// Depth-first pre-order: each group comes before its descendants. Children must never
			// lead back to an ancestor, or the recursion does not end.
			list.Add(group);

			foreach (NBUserGroup g in group.Children)
			{
				GetAllGroupsRec(list, g);
			}
			return list;
		}


		/// <summary>
		/// Returns all the children usergroups as a list. Works on recursive method to 
		/// find all children.
		/// </summary>
		/// <returns>List with all userfroups in league (including itself)</returns>
		public NBUserGroupList GetAllGroups()
		{
			return GetAllGroupsRec(new NBUserGroupList(), this);
		}

		/// <summary>
		/// The first part is the direct parent of this group.
		/// </summary>
		public string DisplayName1
		{
			get
			{
				try
				{
					// A null Parent throws here and the catch gives "/Name".
					return Parent.Name + "/" + Name;
				}
				catch
				{
					return "/" + Name;
				}
			}
		}

		/// <summary>
		/// A full recursive path to parent groups is given.
		/// </summary>
		public string DisplayName2
		{
			get
			{
				try
				{
					// For example, Root, Staff and Admins nested in that order give
					// "Root/Staff/Admins"; the top group has no leading slash.
					string nameStr = Name;
					NBUserGroup group = Parent;
					while (group != null)
					{
						nameStr = group.Name + "/" + nameStr;
						group = group.Parent;
					}
					return nameStr;
				}
				catch
				{
					return "/" + Name;
				}
			}
		}

		/// <summary>
		/// Checks whether this group is valid.
		/// </summary>
		public bool IsActive
		{
			get
			{
				// Stops being active once local time passes ValidTo.
				if (ValidTo.HasValue)
					return ValidTo.Value > DateTime.Now;
				else
					return true;
			}
		}

		/// <summary>
		/// Returns the name of the group.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Moves the position of the group the given number of steps forward. Steps
		/// may be negative.
		/// </summary>
		/// <param name="steps">Number of steps to move.</param>
		public void Move(int steps)
		{
			// A top-level group has no sibling list to move within, so it stays where it is.
			if (steps == 0 || Parent == null)
				return;

			NBUserGroupList list = Parent.Children;
			int srcIdx = list.IndexOf(this);
			int dstIdx = srcIdx + steps;
			// Moves past either end are ignored, not clamped: with 3 siblings, index 1 plus 5
			// steps does nothing.
			if ((dstIdx > list.Count - 1) || (dstIdx < 0))
				return;

			int stepSgn = Math.Sign(steps);
			// Adjacent swaps carry the group to dstIdx and shift the groups in between by one: in
			// [A,B,C,D], moving B by +2 gives [A,C,D,B].
			for (int idx = srcIdx; idx != dstIdx; idx += stepSgn)
			{
				NBUserGroup h = list[idx];
				list[idx] = list[idx + stepSgn];
				list[idx + stepSgn] = h;
			}

			// Every sibling gets SortOrder 1..n from its list position.
			for (int cnt = 0; cnt < list.Count; cnt++)
				list[cnt].SortOrder = cnt + 1;

		}

		#region IHierarchyData Members

		public IHierarchicalEnumerable GetChildren()
		{
			return m_children;
		}

		public IHierarchyData GetParent()
		{
			return m_parent;
		}

		[XmlIgnore]
		public object Item
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		/// The slash-joined name chain; two siblings with the same name get the same Path.
		/// </summary>
		public string Path
		{
			get
			{
				return DisplayName2;
			}
		}

		string IHierarchyData.Type
		{
			get
			{
				return "User Group";
			}
		}

		#endregion
	}
	#endregion
}
