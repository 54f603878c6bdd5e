/*
 * Data-contract record describing one ODBC data source by name, description, driver, server and
 * database, plus an Is32Bit flag.
 */
using System.Runtime.Serialization;

namespace RALRITIA.InstallerApi.Domain
{
	[DataContractAttribute]
	public class InstallOdbc
	{
		[DataMemberAttribute]
		public string Name { get; set; }

		[DataMemberAttribute]
		public string Description { get; set; }

		[DataMemberAttribute]
		public string Driver { get; set; }

		[DataMemberAttribute]
		public string Server { get; set; }

		[DataMemberAttribute]
		public string Database { get; set; }

		[DataMemberAttribute]
		public bool Is32Bit { get; set; }
	}
}
