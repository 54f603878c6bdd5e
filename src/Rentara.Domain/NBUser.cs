using System;
using System.Runtime.Serialization;
using System.Web.Security;
using System.Xml;

namespace Rentara.Domain
{
	/// <summary>
	/// Membership user that also carries profile fields, direct roles, groups and attributes.
	/// </summary>
	[Serializable]
	public class NBUser : MembershipUser
	{
		// member variables
		private int m_id;
		private bool m_isLoaded;
		private string m_firstName;
		private string m_lastName;
		private string m_loginName;
		private string m_passWord;
		private DateTime? m_isActiveDate;
		private DateTime? m_createDate;
		private DateTime? m_deleteDate;
		private DateTime? m_loginDate;
		private NBUserGroupList m_userGroups;
		private NBRoleList m_roles;
		// local member variables
		private string m_providerName = null;
		private string m_displayName = "";
		private NBAttributeList m_attributes = null;
		private string[] m_activeRoles = null;
		private bool m_isNew;
		private bool m_isSelected;
		private bool m_isSaved;
		private int m_ldapID = -1;

		#region properties

		public int Id
		{
			get
			{
				return m_id;
			}
			set
			{
				m_id = value;
			}
		}

		public override object ProviderUserKey
		{
			get
			{
				return m_id;
			}
		}

		public override string ProviderName
		{
			get
			{
				// Read once from the default Membership provider, then kept.
				if (m_providerName == null)
					m_providerName = Membership.Provider.Name;
				return m_providerName;
			}
		}

		public bool IsLoaded
		{
			get
			{
				return m_isLoaded;
			}
			set
			{
				m_isLoaded = value;
			}
		}

		public string FirstName
		{
			get
			{
				return m_firstName;
			}
			set
			{
				m_firstName = value;
			}
		}

		public string LastName
		{
			get
			{
				return m_lastName;
			}
			set
			{
				m_lastName = value;
			}
		}

		public string DisplayName
		{
			get
			{
				try
				{
					// With no explicit name set, this falls back to "First Last". A null stored
					// name makes Length throw; the catch then returns null.
					if (m_displayName.Length == 0)
					{
						return FirstName + " " + LastName;
					}
				}
				catch
				{ }
				return m_displayName;
			}
			set
			{
				m_displayName = value;
			}
		}

		[Obsolete("Use Email instead")]
		public string EmailAddress
		{
			get
			{
				return Email;
			}
			set
			{
				Email = value;
			}
		}

		public string LoginName
		{
			get
			{
				return m_loginName;
			}
			set
			{
				m_loginName = value;
			}
		}

		public string PassWord
		{
			get
			{
				return m_passWord;
			}
			set
			{
				m_passWord = value;
			}
		}

		public DateTime? IsActiveDate
		{
			get
			{
				return m_isActiveDate;
			}
			set
			{
				m_isActiveDate = value;
			}
		}

		public string IsActiveDateShort
		{
			get
			{
				if (IsActiveDate.HasValue)
					return IsActiveDate.Value.ToShortDateString();
				else
					return "";
			}
		}

		public string IsActiveDateString
		{
			get
			{
				if (IsActiveDate.HasValue)
					return IsActiveDate.Value.ToString();
				else
					return "";
			}
		}

		public bool IsActive
		{
			get
			{
				return m_isActiveDate.HasValue;
			}
			set
			{
				// Setting true keeps an existing activation date; only an inactive user gets
				// DateTime.Now.
				if (value && (!IsActive))
					m_isActiveDate = DateTime.Now;
				else if (!value)
					m_isActiveDate = null;
			}
		}

		public DateTime? CreateDate
		{
			get
			{
				return m_createDate;
			}
			set
			{
				m_createDate = value;
			}
		}

		public string CreateDateString
		{
			get
			{
				return m_createDate.HasValue ? m_createDate.Value.ToString() : "";
			}
		}

		public DateTime? DeleteDate
		{
			get
			{
				return m_deleteDate;
			}
			set
			{
				m_deleteDate = value;
			}
		}

		public string DeleteDateString
		{
			get
			{
				return m_deleteDate.HasValue ? m_deleteDate.Value.ToString() : "";
			}
		}

		public DateTime? LoginDate
		{
			get
			{
				return m_loginDate;
			}
			set
			{
				m_loginDate = value;
			}
		}

		public NBAttributeList Attributes
		{
			get
			{
				if (m_attributes == null)
					m_attributes = new NBAttributeList();
				return m_attributes;
			}
			set
			{
				m_attributes = value;
			}
		}

		public NBUserGroupList UserGroups
		{
			get
			{
				return m_userGroups;
			}
			set
			{
				m_userGroups = value;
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

		/// <summary>
		/// Returns a string array with the roles the user is a member of.
		/// </summary>
		public string[] ActiveRoles
		{
			get
			{
				// Fetched once from the role provider by login name and kept. Later role changes
				// are not seen on this instance.
				if (m_activeRoles == null)
					m_activeRoles = System.Web.Security.Roles.GetRolesForUser(m_loginName);
				return m_activeRoles;
			}
		}

		public bool IsNew
		{
			get
			{
				return m_isNew;
			}
			set
			{
				m_isNew = value;
			}
		}

		public bool IsSelected
		{
			get
			{
				return m_isSelected;
			}
			set
			{
				m_isSelected = value;
			}
		}

		public bool IsSaved
		{
			get
			{
				return m_isSaved;
			}
			set
			{
				m_isSaved = value;
			}
		}

		[DataMember]
		public int LdapID
		{
			get
			{
				return m_ldapID;
			}
			set
			{
				m_ldapID = value;
			}
		}

		#endregion

		public NBUser()
		{
			IsSaved = false;
			IsNew = true;
			Roles = new NBRoleList();
			Attributes = new NBAttributeList();
			UserGroups = new NBUserGroupList();
		}

		public NBUser(int userId)
		{
			IsSaved = false;
			// An id of zero or below marks the user as new.
			IsNew = userId <= 0;
			Roles = new NBRoleList();
			Attributes = new NBAttributeList();
			UserGroups = new NBUserGroupList();
			Id = userId;
		}


		/// <summary>
		/// Returns the first attribute whose name matches exactly (case-sensitive), or null.
		/// </summary>
		public NBAttribute Attribute(string attrName)
		{
			foreach (NBAttribute attr in Attributes)
			{
				if (attr.Name == attrName)
					return attr;
			}
			return null;
		}

		public string AttributeValue(string attrName, string defaultValue)
		{
			NBAttribute attr = Attribute(attrName);
			if (attr != null)
				return attr.Value;
			else
				return defaultValue;
		}

		/// <summary>
		/// Checks if the user is in a group with the given id.
		/// </summary>
		public bool IsInGroup(int groupId)
		{
			foreach (NBUserGroup group in UserGroups)
			{
				if (group.Id == groupId)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Checks if the user is in a group with the given name.
		/// </summary>
		public bool IsInGroup(string groupName)
		{
			foreach (NBUserGroup group in UserGroups)
			{
				if (group.Name == groupName)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Checks if the user is in a role with the given RoleListItem.
		/// </summary>
		public bool IsInRole(NBRole role)
		{
			return IsInRole(role.Id);
		}

		/// <summary>
		/// Checks if the user is in one of the roles given in the RolesList.
		/// </summary>
		public bool IsInRole(NBRoleList roles)
		{
			foreach (NBRole role in roles)
				if (IsInRole(role.Id))
					return true;
			return false;
		}

		/// <summary>
		/// Checks if the user is in a role with the given RoleList id.
		/// </summary>
		public bool IsInRole(int roleId)
		{
			// Checks direct roles, then the roles of each direct group. Roles of parent groups are
			// not checked.
			foreach (NBRole role in Roles)
			{
				if (role.Id == roleId)
					return true;
			}
			foreach (NBUserGroup group in UserGroups)
			{
				foreach (NBRole role in group.Roles)
				{
					if (role.Id == roleId)
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Checks if the user is in a role with the given role name.
		/// </summary>
		public bool IsInRole(string roleName)
		{
			// When direct roles are loaded, ActiveRoles is not consulted; it is used only when
			// Roles is empty. Group roles are checked either way.
			if (Roles.Count > 0)
			{
				foreach (NBRole role in Roles)
					if (role.Name == roleName)
						return true;
			}
			else if (ActiveRoles != null)
			{
				foreach (string role in ActiveRoles)
					if (role == roleName)
						return true;
			}
			foreach (NBUserGroup group in UserGroups)
			{
				foreach (NBRole role in group.Roles)
				{
					if (role.Name == roleName)
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Prepares the user to create a new database record.
		/// Resets the id and sets the active date.
		/// </summary>
		public void PrepareForCreate()
		{
			Id = 0;
			IsActive = true;
		}

		/// <summary>
		/// rebuilds the login name if exactly the same login name was created in the 
		/// database during the time from getting it chosen by the user until the time he clicked save
		/// </summary>
		/// <returns></returns>
		public string RebuildLoginName()
		{
			RebuildLoginName(this);
			return LoginName;
		}

		/// <summary>
		/// Increments a trailing number, or appends "1" if there is none: "smith" becomes "smith1",
		/// "smith9" becomes "smith10", "ab007" becomes "ab8". A trailing run too large for int
		/// counts as no number. Any exception sets the name to "".
		/// </summary>
		public static void RebuildLoginName(NBUser u)
		{
			try
			{
				string numberPart = string.Empty;
				char[] chars = u.LoginName.ToCharArray();

				int cnt;
				int digit;
				for (cnt = chars.Length - 1; cnt >= 0; cnt--)
				{
					if (int.TryParse(chars[cnt].ToString(), out digit))
						numberPart = digit.ToString() + numberPart;
					else
						break;
				}

				int nmbr;

				// After the loop, cnt is the index of the last non-digit, or -1 when the name is
				// all digits, so Substring keeps exactly the prefix.
				if (int.TryParse(numberPart, out nmbr))
					u.LoginName = u.LoginName.Substring(0, cnt + 1) + (nmbr + 1).ToString();
				else
					u.LoginName += "1";
			}
			catch
			{
				u.LoginName = "";
			}
		}

		/// <summary>
		/// Returns the user object as xml document in the default style.
		/// </summary>
		public XmlDocument ToXML()
		{
			return ToXML(NBUser.XMLUserAttributeStyle.Default);
		}

		/// <summary>
		/// Returns the user object as xml document in the given attribute style.
		/// </summary>
		public XmlDocument ToXML(NBUser.XMLUserAttributeStyle attributeStyle)
		{
			// Default uses RentaraSerializer; Flat and Collection build the document by hand.
			if (attributeStyle == NBUser.XMLUserAttributeStyle.Default)
			{
				return RentaraSerializer.ToXml(this);
			}
			else
			{
				XmlDocument xmlUser = new XmlDocument();
				xmlUser.LoadXml(@"<?xml version=""1.0""?><user/>");
				// FirstChild is the XML declaration, so its next sibling is the user root element.
				XmlNode objUser = xmlUser.FirstChild.NextSibling;
				XmlNode objNode = xmlUser.CreateElement("Id");
				objNode.InnerText = Id.ToString();
				objUser.AppendChild(objNode);

				objNode = xmlUser.CreateElement("FirstName");
				objNode.InnerText = FirstName;
				objUser.AppendChild(objNode);

				objNode = xmlUser.CreateElement("LastName");
				objNode.InnerText = LastName;
				objUser.AppendChild(objNode);

				objNode = xmlUser.CreateElement("CreateDate");
				// An unset nullable date writes an empty element.
				objNode.InnerText = CreateDate.ToString();
				objUser.AppendChild(objNode);

				objNode = xmlUser.CreateElement("DeleteDate");
				objNode.InnerText = DeleteDate.ToString();
				objUser.AppendChild(objNode);

				objNode = xmlUser.CreateElement("DisplayName");
				objNode.InnerText = DisplayName;
				objUser.AppendChild(objNode);

				objNode = xmlUser.CreateElement("EmailAddress");
				objNode.InnerText = Email;
				objUser.AppendChild(objNode);

				objNode = xmlUser.CreateElement("IsActiveDate");
				objNode.InnerText = IsActiveDate.ToString();
				objUser.AppendChild(objNode);

				objNode = xmlUser.CreateElement("IsLoaded");
				objNode.InnerText = IsLoaded.ToString();
				objUser.AppendChild(objNode);

				objNode = xmlUser.CreateElement("IsNew");
				objNode.InnerText = IsNew.ToString();
				objUser.AppendChild(objNode);

				objNode = xmlUser.CreateElement("IsSaved");
				objNode.InnerText = IsSaved.ToString();
				objUser.AppendChild(objNode);

				objNode = xmlUser.CreateElement("IsSelected");
				objNode.InnerText = IsSelected.ToString();
				objUser.AppendChild(objNode);

				objNode = xmlUser.CreateElement("LoginName");
				objNode.InnerText = LoginName;
				objUser.AppendChild(objNode);

				objNode = xmlUser.CreateElement("PassWord");
				objNode.InnerText = PassWord;
				objUser.AppendChild(objNode);


				// Prepare the destination node for attributes
				XmlNode destinationNode = objUser;
				// Flat places attribute elements beside the fixed fields; Collection nests them
				// under an attributes element.
				if (attributeStyle == NBUser.XMLUserAttributeStyle.Collection)
				{
					// create the attribute collection element at the outermost elements' level
					objNode = xmlUser.CreateElement("attributes");
					objUser.AppendChild(objNode);
					// fill it as destination node
					destinationNode = objNode;
				}
				foreach (NBAttribute attr in Attributes)
				{

					// Attribute names become element names, so a name that is not a valid XML name
					// makes CreateElement throw.
					objNode = xmlUser.CreateElement(attr.Name);
					objNode.InnerText = "";
					if (attr.Value != null)
						objNode.InnerText = attr.Value.ToString();
					destinationNode.AppendChild(objNode);
				}
				return xmlUser;
			}
		}

		/// <summary>
		/// Changes the password of this user.
		/// </summary>
		public override bool ChangePassword(string oldPassword, string newPassword)
		{
			// Always uses the default Membership provider, keyed by LoginName.
			return Membership.Provider.ChangePassword(LoginName, oldPassword, newPassword);
		}

		/// <summary>
		/// Sets attributes value, if an attribute with the given name exists.
		/// </summary>
		public void SetAttribute(string attributeName, string value)
		{
			// Never adds an attribute; an unknown name leaves the list unchanged.
			NBAttribute attr = Attributes.FindAttribute(attributeName);
			if (attr != null)
				attr.Value = value;
		}

		/// <summary>
		/// Gets attributes value. If no attribute with the given name is present, then null
		/// is returned.
		/// </summary>
		public string GetAttribute(string attributeName)
		{
			return GetAttribute(attributeName, null);
		}

		/// <summary>
		/// Gets attributes value. If no attribute with the given name is present, then the
		/// specified default value is returned.
		/// </summary>
		public string GetAttribute(string attributeName, string defaultValue)
		{
			string attribValue = defaultValue;
			NBAttribute attrib = Attributes.FindAttribute(attributeName);
			if (attrib != null)
				attribValue = attrib.Value;
			return attribValue;
		}


		public override string ToString()
		{
			return DisplayName;
		}

		public enum XMLUserAttributeStyle
		{
			Default,
			Flat,
			Collection
		}
	}
}
