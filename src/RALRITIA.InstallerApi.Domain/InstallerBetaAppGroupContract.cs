/*
 * Data-contract reply for a beta code lookup: whether the code was valid, a message, and the beta
 * application groups it exposes.
 */
using System.Runtime.Serialization;

namespace RALRITIA.InstallerApi.Domain
{
	[DataContractAttribute]
	public class InstallerBetaAppGroupContract
	{
		/// <summary>
		/// Defaults are an invalid code, an empty message and an empty group list; a deserialized
		/// reply skips this constructor, so BetaApplications may still be null.
		/// </summary>
		public InstallerBetaAppGroupContract()
		{
			ValidBetaCode = false;
			BetaMessage = "";
			BetaApplications = new InstallerAppGroupList();
		}
		[DataMemberAttribute]
		public bool ValidBetaCode { get; set; }
		[DataMemberAttribute]
		public string BetaMessage { get; set; }
		[DataMemberAttribute]
		public InstallerAppGroupList BetaApplications { get; set; }
	}
}
