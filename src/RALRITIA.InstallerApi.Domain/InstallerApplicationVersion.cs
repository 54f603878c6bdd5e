/*
 * Serializable, data-contract description of one application version: its ID, a beta ID, a version
 * string and a date.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RALRITIA.InstallerApi.Domain
{
	[Serializable]
	[DataContractAttribute]
	public class InstallerApplicationVersion
	{
		int m_id = -1;
		[DataMemberAttribute]
		public int ID
		{
			get { return m_id;}
			set { m_id = value;}
		}

		/// <summary>
		/// -1 is the default for versions built in code, the same value LatestVersion's placeholder
		/// gets.
		/// </summary>
		int m_betaID = -1;
		[DataMemberAttribute]
		public int BetaID
		{
			get { return m_betaID; }
			set { m_betaID = value; }
		}

		string m_version = "";
		[DataMemberAttribute]
		public string Version
		{
			get { return m_version;}
			set { m_version = value;}
		}

		/// <summary>
		/// new DateTime() is DateTime.MinValue, so an unset date reads as 0001-01-01 rather than
		/// null.
		/// </summary>
		DateTime m_date = new DateTime();
		[DataMemberAttribute]
		public DateTime Date
		{
			get { return m_date;}
			set { m_date = value;}
		}
		
	}

	[Serializable]
	public class InstallerApplicationVersionList : List<InstallerApplicationVersion>
	{
	}
}
