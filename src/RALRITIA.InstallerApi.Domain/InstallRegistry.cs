/*
 * Data-contract records describing one registry key, with a 32-bit key flag, and the name/value
 * pairs to write under it.
 */
using System.Runtime.Serialization;

namespace RALRITIA.InstallerApi.Domain
{
	[DataContractAttribute]
	public class InstallRegistry
	{
		[DataMemberAttribute]
		public string Key { get; set; }

		[DataMemberAttribute]
		public bool Is32BitKey { get; set; }

		[DataMemberAttribute]
		public InstallRegistryValue[] Values { get; set; }
	}

	[DataContractAttribute]
	public class InstallRegistryValue
	{
		[DataMemberAttribute]
		public string Name { get; set; }
		/// <summary>
		/// Typed as object, so any runtime type stored here must be one the serializer can write
		/// and read back as a known type.
		/// </summary>
		[DataMemberAttribute]
		public object Value { get; set; }
	}
}
