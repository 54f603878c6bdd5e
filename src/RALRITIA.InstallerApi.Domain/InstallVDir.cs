/*
 * Data-contract record for one IIS virtual directory: path, physical path, application flag and
 * pool settings, plus its named list type.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RALRITIA.InstallerApi.Domain
{
	[DataContractAttribute]
	public class InstallVDir
	{
		[DataMemberAttribute]
		public string VirtualDirectory { get; set; }

		[DataMemberAttribute]
		public bool IsApplication { get; set; }

		[DataMemberAttribute]
		public string PhysicalPath { get; set; }

		[DataMemberAttribute]
		public string ApplicationPool { get; set; }

		/// <summary>
		/// These pool fields carry the same names as those on InstallPart, so a pool can also be
		/// set per virtual directory.
		/// </summary>
		[DataMemberAttribute]
		public string PoolRuntimeVersion { get; set; }

		[DataMemberAttribute]
		public bool PoolForce32Bit { get; set; }

		[DataMemberAttribute]
		public bool IsCgi { get; set; }
	}

	public class InstallVDirList : List<InstallVDir>
	{
	}
}
