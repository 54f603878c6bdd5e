/*
 * Data-contract record naming a web.config path, an attribute and the value to assign, plus the
 * list type InstallPart.WebConfigChanges creates lazily.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RALRITIA.InstallerApi.Domain
{
	[DataContractAttribute]
	public class InstallWebConfigUpdate
	{
		[DataMemberAttribute]
		public string Path { get; set; }

		[DataMemberAttribute]
		public string Attribute { get; set; }

		[DataMemberAttribute]
		public string Value { get; set; }
	}

	public class InstallWebConfigUpdateList : List<InstallWebConfigUpdate>
	{
	}
}
