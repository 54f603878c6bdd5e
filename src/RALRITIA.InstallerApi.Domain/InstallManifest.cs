/*
 * Top-level data-contract manifest holding an install path, prerequisites, .NET version
 * requirements and the list of parts to install.
 */
using System.Runtime.Serialization;

namespace RALRITIA.InstallerApi.Domain
{
	[DataContractAttribute]
	public class InstallManifest
	{
		InstallPartList m_parts = null;
		[DataMemberAttribute]
		public string InstallPath { get; set; }

		[DataMemberAttribute]
		public InstallPreRequirements PreRequirements { get; set; }

		[DataMemberAttribute]
		public DotnetVersionRequirement[] DotnetVersionRequirements { get; set; }

		[DataMemberAttribute]
		public InstallPartList Parts
		{
			get 
			{
				// DataContractSerializer skips constructors and field initializers, so this lazy
				// creation keeps Parts non-null after deserialization or after a null assignment.
				if (m_parts == null)
					m_parts = new InstallPartList();
				return m_parts; 
			}
			set { m_parts = value; }
		}
	}
}
