/*
 * Data-contract record that pairs a file name with a pattern and a replacement string; it holds
 * the values and applies nothing itself.
 */
using System.Runtime.Serialization;

namespace RALRITIA.InstallerApi.Domain
{
	[DataContractAttribute]
	public class InstallFileReplaceRegex
	{
		[DataMemberAttribute]
		public string File { get; set; }

		[DataMemberAttribute]
		public string Pattern { get; set; }

		[DataMemberAttribute]
		public string Replacement { get; set; }
	}
}
