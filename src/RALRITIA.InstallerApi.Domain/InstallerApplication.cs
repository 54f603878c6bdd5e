/*
 * Serializable, data-contract description of one installer application with an ID, name, about
 * text, latest version and the ID of an application it can upgrade.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RALRITIA.InstallerApi.Domain
{
	[Serializable]
	[DataContractAttribute]
	public class InstallerApplication
	{			
		/// <summary>
		/// ID, Name and About default to -1 and empty strings only on constructed instances;
		/// deserialized ones hold whatever the data supplied.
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

		string m_about = "";

		[DataMemberAttribute]
		public string About
		{
			get
			{
				return m_about;
			}
			set
			{
				m_about = value;
			}
		}

		InstallerApplicationVersion m_latestVersion = null;
		[DataMemberAttribute]
		public InstallerApplicationVersion LatestVersion
		{
			get 
			{
				// Reading LatestVersion on an application that has none creates a placeholder
				// version with ID -1, BetaID -1 and an empty Version string.
				if (m_latestVersion == null)
					m_latestVersion = new InstallerApplicationVersion();
				return m_latestVersion; 
			}
			set { m_latestVersion = value; }
		}

		/// <summary>
		/// Defaults to -1 for instances built in code, which no application ID of -1 set elsewhere
		/// would be told apart from.
		/// </summary>
		[DataMemberAttribute]
		public int CanUpgradeAppID { get; set; } = -1;
	}

	[Serializable]
	public class InstallerApplicationList : List<InstallerApplication>
	{
	}
}
