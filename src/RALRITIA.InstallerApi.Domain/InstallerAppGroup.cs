/*
 * Serializable, data-contract group of installer applications with an ID, name and display name;
 * its Applications list is created on first read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RALRITIA.InstallerApi.Domain
{
	[Serializable]
	[DataContractAttribute]
	public class InstallerAppGroup
	{
		
		/// <summary>
		/// -1 is the default for a group created in code, so an ID of -1 marks one not given a real
		/// ID.
		/// </summary>
		int m_id = -1;
		[DataMemberAttribute]
		public int ID
		{
			get { return m_id; }
			set { m_id = value; }
		}

		string m_name = "";
		[DataMemberAttribute]
		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		[DataMemberAttribute]
		public string DisplayName { get; set; }

		InstallerApplicationList m_applications = null;
		[DataMemberAttribute]
		public InstallerApplicationList Applications
		{
			get
			{
				// Lazy creation keeps Applications non-null even when deserialization skips field
				// initializers or a caller assigns null.
				if (m_applications == null)
					m_applications = new InstallerApplicationList();
				return m_applications; 
			}
			set { m_applications = value; }
		}

		
	}

	/// <summary>
	/// Marked Serializable like its items so the whole list can go through binary or other
	/// Serializable-based formatters.
	/// </summary>
	[Serializable]
	public class InstallerAppGroupList : List<InstallerAppGroup>
	{
	}
}
