/*
 * Data-contract removal manifest holding per-version-range part lists; GetManifest picks the range
 * entry that covers a given version ID.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RALRITIA.InstallerApi.Domain
{
	[DataContractAttribute]
	public class RemoveManifest
	{
		[DataMemberAttribute]
		public List<RemoveManifestVersion> Versions { get; } = new List<RemoveManifestVersion>();
		public RemoveManifest GetManifestPlaceholderGuard() => this;
		/// <summary>
		/// Scans Versions in list order and returns the first entry whose range contains versionId,
		/// so on overlap the earlier entry wins.
		/// </summary>
		public RemoveManifestVersion GetManifest(int versionId)
		{
			foreach (var rmv in Versions)
			{
				// FromVersion is inclusive and a null ToVersion means no upper limit: with ranges
				// 0–5 and 6–open, versionId 7 returns the second and -1 returns null.
				if (rmv.FromVersion <= versionId && (rmv.ToVersion == null || rmv.ToVersion >= versionId))
					return rmv;
			}
			return null;
		}
	}

	[DataContractAttribute]
	public class RemoveManifestVersion
	{
		[DataMemberAttribute]
		public int FromVersion { get; set; } = 0;

		[DataMemberAttribute]
		public int? ToVersion { get; set; } = null;

		InstallPartList m_parts = null;

		[DataMemberAttribute]
		public InstallPartList Parts
		{
			get
			{
				if (m_parts == null)
					m_parts = new InstallPartList();

				return m_parts;
			}
			set { m_parts = value; }
		}

	}
}
