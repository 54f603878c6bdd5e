/*
 * Serializable data-contract record for one copy entry: source and destination strings, an
 * InstallCopyOverwrite setting and a CopyBeforeInstall flag.
 */
using System.Runtime.Serialization;

namespace RALRITIA.InstallerApi.Domain
{
	[DataContractAttribute]
	public class InstallCopy
	{
		[DataMemberAttribute]
		public string Source { get; set; }

		[DataMemberAttribute]
		public string Destination { get; set; }

		[DataMemberAttribute]
		public InstallCopyOverwrite Overwrite { get; set; }

		[DataMemberAttribute]
		public bool CopyBeforeInstall { get; set; }
	}
}
