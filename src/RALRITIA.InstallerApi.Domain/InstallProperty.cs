/*
 * Data-contract record for one configurable install property: its name, registry link, default
 * value, type, group and optional list of choices.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RALRITIA.InstallerApi.Domain
{
	[DataContractAttribute]
	public class InstallProperty
	{
		[DataMemberAttribute]
		public string Name { get; set; }

		[DataMemberAttribute]
		public bool IgnoreIfInRegistry { get; set; }

		[DataMemberAttribute]
		public string RegistryName { get; set; }

		[DataMemberAttribute]
		public string DefaultValue { get; set; }

		[DataMemberAttribute]
		public InstallPropertyType Type { get; set; }

		[DataMemberAttribute]
		public string GroupName { get; set; }

		[DataMemberAttribute]
		public string[] ListItems { get; set; }

	}

	/// <summary>
	/// Named list type that InstallPart.Properties creates lazily, so a part's property list is
	/// never null when read.
	/// </summary>
	public class InstallPropertyList : List<InstallProperty>
	{
	}
}
