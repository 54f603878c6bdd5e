/*
 * Data-contract upgrade instructions: directories and data directories to move, each as a
 * source/destination pair, and to remove, each as a plain path string.
 */
using System.Runtime.Serialization;

namespace RALRITIA.InstallerApi.Domain
{
	[DataContractAttribute]
	public class InstallUpgrade
	{
		[DataMemberAttribute]
		public InstallUpgradeDirectory[] DirectoriesToMove { get; set; }
		[DataMemberAttribute]
		public string[] DirectoriesToRemove { get; set; }
		[DataMemberAttribute]
		public InstallUpgradeDirectory[] DataDirectoriesToMove { get; set; }
		[DataMemberAttribute]
		public string[] DataDirectoriesToRemove { get; set; }
	}

	[DataContractAttribute]
	public class InstallUpgradeDirectory
	{
		/// <summary>
		/// Parameterless constructor so serializers and object initializers can build an instance
		/// with both paths null.
		/// </summary>
		public InstallUpgradeDirectory()
		{
		}
		/// <summary>
		/// Chains to the two-argument constructor with the same value twice; new
		/// InstallUpgradeDirectory("logs") gives Source and Destination both "logs".
		/// </summary>
		public InstallUpgradeDirectory(string source) :this(source, source)
		{
		}
		public InstallUpgradeDirectory(string source, string destination)
		{
			Source = source;
			Destination = destination;
		}

		[DataMemberAttribute]
		public string Source { get; set; }
		[DataMemberAttribute]
		public string Destination { get; set; }
	}
}
