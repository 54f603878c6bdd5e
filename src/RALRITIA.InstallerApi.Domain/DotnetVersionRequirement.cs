/*
 * Serializable data contract with a name, a minimum release number and a blocking flag.
 */
using System.Runtime.Serialization;

namespace RALRITIA.InstallerApi.Domain
{
	[DataContractAttribute]
	public class DotnetVersionRequirement
	{
		[DataMemberAttribute]
		public string Name { get; set; }

		[DataMemberAttribute]
		public int MinimumRelease { get; set; }

		[DataMemberAttribute]
		public bool IsBlocking { get; set; }
	}
}
